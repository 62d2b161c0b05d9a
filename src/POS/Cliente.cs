/*
 * Drives a card PinPad and builds hex-encoded ISO 8583 messages: loading keys, building packets
 * for card-present and card-not-present operations and for a query, and passing the host's reply
 * back to the device. Device exchanges go through Principal.inicio, which takes the Iso8583
 * message, a chip string and a DetalleRecibo by ref and returns a two-character status, where "00"
 * is the only one that lets a flow continue. After a good read, callers set the processing code
 * from whether chip reads "DEB" and from the requested account type. Packets leave as BitConverter
 * hex, and ProcesarRespuesta turns such a block back into a message with BinaryGetBytes before
 * sending the host's JSON fields through Principal.inicio again. Static state on Principal (chip,
 * SerialTerminal, detalles) is read here, and the nested REST types hold the host reply shape and
 * the form-posting client used by CompraSolvaTia.
 */
using System.Management;
using System;
using GarviZa.Modo_Captura;
using OpenIsoLanverix;
using GarviZa.Generalidades_PinPad;
using System.Threading;
using System.Text;
using System.Net;
using System.IO;
using System.Net.Security;
using Newtonsoft.Json;
using GarviZa.POS;

namespace GarviZa.POS
{
    #region Metodos del Cliente
    /// <summary>
    /// Esta Clase se compone de los metodos para la integracion mediante DLL
    /// </summary>
    public class Cliente : ICliente
    {

        #region CargarLLave 
        /// <summary>
        /// Carga la llave pública en el PinPad.
        /// </summary>
        /// <param name="llave">Llave a cargar</param>
        public Objetos.RespuestaSolvaTia CargarLLave(string llave)
        {
            // Waits two seconds and then sends the key with LlavesPinPad.PublicKey. That call sits
            // before the try, so an exception it raises leaves this method instead of becoming
            // code 99.
            Thread.Sleep(2000);
            Objetos.RespuestaSolvaTia RespuestaSolvaTia = new Objetos.RespuestaSolvaTia();
            LlavesPinPad.PublicKey(llave);
            try
            {
                // Capk returns the device status as text. "00" is success, and any other value is
                // parsed as the error code, so "05" becomes CodigoRespuesta 5.
                String ReturnLlave = new DetalleDispositivos().Capk();
                if (ReturnLlave != "00")
                {
                    // A non-numeric status makes Int32.Parse throw, and the catch below turns that
                    // into code 99.
                    RespuestaSolvaTia.CodigoRespuesta = Int32.Parse(ReturnLlave);
                    RespuestaSolvaTia.Exito = false;
                    RespuestaSolvaTia.Mensaje = "Error del dispositivo al cargar la llave";
                }
                else
                {
                    RespuestaSolvaTia.CodigoRespuesta = 0;
                    RespuestaSolvaTia.Exito = true;
                    RespuestaSolvaTia.Mensaje = "Exito!";
                }
                return RespuestaSolvaTia;
            }
            catch (Exception ex)
            {
                // Code 99 covers any exception raised after the key was sent, with the exception
                // text appended to the message.
                RespuestaSolvaTia.CodigoRespuesta = 99;
                RespuestaSolvaTia.Exito = false;
                RespuestaSolvaTia.Mensaje = "Error al cargar la llave. Debe desconectar y conectar nuevamente el dispositivo. Respuesta => " + ex.Message;
                return RespuestaSolvaTia;
            }
        }
        #endregion

        #region CargarLlaveTrabajo
        /// <summary>
        /// Carga la llave de trabajo en el PinPad.
        /// </summary>
        /// <param name="LlavePinPad">Llave de trabajo</param>
        public Objetos.RespuestaSolvaTia CargarLLaveTrabajo(string LlavePinPad)
        {
            // The sequence is: clear the buffer, wait two seconds, send the working key, wait two
            // more seconds, then read the status.
            LimpiarPinPad();

            Thread.Sleep(2000);
            Objetos.RespuestaSolvaTia RespuestaSolvaTia = new Objetos.RespuestaSolvaTia();
            LlavesPinPad.WorkingKey(LlavePinPad);
            Thread.Sleep(2000);
            try
            {
                // Uses the same status rule as CargarLLave: "00" is success, other numeric text
                // becomes the code, and non-numeric text ends in the catch with 99.
                String ReturnLlave = new DetalleDispositivos().LlaveTrabajo();
                if (ReturnLlave != "00")
                {
                    RespuestaSolvaTia.CodigoRespuesta = Int32.Parse(ReturnLlave);
                    RespuestaSolvaTia.Exito = false;
                    RespuestaSolvaTia.Mensaje = "Error del dispositivo al cargar la llave";
                }
                else
                {
                    RespuestaSolvaTia.CodigoRespuesta = 0;
                    RespuestaSolvaTia.Exito = true;
                    RespuestaSolvaTia.Mensaje = "Exito!";
                }
                return RespuestaSolvaTia;
            }
            catch (Exception ex)
            {
                RespuestaSolvaTia.CodigoRespuesta = 99;
                RespuestaSolvaTia.Exito = false;
                RespuestaSolvaTia.Mensaje = "Error al cargar la llave. Debe desconectar y conectar nuevamente el dispositivo. Respuesta => " + ex.Message;
                return RespuestaSolvaTia;
            }
        }
        #endregion

        #region Generar Paquetes

        #region GenerarPaquetePresente
        /// <summary>
        /// Genera el datablock tipo Soporte Presente.
        /// </summary>
        /// <param name="__merchant"></param>
        public Objetos.DataBlockSolvaTia GenerarPaquetePresente(Objetos.Merchant __merchant)
        {
            // TipoCuenta arrives as a number and is cast to the enum. Excepciones is built with
            // that enum and maps codes to messages through Genericos.
            Objetos.TipoCuenta tipoC = (Objetos.TipoCuenta)__merchant.TipoCuenta;
            Excepciones __e = new Excepciones(tipoC);
            Objetos.DataBlockSolvaTia block = new Objetos.DataBlockSolvaTia();
            Iso8583 iso = new Iso8583(Iso8583.SelectRed(RedIso.BANESCO));            
            block.Exito = false;
            // Returns code 38 before touching the device when an extra amount is given for an
            // operation other than 1 or 7, or when the operation is 6, which is the only operation
            // Consulta accepts.
            if ((__merchant.Operacion != 1 && __merchant.Operacion != 7 && __merchant.MontoAdicional > 0)
                || __merchant.Operacion == 6)
            {
                block.CodigoRespuesta = 38;
                block.Mensaje = __e.Genericos(block.CodigoRespuesta);
                return block;
            }
            Boolean full = false;
            DetalleRecibo recibo = new DetalleRecibo();
            String codResponse = string.Empty;
            String chip = String.Empty;
            // Every pass either returns or sets full, so the loop body runs at most once.
            while (!full)
            {
                block.Mensaje = "Iniciado Bucle";
                // The processing code is the operation and account digits padded to six
                // characters: operation 1 with account 3 gives "13" and then "130000".
                iso[3] = (__merchant.Operacion.ToString() + __merchant.TipoCuenta.ToString()).PadRight(6, '0');
                // The amount is written in cents as twelve digits: 25.50 becomes 2550 and then
                // "000000002550".
                iso[4] = (__merchant.Monto * 100).ToString("000000000000").Replace(".", "").Replace(",", "");
                iso[41] = __merchant.Terminal;
                if ((__merchant.MontoAdicional > 0 && __merchant.Operacion == 1) || (__merchant.MontoAdicional > 0 && __merchant.Operacion == 7))
                {
                    // Only operations 1 and 7 carry the extra amount, in the same twelve-digit
                    // cent format. Every other case clears field 54 explicitly.
                    iso[54] = (__merchant.MontoAdicional * 100).ToString("000000000000").Replace(".", "").Replace(",", ""); // Spot
                }
                else { iso[54] = null; }

                block.Mensaje = "Iniciado el LLamado al POS";
                // The device call fills iso, chip and recibo by ref and returns a status string.
                codResponse = Principal.inicio(ref iso, ref chip, ref recibo, true);

                block.Mensaje = "LLamado Terminado => " + codResponse;
                // Field 56 is cleared and the message is packed to hex before the checks, so every
                // mismatch path can hand this exact block to ProcesarRespuesta.
                iso[56] = null;
                var iso8583 = BitConverter.ToString(iso.ToMsg()).Replace("-", "");
                if (codResponse == "00")
                {
                    if (tipoC == Objetos.TipoCuenta.Credito || tipoC == Objetos.TipoCuenta.TodoTicket)
                    {
                        if (chip == "DEB")
                        {
                            block.CodigoRespuesta = 39;
                            block.Mensaje = __e.Genericos(block.CodigoRespuesta);
                            new Cliente().ProcesarRespuesta(iso8583, "");
                            return block;
                        }
                    }
                    else
                    {
                        if (chip != "DEB")
                        {
                            block.CodigoRespuesta = 39;
                            block.Mensaje = __e.Genericos(block.CodigoRespuesta);
                            new Cliente().ProcesarRespuesta(iso8583, "");
                            return block;
                        }
                        else if (chip == "DEB" && __merchant.MontoAdicional > 0)
                        {
                            block.CodigoRespuesta = 38;
                            block.Mensaje = __e.Genericos(block.CodigoRespuesta);
                            new Cliente().ProcesarRespuesta(iso8583, "");
                            return block;
                        }
                    }
                    // After a matched read, the static Principal.chip is copied onto the merchant.
                    __merchant.banda = Principal.chip;
                    full = true;
                    block.Exito = true;
                }
                else
                {
                    // A port status that is not numeric, such as "C0", is reported as code 99.
                    block.CodigoRespuesta = Int16.TryParse(codResponse, out short codigo) ? codigo : 99;
                    block.Mensaje = __e.Genericos(block.CodigoRespuesta);
                    return block;
                }
            }
            // The packet is packed again after the loop, from the same iso the device filled, with
            // field 56 still cleared.
            block.CodigoRespuesta = 0;
            block.Exito = true;
            block.Paquete = BitConverter.ToString(iso.ToMsg()).Replace("-", "");
            block.Mensaje = "Exito";
            return block;
        }
        #endregion

        #region GenerarPaqueteNoPresente
        /// <summary>
        /// Generar Paquetes No Presentes.
        /// </summary>
        /// <param name="merchant">Merchant</param>
        /// <returns>String Hexadecimal</returns>
        public Objetos.DataBlockSolvaTia GenerarPaqueteNoPresente(Objetos.Merchant merchant)
        {
            // Starts as success and is downgraded by the checks. No device call is made; the
            // message is built only from merchant fields.
            Objetos.DataBlockSolvaTia block = new Objetos.DataBlockSolvaTia();
            Iso8583 iso = new Iso8583(Iso8583.SelectRed(RedIso.BANESCO));
            block.CodigoRespuesta = 0;
            block.Exito = true;
            // Returns code 5 when an extra amount is given for an operation outside 1, 4, 5 and 8,
            // or for operation 9 whatever the amounts.
            if ((merchant.Operacion != 1 && merchant.MontoAdicional > 0 && merchant.Operacion != 4 && merchant.MontoAdicional > 0
                && merchant.Operacion != 5 && merchant.MontoAdicional > 0 && merchant.Operacion != 8 && merchant.MontoAdicional > 0)
                || merchant.Operacion == 9)
            {
                block.CodigoRespuesta = 5;
                block.Exito = false;
                block.Mensaje = "Operación no Soportada. Por favor verifique el tipo de transacción solicitada y vuelva a intentar.";
                return block;
            }
            // Only account type 3 gets a packet. Any other type gets code 6 and no Paquete.
            if (merchant.TipoCuenta == 3)
            {
                iso[2] = merchant.Tarjeta;
                iso[3] = (merchant.Operacion.ToString() + merchant.TipoCuenta.ToString()).PadRight(6, '0');
                iso[4] = (merchant.Monto * 100).ToString("000000000000").Replace(".", "").Replace(",", "");
                // The expiration is left-padded to four digits, so 528 becomes "0528".
                iso[14] = merchant.Expiracion.ToString().PadLeft(4, '0');
                iso[22] = "011";
                iso[41] = merchant.Terminal;
                // For operations 1 and 4, the extra amount goes to field 54 and is also added into
                // field 4. Monto 10 with MontoAdicional 2 gives "000000001200" in field 4 and
                // "000000000200" in field 54.
                if ((merchant.MontoAdicional > 0 && merchant.Operacion == 1) || (merchant.MontoAdicional > 0 && merchant.Operacion == 4))
                {
                    iso[54] = (merchant.MontoAdicional * 100).ToString("000000000000").Replace(".", "").Replace(",", ""); // Spot
                    iso[4] = ((merchant.Monto + merchant.MontoAdicional) * 100).ToString("000000000000").Replace(".", "").Replace(",", "");
                }
                // Operation 8 writes field 54 alone and leaves field 4 at Monto. With no extra
                // amount, this writes twelve zeros.
                if (merchant.Operacion == 8)
                {
                    iso[54] = (merchant.MontoAdicional * 100).ToString("000000000000").Replace(".", "").Replace(",", ""); // Spot
                }

                block.Paquete = BitConverter.ToString(iso.ToMsg()).Replace("-", "");
                block.Mensaje = "Exito";
            }
            else
            {
                block.CodigoRespuesta = 6;
                block.Exito = false;
                block.Mensaje = "Transacción no Permitida. Por favor verifique el tipo de cuenta utilizada y vuelva a intentar.";
            }
            return block;
        }
        #endregion

        #region Consulta
        /// <summary>
        /// Generar paquete de consulta.
        /// </summary>
        /// <param name="Terminal"></param>
        /// <param name="__dataAdicional"></param>
        /// <returns>String Hexadecimal</returns>
        public Objetos.DataBlockSolvaTia Consulta(String Terminal, Objetos.DatosAdicionales __dataAdicional)
        {
            Objetos.DataBlockSolvaTia block = new Objetos.DataBlockSolvaTia();
            Iso8583 iso = new Iso8583(Iso8583.SelectRed(RedIso.BANESCO));
            // Only operation 6 builds a packet, consisting of processing code "600000" plus the
            // terminal. Anything else gets code 9.
            if (__dataAdicional.Operacion == 6)
            {
                iso[3] = __dataAdicional.Operacion.ToString().PadRight(6, '0');
                iso[41] = Terminal;
                block.Exito = true;
                block.Paquete = BitConverter.ToString(iso.ToMsg()).Replace("-", "");
                block.Mensaje = "Exito";
            }
            else
            {
                block.CodigoRespuesta = 9;
                block.Exito = false;
                block.Mensaje = "Transacción no Permitida. La operación solicitada no es una Consulta.";
            }
            return block;
        }
        #endregion

        #endregion

        #region Compras SolvaTia
        /// <summary>
        /// Reads a card through Principal.inicio and picks the processing code from chip and
        /// TipoCuenta. It then posts a form to the URL in Properties.Settings.Default.Pasarela,
        /// carrying the keys, amount, card number, Cedula and the packed message as DataBlock.
        /// respuesta is set from the device status alone.
        /// </summary>
        public Objetos.RespuestaSolvaTia CompraSolvaTia(string LLavePublica, string LLavePrivada, string Cedula, decimal Monto, string LlavePinPad, Objetos.TipoCuenta TipoCuenta)
        {
            #region Solicitud de compra

            Objetos.RespuestaSolvaTia respuesta = new Objetos.RespuestaSolvaTia();
            Boolean full = false;
            Iso8583 iso = new Iso8583();

            DetalleRecibo recibo = new DetalleRecibo();
            string codResponse = string.Empty;
            String chip = string.Empty;
            // A status other than "00", "02" or "C1" waits five seconds and retries while bucle is
            // at most 10. That allows up to 11 device calls before code 3.
            Int32 bucle = 1;
            while (!full)
            {
                // Each attempt resets the fields the device call may have changed: the processing
                // code, the amount in cents, "051" in field 22 and the PinPad key in field 52.
                iso[3] = "004000";
                iso[4] = (Monto * 100).ToString("000000000000").Replace(".", "").Replace(",", "");
                iso[22] = "051";
                iso[52] = LlavePinPad;

                codResponse = Principal.inicio(ref iso, ref chip, ref recibo, true);

                switch (codResponse)
                {
                    case "00":
                        // Debit cards take the account digit from TipoCuenta: Ahorro gives
                        // "004010", FAL gives "004040", and Corriente or any other type gives
                        // "004020". Non-debit cards keep "004000".
                        if (chip == "DEB")
                        {
                            switch (TipoCuenta)
                            {
                                case Objetos.TipoCuenta.Ahorro:
                                    iso[3] = "004010";
                                    break;
                                case Objetos.TipoCuenta.Corriente:
                                    iso[3] = "004020";
                                    break;
                                case Objetos.TipoCuenta.FAL:
                                    iso[3] = "004040";
                                    break;
                                default:
                                    iso[3] = "004020";
                                    break;
                            }
                        }
                        else
                            iso[3] = "004000";
                        full = true;
                        respuesta.Exito = true;
                        break;
                    case "02":
                        respuesta.CodigoRespuesta = 1;
                        respuesta.Exito = false;
                        respuesta.Mensaje = "Lo sentimos, debe reiniciar la aplicación para volver a cargar las llaves de trabajo para el PinPad. De continuar con el inconveniente, por favor contáctenos a través del correo electronico soporte@solvatia.com";
                        break;
                    case "C1":
                        respuesta.CodigoRespuesta = 2;
                        respuesta.Exito = false;
                        respuesta.Mensaje = "Lo sentimos, debe reiniciar la aplicación para volver a cargar las llaves de trabajo para el PinPad. De continuar con el inconveniente, por favor contáctenos a través del correo electronico soporte@solvatia.com";
                        break;
                    default:
                        if (bucle <= 10)
                        {
                            bucle += 1;
                            Thread.Sleep(5000);
                            // continue skips the failure check and the POST below, and starts a
                            // new device call.
                            continue;
                        }
                        else
                        {
                            respuesta.CodigoRespuesta = 3;
                            respuesta.Exito = false;
                            respuesta.Mensaje = "No se pudo procesar la transacción. Por favor intente nuevamente. De continuar con el inconveniente, por favor contáctenos a través del correo electronico soporte@solvatia.com";
                        }
                        break;
                }
                // Codes 1, 2 and 3 return here, before anything is posted.
                if (respuesta.Exito == false)
                    return respuesta;
                //Pasa a finalizar la operacion en caso de que todo fuera bien.
                iso[4] = (Monto * 100).ToString("000000000000").Replace(".", "").Replace(",", "");
                // Fields 14, 41 and 49 are removed before packing, so the DataBlock below is sent
                // without them.
                iso[14] = null;
                iso[41] = null;
                iso[49] = null;
                var card = iso[2];
                #region Pago INSTA Iso BOLD
                REST.RestClient client = new REST.RestClient();
                client.EndPoint = Properties.Settings.Default.Pasarela;
                client.Method = REST.HttpVerb.POST;
                client.ContentType = "application/x-www-form-urlencoded";
                StringBuilder sb = new StringBuilder();
                sb.Append("KeyId=" + LLavePrivada + "&");
                sb.Append("internalKeyId=" + LLavePublica + "&");
                // The amount is sent with a dot as the decimal separator whatever the culture, so
                // 12,50 becomes "12.50".
                sb.Append("Amount=" + Monto.ToString().Replace(",", ".") + "&");
                sb.Append("CardNumber=" + iso[2] + "&");
                sb.Append("CardHolder=TARJETAHABIENTE&");
                sb.Append("CardHolderId=" + Cedula + "&");
                sb.Append("CVC=000&");
                sb.Append("ExpirationDate=05/2028&");
                sb.Append("StatusId=2&");
                sb.Append("IP=127.0.0.1&");
                sb.Append("Description=Test&");
                // Field 2 is blanked only while packing, so DataBlock carries no card number while
                // CardNumber does. The value is restored right after.
                iso[2] = null;
                sb.Append("DataBlock=" + BitConverter.ToString(iso.ToMsg()).Replace("-", ""));
                iso[2] = card;
                client.PostData = sb.ToString();
                // The POST runs once, after full was set, so the loop ends right after it.
                client.MakeRequest("");
                #endregion
            }
            #endregion
            return respuesta;
        }
        #endregion

        #region GenerarPaqueteCompra
        /// <summary>
        /// Works like CompraSolvaTia but without the POST. It reads the card, sets the processing
        /// code for a sale, or for the "0200xx" family when Anulacion is set, and returns the
        /// packed message as hex with Cedula in field 63.
        /// </summary>
        public Objetos.DataBlockSolvaTia GenerarPaqueteCompra(String Cedula, decimal Monto, String LlavePinPad, Objetos.TipoCuenta TipoCuenta, Boolean Anulacion, string Terminal)
        {
            Objetos.DataBlockSolvaTia Respuesta = new Objetos.DataBlockSolvaTia();
            Boolean full = false;
            Iso8583 iso = new Iso8583();

            DetalleRecibo recibo = new DetalleRecibo();
            string codResponse = string.Empty;
            String chip = String.Empty;
            // Statuses not handled below are retried while bucle is at most 5. That gives up to
            // six device calls, five seconds apart, before code 3, whose message includes the last
            // status.
            Int32 bucle = 1;
            while (!full)
            {
                Respuesta.Mensaje = "Iniciado Bucle";
                iso[3] = "004000";
                iso[4] = (Monto * 100).ToString("000000000000").Replace(".", "").Replace(",", "");
                iso[41] = Terminal;
                // A PinPad key that is not exactly 32 characters long skips the device and is
                // treated as status "10". With chip still empty, this passes the type checks and
                // falls into the retry branch. It ends as code 3 with "Estatus => 10" after five
                // waits of five seconds.
                if (LlavePinPad.Length == 32)
                {
                    iso[56] = LlavePinPad;

                    Respuesta.Mensaje = "Iniciado el LLamado al POS";
                    codResponse = Principal.inicio(ref iso, ref chip, ref recibo, true);

                    Respuesta.Mensaje = "LLamado Terminado => "+ codResponse;
                }
                else
                {
                    codResponse = "10";
                }

                // Every status other than "00" is logged with the terminal serial, the account
                // type name and "1".
                if (codResponse != "00")
                    Utilidades.logMerchant(codResponse, iso, Principal.SerialTerminal, Enum.GetName(TipoCuenta.GetType(), TipoCuenta), "1");

                // The card-versus-account check runs before the switch on codResponse, and only on
                // a finished read: one that did not finish leaves chip as it was before the call.
                if (TipoCuenta == Objetos.TipoCuenta.Credito)
                {
                    if (chip == "DEB")
                    {
                        Respuesta.CodigoRespuesta = 4;
                        Respuesta.Exito = false;
                        Respuesta.Mensaje = "No se pudo procesar la transacción. El tipo de cuenta no coincide con la tarjeta utilizada.";
                        if (codResponse.Equals("00"))
                            ProcesarRespuesta(BitConverter.ToString(iso.ToMsg()).Replace("-", ""),"");
                        return Respuesta;
                    }
                }
                else
                    if (chip != "DEB" && codResponse.Equals("00"))
                    {
                        Respuesta.CodigoRespuesta = 4;
                        Respuesta.Exito = false;
                        Respuesta.Mensaje = "No se pudo procesar la transacción. El tipo de cuenta no coincide con la tarjeta utilizada.";
                        if (codResponse.Equals("00"))
                            ProcesarRespuesta(BitConverter.ToString(iso.ToMsg()).Replace("-", ""), "");
                        return Respuesta;
                    }
                switch (codResponse)
                {
                    case "C0":
                        Respuesta.CodigoRespuesta = 99;
                        Respuesta.Exito = false;
                        Respuesta.Mensaje = "El pinpad no se encuentra conectado al equipo. Verifique la conexion e intente nuevamente.";
                        break;
                    // With Anulacion, debit cards map Ahorro to "020010", FAL to "020040", and
                    // Corriente or any other type to "020020"; non-debit cards get "020000".
                    // Without Anulacion, the same mapping uses the "0040xx" codes.
                    case "00":
                        if (Anulacion)
                        {
                            if (chip == "DEB")
                            {
                                switch (TipoCuenta)
                                {
                                    case Objetos.TipoCuenta.Ahorro:
                                        iso[3] = "020010";
                                        break;
                                    case Objetos.TipoCuenta.Corriente:
                                        iso[3] = "020020";
                                        break;
                                    case Objetos.TipoCuenta.FAL:
                                        iso[3] = "020040";
                                        break;
                                    default:
                                        iso[3] = "020020";
                                        break;
                                }
                            }
                            else
                                iso[3] = "020000";
                            full = true;
                            Respuesta.Exito = true;
                            break;
                        }
                        if (chip == "DEB")
                        {
                            switch (TipoCuenta)
                            {
                                case Objetos.TipoCuenta.Ahorro:
                                    iso[3] = "004010";
                                    break;
                                case Objetos.TipoCuenta.Corriente:
                                    iso[3] = "004020";
                                    break;
                                case Objetos.TipoCuenta.FAL:
                                    iso[3] = "004040";
                                    break;
                                default:
                                    iso[3] = "004020";
                                    break;
                            }
                        }
                        else
                            iso[3] = "004000";
                        full = true;
                        Respuesta.Exito = true;
                        break;
                    case "02":
                        Respuesta.CodigoRespuesta = 1;
                        Respuesta.Exito = false;
                        Respuesta.Mensaje = "Lo sentimos, no se pudo capturar los datos de la tarjeta. Por favor verifique el terminal y vuelva a intentar la transacción.";
                        break;
                    case "C1":
                        Respuesta.CodigoRespuesta = 2;
                        Respuesta.Exito = false;
                        Respuesta.Mensaje = "Lo sentimos, debe reiniciar la aplicación para volver a cargar las llaves de trabajo para el PinPad.";
                        break;
                    default:
                        if (bucle <= 5)
                        {
                            bucle += 1;
                            Thread.Sleep(5000);
                            continue;
                        }
                        else
                        {
                            Respuesta.CodigoRespuesta = 3;
                            Respuesta.Exito = false;
                            Respuesta.Mensaje = "No se pudo procesar la transacción. Por favor intente nuevamente. Estatus => " + codResponse;
                        }
                        break;
                }
                if (Respuesta.Exito == false)
                    return Respuesta;
                //Pasa a finalizar la operacion en caso de que todo fuera bien.
                iso[4] = (Monto * 100).ToString("000000000000").Replace(".", "").Replace(",", "");
                // After a good read, the amount is rewritten, fields 14 and 49 are dropped, and
                // Cedula goes into field 63 as twelve digits: "12345678" becomes "000012345678".
                iso[14] = null;
                iso[49] = null;
                // int.Parse throws on a Cedula that is not a plain integer within Int32 range, and
                // nothing in this method catches it.
                iso[63] = int.Parse(Cedula).ToString("000000000000");
            }
            // Field 41 is set again just before the final packing.
            iso[41] = Terminal;

            Respuesta.CodigoRespuesta = 0;
            Respuesta.Exito = true;
            Respuesta.Paquete = BitConverter.ToString(iso.ToMsg()).Replace("-", "");
            Respuesta.Mensaje = "Exito";
            return Respuesta;
        }
        #endregion

        #region ProcesarRespuesta
        /// <summary>
        /// Metodo Usado para Procesar
        /// </summary>
        /// <param name="Datablock">String RAW Response</param>
        /// <param name="Respuesta">Json string</param>
        /// <returns>Respuesta en Tipo Solvatia</returns>
        public Objetos.RespuestaSolvaTia ProcesarRespuesta(string Datablock, string Respuesta)
        {
            Objetos.RespuestaSolvaTia resp = new Objetos.RespuestaSolvaTia();
            Excepciones __e = new Excepciones();
            try
            {
                // An empty reply is replaced by a built-in reply with success false and a
                // responsecode other than "00", so the device call below still runs.
                if (string.IsNullOrEmpty(Respuesta))
                {
                    Respuesta = "{\r\n    \"success\": false,\r\n    \"message\": \"SIN RESP. DEL HOST\",\r\n    \"id\": \"" + Guid.Empty + "\",\r\n    \"code\": \"403\",\r\n    \"reference\": \"000000\",\r\n    \"voucher\": null,\r\n    \"ordernumber\": null,\r\n    \"sequence\": null,\r\n    \"approval\": null,\r\n    \"lote\": null,\r\n    \"responsecode\": \"96\",\r\n    \"deferred\": false,\r\n    \"datetime\": \"1-1-1990 0:00:00 PM\",\r\n    \"amount\": \"0.00\",\r\n    \"authid\": \"\"\r\n}";
                }
                Iso8583 iso = new Iso8583(Iso8583.SelectRed(RedIso.BANESCO));
                // Datablock must be even-length hex, as produced by the packet methods.
                // BinaryGetBytes turns each pair of characters into one byte.
                iso.Unpack(BinaryGetBytes(Datablock), 0);
                REST.SolvaTiaResponse respuestaPasarela = JsonConvert.DeserializeObject<REST.SolvaTiaResponse>(Respuesta);
                //inicia logica
                var recibo = new DetalleRecibo();
                String chip = string.Empty;

                // The host's responsecode goes into field 39. Only "00" also copies authid into
                // field 55.
                iso[39] = respuestaPasarela.responsecode;
                if (iso[39].Equals("00"))
                {
                    iso[55] = respuestaPasarela.authid;
                }
                // Principal.inicio is called again with the rebuilt message and fills recibo. Its
                // status is converted to a number, and a non-numeric status such as "C0" throws
                // and ends in the catch as 99.
                var codResponse = Principal.inicio(ref iso, ref chip, ref recibo, true);
                resp.CodigoRespuesta = Convert.ToInt16(codResponse);
                resp.Exito = false;
                // "00" succeeds. "20" fails but still attaches and completes the host reply. Every
                // other status returns at once without the reply.
                switch (codResponse)
                {
                    case "00":
                        resp.Exito = true;
                        resp.Mensaje = "Exito";
                        resp.Paquete = respuestaPasarela;
                        break;
                    case "20":
                        resp.Mensaje = __e.Genericos(Convert.ToInt16(codResponse));
                        resp.Paquete = respuestaPasarela;
                        break;
                    default:
                        resp.Mensaje = __e.Genericos(Convert.ToInt16(codResponse));
                        return resp;
                }
                // The receipt fields from recibo are set on respuestaPasarela after it was
                // assigned to resp.Paquete.
                respuestaPasarela.cardline = recibo.tipoTarjeta;
                respuestaPasarela.cardnumber = recibo.numeroTarjeta;
                respuestaPasarela.cardtype = recibo.productoTarjeta;
                respuestaPasarela.tvr = recibo.tvr;
                respuestaPasarela.arqc = recibo.arqc;
                respuestaPasarela.tc = recibo.tc;
                respuestaPasarela.tsi = recibo.tsi;
                respuestaPasarela.na = recibo.na;
                respuestaPasarela.aid = recibo.aid;
                // A reply that is not "00" is stamped with the local time in "dd/MM/yyyy hh:mm:ss
                // tt" format. An approved reply has its amount stripped of separators, so "10.50"
                // becomes "1050".
                if (respuestaPasarela.responsecode == null || respuestaPasarela.responsecode != "00")
                {
                    respuestaPasarela.datetime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss tt");
                }
                else
                {
                    respuestaPasarela.amount = respuestaPasarela.amount.Replace(".", "").Replace(",", "");
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from hex parsing, JSON, the device call or number
                // conversion, gives code 99 with the exception message.
                resp.Exito = false;
                resp.CodigoRespuesta = 99;
                resp.Mensaje = ex.Message;
            }
            return resp;
        }
        #endregion

        #region ObtenerSerial
        /// <summary>
        /// Consulta el serial en el PinPad
        /// </summary>
        public Objetos.RespuestaSolvaTia ObtenerSerial()
        {

            Objetos.RespuestaSolvaTia block = new Objetos.RespuestaSolvaTia();
            DetalleDispositivos d = new DetalleDispositivos();
            // The serial comes back in Mensaje. The serial "000000000" is reported as a failure
            // with code 1.
            block.Mensaje = d.NumeroSerialTerminal();
            block.CodigoRespuesta = 0;
            block.Exito = true;
            if (block.Mensaje == "000000000")
            {
                block.Exito = false;
                block.CodigoRespuesta = 1;
            }

            return block;

        }
        #endregion

        #region Test Conexion
        /// <summary>
        /// Verifica que el PinPad esté conectado correctamente.
        /// </summary>
        public Objetos.RespuestaSolvaTia TestConexion()
        {
            Objetos.RespuestaSolvaTia block = new Objetos.RespuestaSolvaTia();
            DetalleDispositivos d = new DetalleDispositivos();
            // The boolean from PruebaConexion decides both fields: false gives code 1 with the
            // connection message, true gives 0 and "OK".
            block.Exito = d.PruebaConexion();
            block.CodigoRespuesta = 0;
            if (!block.Exito)
            {
                block.CodigoRespuesta = 1;
                block.Mensaje = "El dispositivo no se encuentra conectado / Controladores no instalados";
            }
            else
            {
                block.CodigoRespuesta = 0;
                block.Mensaje = "OK";
            }
            return block;
        }
        #endregion

        #region Limpiar PinPad
        /// <summary>
        /// Limpiar buffer del PinPad.
        /// </summary>
        public Objetos.RespuestaSolvaTia LimpiarPinPad()
        {
            Objetos.RespuestaSolvaTia block = new Objetos.RespuestaSolvaTia();
            DetalleDispositivos d = new DetalleDispositivos();
            // Uses the same mapping as TestConexion, applied to the result of LimpiarDispositivo.
            block.Exito = d.LimpiarDispositivo();
            block.CodigoRespuesta = 0;
            if (!block.Exito)
            {
                block.CodigoRespuesta = 1;
                block.Mensaje = "El dispositivo no se encuentra conectado / Controladores no instalados";
            }
            else
            {
                block.CodigoRespuesta = 0;
                block.Mensaje = "OK";
            }

            return block;
        }
        #endregion

        #region Reiniciar Pinpad
        /// <summary>
        /// Reinicia el PinPad.
        /// </summary>
        public Objetos.RespuestaSolvaTia Reiniciar()
        {
            Objetos.RespuestaSolvaTia block = new Objetos.RespuestaSolvaTia();
            DetalleDispositivos d = new DetalleDispositivos();
            block.CodigoRespuesta = 0;
            block.Mensaje = "OK";
            try
            {
                // Restarts through the shared Principal.detalles with true. If that throws, a new
                // DetalleDispositivos is asked with false, and its result stands.
                block.Exito = Principal.detalles.ReiniciarPinPad(true);
            }
            catch { block.Exito = new DetalleDispositivos().ReiniciarPinPad(false); }
            if (!block.Exito)
            {
                block.CodigoRespuesta = 1;
                block.Mensaje = "No es posible reiniciar el PinPad / El dispositivo no se encuentra conectado";
            }
            else
            {
                block.Mensaje = "PinPad Reiniciado ...";

            }
            return block;
        }
        #endregion
        #region Util - Servidor Config
        /// <summary>
        /// Reverses the BitConverter hex used for packets: "0A1F" gives {0x0A, 0x1F}. An odd length
        /// makes the last Substring throw, and a non-hex pair makes Convert.ToByte throw.
        /// </summary>
        internal static Byte[] BinaryGetBytes(string value)
        {
            int numChars = value.Length;
            byte[] data = new byte[numChars / 2];
            for (int i = 0; i < numChars; i += 2)
                data[i / 2] = Convert.ToByte(value.Substring(i, 2), 16);
            return data;
        }
        #endregion

    }
    #endregion

    #region Metodos y Equivalentes a HTTPS
    /// <summary>
    /// Holds the HTTP verbs, the JSON shape of the host reply, and the client that posts forms.
    /// </summary>
    public class REST
    {
        public enum HttpVerb
        {
            GET,
            POST,
            PUT,
            DELETE
        }
        /// <summary>
        /// ProcesarRespuesta deserializes this from the host's JSON and then fills the card fields
        /// and the datetime or amount from the device receipt.
        /// </summary>
        public class SolvaTiaResponse
        {
            public bool success { get; set; }
            public string message { get; set; }
            public string id { get; set; }
            public string code { get; set; }
            public string reference { get; set; }
            public string voucher { get; set; }
            public string ordernumber { get; set; }
            public string sequence { get; set; }
            public string approval { get; set; }
            public string lote { get; set; }
            public string responsecode { get; set; }
            public string deferred { get; set; }
            public string datetime { get; set; }
            public string amount { get; set; }
            public string name { get; set; }
            public string commerce { get; set; }
            public string cardtype { get; set; }
            public string authid { get; set; }
            public string cardnumber { get; set; }
            public string cardholderid { get; set; }
            public string description { get; set; }
            /// <summary>
            /// EMV 
            /// </summary>
            public string tvr { get; set; }
            /// <summary>
            /// EMV
            /// </summary>
            public string arqc { get; set; }
            /// <summary>
            /// EMV
            /// </summary>
            public string tc { get; set; }
            /// <summary>
            /// EMV
            /// </summary>
            public string tsi { get; set; }
            /// <summary>
            /// EMV
            /// </summary>
            public string na { get; set; }
            /// <summary>
            /// EMV
            /// </summary>
            public string aid { get; set; }
            public string idmerchant { get; set; }
            public string terminal { get; set; }

            public string cardline { get; set; }

            /// <summary>
            /// Emisor de la Tarjeta
            /// </summary>
            public string bank { get; set; }

        }
        /// <summary>
        /// EndPoint, Method, ContentType and PostData are set through a constructor or directly
        /// before MakeRequest. Any value a constructor is not given defaults to GET, "text/xml" or
        /// an empty body.
        /// </summary>
        internal class RestClient
        {
            internal string EndPoint { get; set; }
            internal HttpVerb Method { get; set; }
            internal string ContentType { get; set; }
            internal string PostData { get; set; }
            internal RestClient()
            {
                EndPoint = "";
                Method = HttpVerb.GET;
                ContentType = "text/xml";
                PostData = "";
            }
            internal RestClient(string endpoint)
            {
                EndPoint = endpoint;
                Method = HttpVerb.GET;
                ContentType = "text/xml";
                PostData = "";
            }
            internal RestClient(string endpoint, HttpVerb method)
            {
                EndPoint = endpoint;
                Method = method;
                ContentType = "text/xml";
                PostData = "";
            }
            internal RestClient(string endpoint, HttpVerb method, string postData)
            {
                EndPoint = endpoint;
                Method = method;
                ContentType = "text/xml";
                PostData = postData;
            }

            internal string MakeRequest(string parameters)
            {
                // The request URL is EndPoint with parameters appended exactly as given, with no
                // separator added.
                var request = (HttpWebRequest)WebRequest.Create(EndPoint + parameters);

                request.Method = Method.ToString();
                request.ContentLength = 0;
                request.ContentType = ContentType;

                // A body is written only for POST or DELETE with non-empty PostData, encoded as
                // UTF-8 with ContentLength set to its byte count; otherwise ContentLength stays 0.
                // The write happens before the try, so a failure here propagates to the caller.
                if (!string.IsNullOrEmpty(PostData) && (Method == HttpVerb.POST || Method == HttpVerb.DELETE))
                {
                    var bytes = Encoding.UTF8.GetBytes(PostData);
                    request.ContentLength = bytes.Length;

                    using (var writeStream = request.GetRequestStream())
                    {
                        writeStream.Write(bytes, 0, bytes.Length);
                    }
                }
                try
                {
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {

                        var responseValue = string.Empty;

                        // A non-200 response that GetResponse returns without throwing becomes an
                        // ApplicationException, which the catch below does not handle.
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            var message = String.Format("Request failed. Received HTTP {0}", response.StatusCode);
                            throw new ApplicationException(message);
                        }

                        // grab the response
                        using (var responseStream = response.GetResponseStream())
                        {
                            // A null stream leaves the result as an empty string.
                            if (responseStream != null)
                                using (var reader = new StreamReader(responseStream))
                                {
                                    responseValue = reader.ReadToEnd();
                                }
                        }

                        return responseValue;
                    }
                }
                catch (WebException)
                {
                    // Any WebException, including the HTTP error statuses GetResponse throws for
                    // and timeouts, returns the literal "404" instead of throwing.
                    return "404";
                }
            }
        }
    }
    #endregion

    internal class Servidor
    {
    }

}
