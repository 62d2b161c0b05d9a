/*
 * Builds a byte frame for the PIN pad: an optional 0x06 header, the start bytes, the type, an
 * optional length and the data, the end bytes, and then a check value computed over the type
 * through the end bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarviZa.Generalidades_PinPad;

namespace GarviZa.Trazas
{
    public class Mensaje_PinPad
    {
        /*CLASE INFORMATIVA DE MENSAJE TEMATICO*/
        /*ESTA CLASE TIENE LA ESTRUCTURA PARA ARMAR MENSAJES SOLICITADOS POR EL PINPAD*/
        
        /*DATOS -> REPRESENTA COMPONENTES DEL MENSAJE TEMATICO*/
        public Boolean Cabecera { get; set; }
        public String InicioMensaje { get; set; }
        public byte[] Tipo { get; set; }
        public byte[] Data { get; set; }
        public String FinMensaje { get; set; }
        public Boolean SinDatos { get; set; }
        public Char Terminal { get; set; }

        internal byte[] Mensaje_de_Solicitud()
        {
            List<byte[]> mensaje = new List<byte[]>();

            if (Cabecera) mensaje.Add(Utilidades.HexToByteArray("06"));
            mensaje.Add(Utilidades.HexToByteArray(InicioMensaje));
            mensaje.Add(Tipo);

            if (!SinDatos)
            {
                if (Terminal == 'I')
                {
                    string data = Convert.ToString(Data.Length, 16).PadLeft(2, '0');
                    // Only terminal 'I' gets a length prefix: Data.Length in hex, padded to four
                    // digits for short counts, so 20 bytes give 0014.
                    mensaje.Add(Utilidades.HexToByteArray(data.Length < 10 ? data.PadLeft(4, '0') : data));
                }
                mensaje.Add(Data);
            }
            mensaje.Add(Utilidades.HexToByteArray(FinMensaje));

            /*CÁLCULO LRC 8585DATA03LRC*/
            List<byte[]> ItemsCabeceraLrc = mensaje.ToList();
            // Drops the header and start bytes so the check value covers the type through the end
            // bytes. With a header, index 1 is the start bytes and index 0 is the header.
            if (Cabecera) ItemsCabeceraLrc.RemoveAt(1);
            ItemsCabeceraLrc.RemoveAt(0);
            var _dataLRC = BitConverter.ToString(ItemsCabeceraLrc.SelectMany(u => u).ToArray()).Replace("-", "");
            // The result is written as at least two hex digits and appended as the last bytes of
            // the frame.
            var _LRC = Convert.ToString(Utilidades.Calculo_LRC(Utilidades.ConvierteHexaaBinario(_dataLRC)), 16).PadLeft(2, '0');
            mensaje.Add(Utilidades.HexToByteArray(_LRC));
            /*FIN CÁLCULO LRC 8585DATA03LRC*/
            return mensaje.SelectMany(u => u).ToArray();
        }
    }
}
