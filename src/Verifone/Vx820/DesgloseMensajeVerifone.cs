/*
 * Parses replies from the Vx820 PIN pad and turns them into host-ready data. The constructor
 * splits the leading response code from the payload. For purchases it also reads a one-character
 * read mode, which routes Compras to the chip path or the stripe path. Those paths fill the shared
 * MensajeISO, ask Mensaje_Mercury to build the Iso8583 message, and report the next step through
 * the ref string __tipoOperacion. Formateo maps pad codes to the two-digit codes returned to
 * callers. The remaining methods read key-check, public-key and pad-parameter replies.
 */
using GarviZa.Modo_Captura;
using GarviZa.Trazas;
using OpenIsoLanverix;
using System;

namespace GarviZa.Verifone.Vx820
{
    class DesgloseMensajeVerifone
    {
        internal string trazaCompra;
        /// <summary>
        /// Offset of the data in trazaCompra; it is 1 when a read-mode character comes before the
        /// data.
        /// </summary>
        private int posicion;
        private Mensaje_Mercury irHost { get; set; }
        internal string codigoOperacion;
        /// <summary>
        /// Read mode taken from the first payload character: 'E' selects chip and anything else
        /// selects stripe. It stays '\0' unless the constructor sets it.
        /// </summary>
        private char lecturaDispositivo;

        internal DesgloseMensajeVerifone(string __traza, int __elementos, bool __compras)
        {
            irHost = new Mensaje_Mercury();
            posicion = 0;
            // With encryption on and a one-character code length, the trace carries no code, so
            // the code is set to "00" and the whole trace is kept as payload.
            if (GarviZa.Generalidades_PinPad.LlavesPinPad.Encripcion() && __elementos == 1)
            {
                 codigoOperacion = "00";
                 trazaCompra = __traza;
            }
            else
            {
                 // Otherwise the first __elementos characters are the code ("00" when __elementos
                 // is zero) and the rest is payload. A "." in the code becomes "00", so a code of
                 // "." reads as success.
                 codigoOperacion = (__elementos == 0) ? "00" : __traza.Substring(0, __elementos);
                 trazaCompra = __traza.Remove(0, __elementos);
                 codigoOperacion = codigoOperacion.Replace(".", "00");
            }

            // Only successful purchase replies start with the read mode, and posicion then skips
            // it.
            if (__compras && codigoOperacion.Equals("00"))
            {
                posicion = 1;
                lecturaDispositivo = Convert.ToChar(trazaCompra.Substring(0, 1));
            }
        }

        internal string OperacionChip(bool SolicitoPIN, ref TagEMV TagEMVFlujo, ref MensajeISO __datosVpos, ref Iso8583 __trazaToMercury, ref string __tipoOperacion)
        {
            bool _creditoConPin = false; /*Usado para Tarjetas de Credito*/
            if (codigoOperacion == "00")
            {//Código de Respuesta del Terminal VX820
                TAGS __habilitadosTags = TAGS.T4F;

                // Parses the EMV tags starting at posicion. A result other than "00" returns the
                // parser's own code through Formateo.
                if (TagEMV.DesgloseChip(posicion, trazaCompra, ref __habilitadosTags, 'V').Equals("00"))
                {
                    if (SolicitoPIN)
                    {
                        // A pending PIN request only sets the next step; nothing is sent to the
                        // host yet.
                        __tipoOperacion = "E02";
                    }
                    else
                    {
                        EsquemaTarjeta __esquema = new EsquemaTarjeta();
                        DetalleRecibo __detalleRecibo = new DetalleRecibo();
                        __esquema.IdentificadorTarjeta(TagEMV.T4F);

                        int __formatoPin = 0;

                        // The value of tag 9F27 picks the path: "80" builds the host request, "40"
                        // and "00" prepare receipt data, and any other value ends the flow.
                        switch (TagEMV.T9F27)
                        {
                            case "80":
                                // A '4' at position 5 of tag 95 reads the PIN block from the
                                // payload after the EMV data. Format 3 is used with encryption and
                                // format 2 without it.
                                if (TagEMV.T95.Substring(5, 1) == "4")
                                {
                                    if (GarviZa.Generalidades_PinPad.LlavesPinPad.Encripcion())
                                    {
                                        __formatoPin = 3;
                                    }
                                    else
                                    {
                                        __formatoPin = 2;
                                    }
                                    new PinBlockData(__formatoPin).ObtienePinblock(trazaCompra.Substring(TagEMV.posicionEmv, trazaCompra.Length - TagEMV.posicionEmv));
                                    __datosVpos.DE052 = PinBlockData.PinBlock;
                                    __datosVpos.DE053 = PinBlockData.KeySerialNumber;
                                    if (__esquema.Tipo.Equals("CREDITO"))
                                    {
                                        // Credit cards with a PIN send processing code 110000 to
                                        // ArmarMensaje, and field 3 of the built message is then
                                        // overwritten with 130000.
                                        __datosVpos.DE003 = "110000";
                                        _creditoConPin = true;
                                    }
                                }

                                // The card number is the part of tag 57 before the first 'D'.
                                __datosVpos.DE002 = TagEMV.T57.Substring(0, TagEMV.T57.IndexOf("D"));
                                // Characters 2 to 5 of tag 9A, followed by tag 9F21.
                                __datosVpos.DE007 = TagEMV.T9A.Substring(2, 4) + TagEMV.T9F21;
                                __datosVpos.DE014 = TagEMV.T5F24.Substring(0, 4).PadLeft(4, '0');
                                // An empty tag 5F34 sets DE023 to "000" only for VISA products;
                                // other products leave DE023 unchanged. A present value is padded,
                                // so "1" gives "001".
                                if (TagEMV.T5F34 == "")
                                {
                                    if (__esquema.Producto.Contains("VISA"))
                                    {
                                        __datosVpos.DE023 = "000";
                                    }
                                }
                                else
                                {
                                    __datosVpos.DE023 = TagEMV.T5F34.PadLeft(3, '0');
                                }
                                __datosVpos.DE035 = TagEMV.T57;
                                // If tag 4F contains "043060", the flow goes to DEB; every other
                                // card goes to HOST.
                                if (TagEMV.T4F.Contains("043060"))
                                {
                                    __tipoOperacion = "DEB";
                                }
                                else
                                {
                                    __tipoOperacion = "HOST";
                                    // A track shorter than 38 characters is rebuilt: the 'F'
                                    // padding is removed, zeros are added up to 37 characters, and
                                    // a final 'F' is appended, so the result is 38 characters
                                    // long.
                                    if (__datosVpos.DE035.Length < 38) __datosVpos.DE035 = TagEMV.T57.Replace("F", "").PadRight(37, '0') + "F";
                                }

                                __datosVpos.DE055 = ValidarEmv.Objeto<EtiquetadoEmv>(TagEMV.lista);
                                irHost.ArmarMensaje(__esquema.Tipo, __datosVpos);
                                if (_creditoConPin)
                                {
                                    irHost.messageIso_VPOS[3] = "130000";
                                }
                                __trazaToMercury = irHost.messageIso_VPOS;
                                break;
                            case "40":
                                // This applies only when the current step is E13. With a known
                                // scheme and detail enabled, the receipt is filled; otherwise tag
                                // 8A becomes the code that Formateo maps.
                                if (__tipoOperacion.Equals("E13"))
                                {
                                     if (__esquema.Existe && Properties.Settings.Default.flagDetalle)//Factura
                                     {
                                         __datosVpos.infoRecibo = __detalleRecibo.detalleRecibo(__detalleRecibo, TagEMVFlujo, __esquema);
                                     }
                                     else
                                     {
                                         codigoOperacion = TagEMV.T8A;//rechazar
                                     }
                                }
                                break;
                            case "00":
                                __datosVpos.infoRecibo = __detalleRecibo.detalleRecibo(__detalleRecibo, TagEMVFlujo, __esquema);
                                // T8A "Z1" ends the flow with code 10, which is returned as "19".
                                // T8A "00" asks for REV with code 11, which is returned as "20".
                                if (TagEMV.T8A.Equals("Z1"))
                                {
                                    codigoOperacion = "10";
                                    __tipoOperacion = "FIN";
                                }
                                if (TagEMV.T8A.Equals("00"))
                                {
                                    __tipoOperacion = "REV";
                                    codigoOperacion = "11";
                                }
                                break;
                            default:
                                __tipoOperacion = "FIN";
                                break;
                        }
                    }
                }
                else//Rechazar
                {
                    return Formateo(TagEMV.respuestaEmv);
                }
            }
            return Formateo(codigoOperacion);
        }

        private string Formateo(string codigoOperacion)
        {
            // Codes missing from this table, such as "04" or "07", return "99".
            switch (codigoOperacion)
            {
                case "00": return "00"; //Aprobada Host Correctamente
                case "01": return "12"; //Fallo la ejecución del proceso 
                case "02": return "13"; //Falla en la ejecución del inicio de la aplicación EMV ...
                case "03": return "14"; //Fallo la ejecución de la lectura de datos
                case "05": return "15"; //Transacción Cancelada desde el terminal
                case "06": return "16"; //Tarjeta extraída del lector inteligente
                case "08": return "17"; //Falló Ejecución del 1er o 2do GENERATE AC
                case "09": return "18"; //Transacción Cancelada por vencimiento del tiempo en la espera del ingreso del Pin fuera de línea
                case "10": return "19"; //La aprobación está sujeta a una orden de autorización para la tarjeta
                case "11": return "20"; //Aprobación de la transacción por (Offline)
                case "70": return "21"; //error de formato enviado desde el ecr
                case "71": return "22"; //PINPAD NO responde la solicitud
                case "72": return "23"; //error en apertura de banda magnetica
                case "73": return "24"; //tiempo expirado.
                case "74": return "25"; //error en lectura de banda
                case "76": return "26"; //Error en el monto de la transacción
                case "77": return "27"; //Error al procesar la transacción
                case "78": return "28"; //Error en longitud de trama en banda
                case "80": return "29"; //Error Inicio Tarjeta CHIP
                case "A1": return "30"; //Aplicación Restringida.
                case "A3": return "31"; //La información leída de la tarjeta chip no es correcta
                case "B1": return "32"; //Tarjeta Restringida
                case "F1": return "33"; //Falla en la ejecución del Fallback por los dígitos incorrectos del Código de Servicio
                case "Y1": return "34"; //Aprobada por Offline
                case "Z1": return "35"; //Rechazada por Offline
            }
            return "99";
        }

        internal string OperacionBanda(bool SolicitoPIN, Track __banda, ref MensajeISO __datosVpos, ref Iso8583 __trazaToMercury, ref string __tipoOperacion)
        {
            if (codigoOperacion == "00")
            {
                if (SolicitoPIN)
                {
                    // DE052 is cleared before the PIN block is read. Format 1 is used with
                    // encryption and format 0 without it, and the block is taken from the payload
                    // after posicion.
                    __datosVpos.DE052 = null;
                    new PinBlockData((GarviZa.Generalidades_PinPad.LlavesPinPad.Encripcion()) ? 1 : 0).ObtienePinblock(trazaCompra.Substring(posicion, trazaCompra.Length - posicion));
                    __datosVpos.DE052 = PinBlockData.PinBlock;
                    __datosVpos.DE053 = PinBlockData.KeySerialNumber;

                    Track.InformacionComplementaria(irHost, ref __datosVpos, ref __tipoOperacion);
                }
                else
                {
                    // Without a PIN, the track is parsed and validated, which may change
                    // codigoOperacion and the next step.
                    Track.DesgloseBanda(trazaCompra.Substring(posicion, trazaCompra.Length - posicion), ref __datosVpos);
                    Track.ValidacionBanda(ref __datosVpos, ref codigoOperacion, ref __tipoOperacion, irHost, 'V');
                }
                __trazaToMercury = irHost.messageIso_VPOS;
            }
            // The raw pad code is returned; Compras formats it.
            return codigoOperacion;
        }

        internal string Compras(ref MensajeISO __datosVpos, ref Iso8583 __trazaToMercury, ref TagEMV __tagEMV, ref Track __banda, ref string __codigoAdicional)
        {
            if (codigoOperacion.Equals("00"))
            {
                if (lecturaDispositivo == 'E')
                {
                    // "051" marks chip entry in field 22; the stripe branch uses "021".
                    __datosVpos.DE022 = "051";
                    // Chip flow asks for a PIN only when the additional code is "E1A"; stripe
                    // purchases never ask here.
                    // OperacionChip already returns the formatted code.
                    return OperacionChip(__codigoAdicional.Equals("E1A"), ref __tagEMV, ref __datosVpos, ref __trazaToMercury, ref __codigoAdicional);
                }
                else
                {
                    __datosVpos.DE022 = "021";
                    codigoOperacion = OperacionBanda(false, __banda, ref __datosVpos, ref __trazaToMercury, ref __codigoAdicional);
                }
            }
            return Formateo(codigoOperacion);
        }

        internal string ValidacionDeLlaves(string __traza)
        {
            // string.Compare gives 0 only when the first character is "F", and Convert.ToBoolean
            // turns 0 into false. So "F" yields "00" and anything else yields "18".
            return (Convert.ToBoolean(string.Compare("F", __traza.Substring(0, 1)))) ? "18" : "00";
        }

        internal string LlavesPublicas(string __traza, ref string __rsp)
        {
            // E16 and E17 in the next-step text are redirected to E07; the first two characters of
            // the trace are the pad's code.
            __rsp = __rsp.Replace("E16", "E07").Replace("E17", "E07");
            return __traza.Substring(0, 2);
        }

        internal string ParametrosPinPad(string __traza, out string __p)
        {
            // The serial is the first 11 characters with hyphens removed, and the offset adds 2
            // back. With two hyphens, for example nine digits, reading resumes at 11. Fixed-width
            // fields of 8, 6, 7, 1 and 2 characters follow.
            Principal.SerialTerminal = __traza.Substring(0, 11).Replace("-", "");
            int __posiciones = Principal.SerialTerminal.Length + 2;
            string __componentePclVersion = __traza.Substring(__posiciones, 8); __posiciones += __componentePclVersion.Length;
            string __firmware = __traza.Substring(__posiciones, 6); __posiciones += __firmware.Length;
            string __building = __traza.Substring(__posiciones, 7); __posiciones += __building.Length;
            string __mpiSrpParamFileLoaded = __traza.Substring(__posiciones, 1); __posiciones += __mpiSrpParamFileLoaded.Length;
            string __mwiSrpParamFileLoaded = __traza.Substring(__posiciones, 2);

            // The next step is V08, and the stored code is returned unchanged.
            __p = "V08";

            return codigoOperacion;
        }
    }
}
