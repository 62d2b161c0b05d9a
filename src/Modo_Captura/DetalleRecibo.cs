/*
 * Fills a receipt record from the static EMV tag values in TagEMV and the scheme found by
 * EsquemaTarjeta, masking the card number to its first six and last four digits.
 */
using System;

namespace GarviZa.Modo_Captura
{
    /*CLASE QUE ALMACENA LA INFORMACIÓN DEL RECIBO ELECTRÓNICO*/
    public class DetalleRecibo
    {
        public string tvr { get; set; }
        public string arqc { get; set; }
        public string tc { get; set; }
        public string tsi { get; set; }
        public string na { get; set; }
        public string aid { get; set; }
        public string tipoTarjeta { get; set; }
        public string productoTarjeta { get; set; }
        public string numeroTarjeta { get; set; }

        internal DetalleRecibo detalleRecibo(DetalleRecibo __infoRecibo, TagEMV __emv,EsquemaTarjeta __esquema)
        {
            tvr = TagEMV.T95;
            arqc = TagEMV.T9F26;
            tc = TagEMV.T91;
            tsi = TagEMV.T9B;
            na = TagEMV.T9F37;
            aid = TagEMV.T4F;
            tipoTarjeta = __esquema.Tipo;
            productoTarjeta = __esquema.Producto;
            // The card number is the T57 text before the first 'D'; with no 'D', IndexOf gives -1
            // and Substring throws.
            string _numerotarjeta = TagEMV.T57.Substring(0, TagEMV.T57.IndexOf('D'));
            // For 4111111111111111 this gives 411111******1111.
            numeroTarjeta = _numerotarjeta.Substring(0, 6) + "******" + _numerotarjeta.Substring(_numerotarjeta.Length - 4, 4);
            return __infoRecibo;
        }
    }
}
