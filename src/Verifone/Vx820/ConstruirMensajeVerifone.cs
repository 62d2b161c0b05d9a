/*
 * Builds the byte payloads sent to the Vx820 PIN pad. Each method assembles hex text, usually from
 * ASCII strings passed through StringToHexa, and turns it into bytes with HexToByteArray. Purchase
 * payloads are written into the static Estructuras fields and read back by Estructuras.Escribe, so
 * those fields must be set right before each call. The parameterless constructor prepares the
 * display lines and the MensajeISO constructor prepares the amounts. Several methods also return
 * the code of the next step through an out parameter, such as "FIN", "E07" or "*E06".
 */
using GarviZa.Trazas;
using System;
using System.Collections.Generic;

namespace GarviZa.Verifone.Vx820
{
    class ConstruirMensajeVerifone
    {
        private string MontoTransaccion;
        private string llave;

        internal string MensajeInicial { get; set; }

        internal string mensaje1 { get; set; }
        internal string mensaje2 { get; set; }
        internal string mensaje3 { get; set; }
        internal string mensaje4 { get; set; }

        public string MontoT { get; private set; }
        public string MontoA { get; private set; }

        internal string limpiarMsj { get; set; }

        public ConstruirMensajeVerifone()
        {
            mensaje1 = Utilidades.StringToHexa("  TRANSACCION  ");
            mensaje2 = Utilidades.StringToHexa("     COMPLETADA");
            mensaje3 = Utilidades.StringToHexa(" TERMINAL LISTO");
            mensaje4 = Utilidades.StringToHexa("               ");
            MensajeInicial = Utilidades.StringToHexa("** SolvaTia **");

            limpiarMsj = "1A";
        }

        public ConstruirMensajeVerifone(MensajeISO __iso)
        {
            MontoT = Utilidades.StringToHexa(__iso.DE004);
            // DE054 is padded to 12 digits before the hex conversion.
            MontoA = (__iso.DE054 == null) ? Utilidades.StringToHexa("0".PadLeft(12, '0')) : Utilidades.StringToHexa(__iso.DE054.PadLeft(12, '0'));

            // This goes through the texto setter. For example, DE004 "150000" is padded to
            // "000000150000", becomes 1500.00 as a decimal, is formatted as "1,500.00" under a
            // culture that groups digits with commas, and is then turned into uppercase hex of
            // that text.
            texto = __iso.DE004.PadLeft(12, '0');
        }

        internal string texto
        {
            get
            {
                return MontoTransaccion;
            }
            set
            {
                MontoTransaccion = Utilidades.StringToHexa((Convert.ToDecimal(value) / 100).ToString("N2")).ToUpper();
            }
        }

        /// <summary>
        /// When __caso is false, the credit frame is written first and __caso is forced to true, so
        /// the result is the credit frame followed by the debit frame. When __caso is true, only
        /// the debit frame is written. The key index and the formatted amount are stored before the
        /// debit Escribe reads them.
        /// </summary>
        internal byte[] Compras(string __valor, bool __caso)
        {
            string __tramaDatos = string.Empty;
            if (!__caso)
            {
                Estructuras.Crédito.MontoTransaccion = MontoT;
                Estructuras.Crédito.MontoAdicional = MontoA;
                __tramaDatos = Estructuras.Escribe(__caso);
                __caso = true;
            }
            Estructuras.Débito.IndiceDeLlave = __valor;
            Estructuras.Débito.mensaje2 = texto;
            return Utilidades.HexToByteArray(__tramaDatos + Estructuras.Escribe(__caso));
        }

        internal byte[] Compra()
        {
            Estructuras.Crédito.MontoTransaccion = MontoT;
            Estructuras.Crédito.MontoAdicional = MontoA;

            return Utilidades.HexToByteArray(Estructuras.Escribe(false));
        }

        internal byte[] E03(Trazas.MensajeISO __trazaVpos)
        {
            char __origenPV;
            string __tramaTagsEMV = string.Empty;

            TAGS __habilitadosTags = TAGS.T4F;
            // These tags are static, so they are cleared before parsing; otherwise a reply without
            // them would reuse values from an earlier transaction.
            TagEMV.T91 = null; TagEMV.T71 = null; TagEMV.T72 = null;

            if (__trazaVpos.DE055 != null && __trazaVpos.DE055 != "")
            {
                // The parser expects a three-digit length prefix; for example, a 40-character
                // DE055 is passed as "040" followed by the data.
                TagEMV.DesgloseChip(0, __trazaVpos.DE055.Length.ToString().PadLeft(3, '0') + __trazaVpos.DE055, ref __habilitadosTags, 'V');
            }
            switch (__trazaVpos.DE039)
            {
                case "00":
                    __origenPV = '0';
                    break;
                case "90":
                case "91":
                case "96":
                case "97":
                    __trazaVpos.DE039 = "FF";
                    __origenPV = '2';
                    break;
                default:
                    __origenPV = '1';
                    break;
            }

            var TagEMVResultados = new Dictionary<string, string>
			{
				{"0091", TagEMV.T91},
				{"0071", TagEMV.T71},
			    {"0072", TagEMV.T72}
            };

            foreach (var Tag in TagEMVResultados)
            {
                // Each tag becomes its key, one length byte in hex, and its value. A value of 10
                // hex characters is 5 bytes and gives "05"; a value of 32 characters gives "16",
                // which is kept as one number and becomes "10". A missing tag is sent as its key
                // plus "0100".
                __tramaTagsEMV += (Tag.Value != null) ? Tag.Key + Utilidades.EnteroToHexa(Utilidades.StringToArrayInt((Tag.Value.Length / 2).ToString(), ((Tag.Value.Length / 2) > 9) ? 2 : 1)) + Tag.Value : Tag.Key + "0100";
            }
            // The response code, the origin digit and the tag text are sent as ASCII, which is why
            // StringToHexa is applied once more.
            return Utilidades.HexToByteArray(Utilidades.StringToHexa(__trazaVpos.DE039 + __origenPV + __tramaTagsEMV));
        }

        internal byte[] Z90()
        {
            string __modo = Utilidades.StringToHexa(GarviZa.Properties.Settings.Default.ModoLecura).PadLeft(2, '0');
            string __dispositivo = Utilidades.StringToHexa(GarviZa.Properties.Settings.Default.DispositivoLectura).PadLeft(2, '0');
            return Utilidades.HexToByteArray(__modo + __dispositivo);
        }

        internal byte[] SeleccionVerificacionLlaves(out string __p, string __indiceLlave)
        {
            if (Principal.financiero)
            {
                __p = "*" + Principal.detalles.codigoInicio;
            }
            else
            {
                __p = "Z8";
            }
            return Utilidades.HexToByteArray(__indiceLlave);
        }

        internal byte[] Z3(int __i, out string __p)
        {
            // Only __i equal to 3 leads to E07. __i equal to 1 shows the completion lines; any
            // other value shows the ready lines.
            __p = (__i != 3) ? "FIN" : "E07";
            return Utilidades.HexToByteArray(Utilidades.StringToHexa("3") + limpiarMsj + Estructuras.separador + ((__i == 1) ? mensaje1 : mensaje3) + Estructuras.separador + ((__i == 1) ? mensaje2 : mensaje4));
        }

        internal byte[] Z8(out string __p)
        {
            // A key-load step is requested only while the session is not yet financial and the
            // setting asks for it; otherwise the session is marked financial and the flow ends.
            if (!Principal.financiero && GarviZa.Properties.Settings.Default.Solicitud_CargaPk)
            {
                __p = "*E06";
            }
            else
            {
                Principal.financiero = true;
                __p = "FIN";
            }
            return Utilidades.HexToByteArray(MensajeInicial);
        }
    }
}
