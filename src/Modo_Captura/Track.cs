using System;
using System.Linq;
using GarviZa.Trazas;

using GarviZa.Generalidades_PinPad;
namespace GarviZa.Modo_Captura
{
    class Track
    {
        /// <summary>
        /// Static and shared by every caller. DesgloseBanda sets it and ValidacionBanda reads it,
        /// so they must be called in that order.
        /// </summary>
        internal static int CodigoServicio { get; set; }

        /*SE DESGLOSA EL CAMPO37 (TRACK2) Y EXTRAE LOS SIGUIENTES CAMPOS*/
        internal static void DesgloseBanda(string __traza, ref MensajeISO __datosVpos)
        {
            string trazaEncriptada = string.Empty;
            int trackOne, track2Servicio, track2Pan, track2Vt, end;
            trackOne = track2Servicio = track2Pan = track2Vt = end = 0;

            try
            {
                // Used when the track has track 1 or 'B' markers. Otherwise the track is track 2
                // alone: DE035 runs from after ';' up to '?', with '=' read as 'D'.
                if (__traza.Contains('%') || __traza.Contains('B'))
                {
                    trackOne = __traza.IndexOf('^');
                    end = __traza.LastIndexOf('^');
                    int track2Index = __traza.IndexOf('#');
                    trazaEncriptada = track2Index < end ? __traza
                    .Replace("'", "?")
                    .Replace("$", "?")
                    .Replace("\x001A", "?")
                    .Replace("\x001D", "?")
                    .Replace("\x001F", "?")
                    .Replace("\x0002", "?")
                    .Replace("\x0003", "?")
                    .Replace("\x0012", "?")
                    .Replace("]", "?")
                    .Replace("\"", "?")
                    .Replace("\0", ";").Replace("=", "D") : __traza.Replace("#", "?");

                    // The PAN starts after ';', and DE035 runs up to the last '?'.
                    track2Pan = trazaEncriptada.IndexOf(";") + 1;
                    track2Servicio = trazaEncriptada.IndexOf("?");
                    track2Vt = trazaEncriptada.LastIndexOf("?");
                    __datosVpos.DE045 = trazaEncriptada.Substring(1, track2Servicio - 1);
                    __datosVpos.DE035 = trazaEncriptada.Substring(track2Pan, track2Vt - track2Pan);
                    string track1Seccion = __datosVpos.DE045.Substring(trackOne, end - 1 - trackOne);
                }
                else
                {
                    trazaEncriptada = __traza.Replace("=", "D").Substring(__traza.IndexOf(";") + 1);
                    track2Servicio = trazaEncriptada.IndexOf("?");
                    __datosVpos.DE035 = trazaEncriptada.Substring(0, track2Servicio);
                }
                
                // Odd-length track 2 is padded with 'F' to a whole number of bytes; for example 37
                // digits becomes 38.
                __datosVpos.DE035 = __datosVpos.DE035.Length % 2 == 1 ? __datosVpos.DE035 + "F" : __datosVpos.DE035;
                trackOne = __datosVpos.DE035.IndexOf("D");
                __datosVpos.DE002 = __datosVpos.DE035.Substring(0, trackOne); /*SE NECESITARÁ PARA EL CAMPO 48*/
                // DE014 is the 4 digits after 'D', and the 3 service-code digits follow them.
                __datosVpos.DE014 = __datosVpos.DE035.Substring(trackOne + 1, 4);
                CodigoServicio = Convert.ToInt32(__datosVpos.DE035.Substring(trackOne + 5, 3)); // Codigo de servicio 220 y 221 son chip las demás son bandas y foll back
                string servicio = __datosVpos.DE035.Substring(trackOne + 8, __datosVpos.DE035.Length - (trackOne + 8));
            }
            catch (Exception)
            {
                // Any parse error leaves CodigoServicio at 0, which ValidacionBanda handles in its
                // default branch with code "78".
                CodigoServicio = 0;
            }
        }

        /*SE VALIDA EL CAMPO 24(CODIGO DE SERVICIO) PARA DETERMINAR EL TIPO DE OPERACIÓN DESEADA*/
        /*DE ESA MANERA SE CAPTURA LOS DATOS NECESARIOS Y RETORNO CODIGO DE OPERACIÓN*/
        /*NOTACIÓN SE UTILIZA ref PARA QUE SE MODIFIQUE __tipoOperacion SY codigoOperacion Y EL VALOR ESTE DISPONIBLE INDISTINTAMNETE DE DÓNDE SE LLAME */
        internal static void ValidacionBanda(ref MensajeISO __datosVpos, ref string codigoOperacion, ref string __tipoOperacion, Trazas.Mensaje_Mercury irHost, Char __terminal)
        {
            switch (CodigoServicio)
            {
                /*FALLBACK O BANDA*/
                case 101: //FALLBACK MAESTRO CREDITO
                case 121: //FALLBACK (NO IDENTIFICADO DESCRETO) CREDITO
                case 502: //CVV INCORRECTO FOLLBACK
                case 520: //TARJETA VENCIDA CUOTAS
                case 521: //DIGITOS DE SEGURIDAD INCORRECTOS (TAG 9F20)
                case 522: //DIGITOS DE SEGURIDAD INCORRECTOS (TAG 9F20)

                    /*COLOCA INFROMACIÓN EN CAMPOS 2,14,45*/
                    InformacionComplementaria(irHost, ref __datosVpos, ref __tipoOperacion);

                    break;
                case 200: // EVALUA DEBITO, SE COMPORTA IGUAL QUE CASE 201
                case 201: //203 (NO USUARIO FINAL) -> CHIP FALLWASDEBITO
                case 220: //CHIP DESCRETO MAESTRO DEBITO
                case 221: //CHIP DESCRETO MAESTRO CREDITO
                case 600: // EVALUA CHIP CF CARGAR FALLBACK 
                case 601: // EVALUA CHIP CARGAR FALLBACK
                case 620: // CHIP CF CARGAR FALLBACK
                case 621: // CHIP CARGAR FALLBACK
                    // All chip-capable codes are marked with entry mode 921 before the fallback
                    // decision.
                    __datosVpos.DE022 = "921";

                    /*VALIDACIÓN SETTING FOLLBACK HABILITADO SI O NO*/
                    if (Properties.Settings.Default.Fallback)
                    {
                        codigoOperacion = "F2";
                    }
                    else
                    { 
                        /*DEBIDO A QUE FALLA EL CHIP USA CODIGO SERVICIO 220 y 221 POR ESO VALIDAMOS SI EL CODIGO FALLÓ O NO.*/
                        if (CodigoServicio.Equals(220)) __tipoOperacion = new Generalidades_PinPad.DetalleDispositivos().CodigoOperacionDebito(__terminal + "B");
                        else
                        {
                            /*COLOCA INFROMACIÓN EN CAMPOS 2,14,45*/
                            InformacionComplementaria(irHost, ref __datosVpos, ref __tipoOperacion);
                        }
                    }

                    break;

                /*EN ESTE CASO SOLO VALIDA TIPO USUARIO FINAL ZEA Y SE HACE UNA OPERACIÓN DÉBITO 200 NO 203*/
                /*DÉBITO*/
                case 100: //ZEA DEBITO
                case 120: //ZEA DEBITO
                case 500: //ZEA DEBITO OBSOLETO
                case 501: //ZEA DEBITO OBSOLETO
                    __tipoOperacion = new Generalidades_PinPad.DetalleDispositivos().CodigoOperacionDebito(__terminal + "B");
                    break;
                default: // válido para mercury
                    /*Si trae un código de servicio no válido para operaciones con dinero*/
                    codigoOperacion = "78";
                    break;
            }
        }

        /*PARA BANDAS DE CRÉDITO O CHIP CF INFORMA CAMPOS DE RECIBO Y MÁS INFORMACIÓN PARA EL MENSAJE ISO AL HOST*/
        internal static void InformacionComplementaria(Trazas.Mensaje_Mercury irHost,ref MensajeISO __datosVpos, ref string __tipoOperacion)
        {
            EsquemaTarjeta identificarTarjeta = new EsquemaTarjeta();
            DetalleRecibo datosRecibo = new DetalleRecibo();
            // DE002 must hold at least 6 digits, otherwise Substring throws.
            identificarTarjeta.IdentificadorEmisor(Convert.ToInt32(__datosVpos.DE002.Substring(0, 6)));
            irHost.ArmarMensaje(identificarTarjeta.Tipo, __datosVpos);
            datosRecibo.productoTarjeta = identificarTarjeta.Producto;
            datosRecibo.tipoTarjeta = identificarTarjeta.Tipo;
            __datosVpos.infoRecibo = datosRecibo; //CARGA EN EL MENSAJE ISO UNA INFORMACIÓN APROPIADA PARA EL RECIBO DE LA OPERACIÓN

            // Any type other than "CREDITO", including "N/A", is sent down the debit route.
            __tipoOperacion = identificarTarjeta.Tipo.Equals("CREDITO")? "HOST" : "DEB";
        }

    }
}
