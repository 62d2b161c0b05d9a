/*
 * Fills the ISO 8583 request held in messageIso_VPOS from a MensajeISO object. ArmarMensaje picks
 * a hex field map from the processing code and the entry mode and turns it into an int array.
 * LlenaMensaje then copies each flagged field by reflecting on the MensajeISO property that has
 * the same DE name. Fields whose property is missing or null are left unset.
 */
using System;
using System.Collections.Generic;
using OpenIsoLanverix;
using GarviZa.Generalidades_PinPad;

namespace GarviZa.Trazas
{
    class Mensaje_Mercury
    {
        public Iso8583 messageIso_VPOS { get; set; }

        public Mensaje_Mercury()
        {
            // Principal.Servidor is read once here, so later changes to it do not alter this
            // instance's message.
            messageIso_VPOS = new Iso8583(Iso8583.SelectRed(Principal.Servidor));
        }

        /*LLENA MENSAJE -> LLENA MENSAJE DE ACUERDO A LOS CAMPOS ACTIVOS*/
        private void LlenaMensaje(int[] CamposActivos, MensajeISO __solicitudVpos)
        {
            // Starts at index 1, so the first entry of the array is never used. Entry i controls
            // field i+1: a nonzero entry 2 copies DE003. A field number with no matching enum name
            // makes Enum.Parse throw.
            for (int i = 1; i < CamposActivos.Length; i++)
            {
                if (Convert.ToBoolean(CamposActivos[i]))
                    FormateoMensajeIso((ElementosSolicitudAutorización)Enum.Parse(typeof(ElementosSolicitudAutorización), "DE" + (i + 1).ToString().PadLeft(3, '0')), __solicitudVpos);
            }
        }

        /*FormateoMensajeIso -> LLENA CADA CAMPO REQUERIDO DEL MENSAJE ISO 8583*/
        internal void FormateoMensajeIso(ElementosSolicitudAutorización __dataElemento, object __trazaEntrada)
        {
            // Looks up a public property named after the element, such as DE035, on whatever
            // object is passed.
            System.Reflection.PropertyInfo _datosEntrada = __trazaEntrada.GetType().GetProperty(__dataElemento.ToString());

            if (_datosEntrada != null && __dataElemento.ToString().Equals(_datosEntrada.Name))
            {
                // A null property value is skipped, which leaves any earlier value in that ISO
                // field. Otherwise the text after DE becomes the field number, so DE035 writes
                // field 35.
                if (_datosEntrada.GetValue(__trazaEntrada, null) != null)
                    messageIso_VPOS[Convert.ToInt16(_datosEntrada.Name.Remove(0, 2))] = _datosEntrada.GetValue(__trazaEntrada, null).ToString();
            }
        }

        /*ARMAR MENSAJE -> COLOCAMOS EN EL MENSAJE LOS CAMPOS SEGÚN LOS REQUERIMIENTOS DEL HOST DEPENDIENDO DE CADA OPERACIÓN*/
        internal void ArmarMensaje(string TipoTarjeta, MensajeISO __solicitudVpos)
        {
            // Only DE003 and DE022 decide which fields are copied, so both must be set on the
            // request before this call.
            int[] CapturasPermitidas = Utilidades.StringToArrayInt(Utilidades.ConvierteHexaaBinario(MapaDeCaracteres(__solicitudVpos.DE003, __solicitudVpos.DE022)), 1);
            LlenaMensaje(CapturasPermitidas, __solicitudVpos);
        }

        /*MapaDeCaracteres -> FUNCIÓN QUE RETORNA EL MAPA DE CARACTERES SEGÚN EL TIPO DE OPERACIÓN*/
        internal string MapaDeCaracteres(string __codigo, string __captura)
        {
            string _mensajePermitido = string.Empty;

            // Unknown processing codes fall to the default row, which gives the same pair of maps
            // as the balance queries.
            switch (__codigo)
            {
                case "100000": //COMPRAS
                case "110000": //ANULACION COMPRA
                case "120000": //AVANCE
                case "140000": //ANULACION DE AVANCE
                case "160000": //REVERSE
                case "170000": //REVERSE
                case "180000": //PUNTOS
                    // Entry mode 051 selects the first map of each pair; any other value,
                    // including null, selects the second.
                    _mensajePermitido = __captura == "051" ? "3000060020801E00" : "3000040020881C00";
                    break;
                case "130000":  ///SALDO DEBITO     
                case "150000": //SALDO CREDITO
                    _mensajePermitido = __captura == "051" ? "3000060020800600" : "3000040020880400";
                    break;
                case "230000": //DEVOLUCIONES 
                case "250000": //PAGOS 
                    _mensajePermitido = __captura == "051" ? "3000060020800200" : "3000040020880000";
                    break;
                case "330000": //CUOTAS CASHBACK CREDITO
                case "350000": //CUOTAS 35 Y 360 CUOTAS
                    _mensajePermitido = __captura == "051" ? "3000040020800000" : "3000040020880000";
                    break;
                case "500000": // COMPRAS DE DEBITO
                case "510000": // DEVOLUCION Y ANULACION D
                case "520000": // VOID COMPRA
                case "540000": // VOID DEVOLUCION Y ANULA
                case "530000": // PRESAUTORIZACION
                case "550000": // REVERSE
                    _mensajePermitido = __captura == "051" ? "3000040020800000" : "3000040020880000";
                    break;
                default:
                    _mensajePermitido = __captura == "051" ? "3000060020800600" : "3000040020880400";
                    break;
            }

            return _mensajePermitido;
        }

        /// <summary>
        /// Pairs a processing code and an entry mode with a field map. Equals compares only the
        /// code and the entry mode, so two rows with different maps count as equal.
        /// </summary>
        private class CamposActivos : IEquatable<CamposActivos>
        {
            internal string CodigoProceso { get; set; }
            internal string PosEntryMode { get; set; }
            internal string MapaCaracteres { get; set; }

            public override string ToString()
            {
                return MapaCaracteres;
            }

            public CamposActivos(string codigoProceso, string posEntryMode, string mapaCaracteres)
            {
                CodigoProceso = codigoProceso;
                PosEntryMode = posEntryMode;
                MapaCaracteres = mapaCaracteres;
            }

            public bool Equals(CamposActivos other)
            {
                if (this.CodigoProceso == other.CodigoProceso && this.PosEntryMode == other.PosEntryMode)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
