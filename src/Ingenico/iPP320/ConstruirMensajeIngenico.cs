/*
 * Builds the binary request bodies sent to the PIN pad. Each method joins fixed-width hexadecimal
 * fields into one string and turns it into bytes with Utilidades.HexToByteArray, so the width and
 * order of every field are part of the message layout. CF0 builds a configuration block from
 * application settings, LWK supplies key bytes, ICA opens a chip transaction with the amount, IC1
 * passes the host's answer back, and Mostrar and OtrasSolicitudes produce bytes for display text
 * or the amount. ICA and IC1 write the static FechaHoraTxn and TLV, which every instance shares,
 * and CF0, ICA and IC1 each overwrite the instance field RFU.
 */
using GarviZa.Trazas;
using System;

namespace GarviZa.Ingenico.iPP320
{
    class ConstruirMensajeIngenico
    {
        /// <summary>
        /// mensaje1 is converted to hex once, in the constructor, while mensaje2 to mensaje4 stay
        /// plain text and are converted only when Mostrar selects them.
        /// </summary>
        string mensaje1;
        string mensaje2;
        string mensaje3;
        string mensaje4;
        /// <summary>
        /// Filler of zero hex digits whose width depends on the message: 60 in CF0, 62 in ICA and
        /// 64 in IC1. Each of those calls overwrites it.
        /// </summary>
        string RFU;
        /// <summary>
        /// These are static, so every instance shares them. ICA and IC1 both set FechaHoraTxn and
        /// TLV afresh on each call, and only ICA sets OperacionesDeValidacion.
        /// </summary>
        public static string FechaHoraTxn { get; set; }
        public static string OperacionesDeValidacion { get; set; }
        public static string TLV { get; set; }
        internal ConstruirMensajeIngenico()
        {
            // Space padding gives each text a fixed width. This one is 32 characters, two blocks
            // of 16.
            mensaje1 =          Utilidades.StringToHexa("Inserte tarjeta Monto:          ");
            mensaje2 =          "  TRANSACCION       COMPLETADA";
            mensaje3 =          " Retire Tarjeta";
            mensaje4 =          " Terminal Listo               ";
        }
        /// <summary>
        /// When __configurar is false, no field is built and an empty array is returned. Otherwise
        /// the concatenation order below is the layout of the configuration message.
        /// </summary>
        internal byte[] CF0(bool __configurar)
        {
            if (__configurar)
            {
                string msgId =                                               "0937";
                string msgText =                                             Utilidades.StringToHexa("Bs ");

                string cfgIDLE =                                             "6000F0F040";
                // The eight Op1 settings are joined from Op1b7 down to Op1b0 and passed to
                // BinToHex. PadLeft(2,'0') ensures the field has at least two hex digits.
                string cfgPinParam =                                         Utilidades.BinToHex(Properties.Settings.Default.Op1b7
                                                                             + Properties.Settings.Default.Op1b6
                                                                             + Properties.Settings.Default.Op1b5
                                                                             + Properties.Settings.Default.Op1b4
                                                                             + Properties.Settings.Default.Op1b3
                                                                             + Properties.Settings.Default.Op1b2
                                                                             + Properties.Settings.Default.Op1b1
                                                                             + Properties.Settings.Default.Op1b0,4).PadLeft(2,'0');
                // Each timeout and target setting becomes base-16 text padded to two digits, e.g.
                // 30 gives "1e". Values above 255 produce three digits (300 gives "12c"), which
                // shifts every later field.
                string cfgTimeoutFallback =                                  Convert.ToString(Properties.Settings.Default.TimeoutFallback, 16).PadLeft(2, '0');
                string cfgTimeoutPressKey =                                  Convert.ToString(Properties.Settings.Default.TimeoutWaitInsertCard, 16).PadLeft(2, '0');
                string cfgTimeoutToCap =                                     Convert.ToString(Properties.Settings.Default.TimeoutToCapture, 16).PadLeft(2, '0');
                string cfgTar =                                              Convert.ToString(Properties.Settings.Default.Target, 16).PadLeft(2, '0');
                string cfgMaxTar =                                           Convert.ToString(Properties.Settings.Default.MaxTarget, 16).PadLeft(2, '0');
                // Twelve zero digits, which is six zero bytes.
                string cfgProcedureAid =                                     Convert.ToString(0).PadLeft(12, '0');
                // DebugControl is taken as text that is already hex and is only padded, unlike the
                // numeric settings above, which are converted with Convert.ToString.
                string cfgDebug =                                            (Properties.Settings.Default.DebugControl).PadLeft(2,'0');
                // Each prompt is padded with spaces to 16 characters before conversion. The
                // invalid-signature prompt below is 32.
                string cfgPromptProcess =                                    Utilidades.StringToHexa("Espere...       ");
                string cfgPromptWaitCard =                                   Utilidades.StringToHexa("Inserte Tarjeta ");
                string cfgPromptEntryPIN =                                   Utilidades.StringToHexa("Ingrese PIN:    ");
                string cfgPromptLasTry =                                     Utilidades.StringToHexa("Ultimo Intento  ");
                string cfgPromptINV =                                        Utilidades.StringToHexa("FIRM.ELECTRONICA   INCORRECTA   ");
                string cfgPinpadCtrl =                                       Convert.ToString(1).PadLeft(2, '0');
                // Only two settings, Op2b1 then Op2b0, feed this field.
                string cfgOperationControl =                                 Utilidades.BinToHex(Properties.Settings.Default.Op2b1
                                                                             + Properties.Settings.Default.Op2b0,2).PadLeft(2,'0');

                RFU =                                                       Convert.ToString(0).PadLeft(60,'0');  //FILLER

                                                            return Utilidades.HexToByteArray(
                                                            msgId + msgText + //--MESSAGE ID & MESSAGE TEXT
                                                            cfgIDLE +
                                                            cfgPinParam +
                                                            cfgTimeoutFallback +
                                                            cfgTimeoutPressKey +
                                                            cfgTimeoutToCap +
                                                            cfgTar +
                                                            cfgMaxTar +
                                                            cfgProcedureAid +
                                                            cfgDebug +
                                                            cfgPromptProcess +
                                                            cfgPromptWaitCard +
                                                            cfgPromptEntryPIN +
                                                            cfgPromptLasTry +
                                                            cfgPromptINV +
                                                            cfgPinpadCtrl +
                                                            cfgOperationControl +
                                                            RFU//--RESTO 60 CARACTERES CON CEROS (30 BYTES)
                                                            );
            }
            return new byte[0];
        }
        internal byte[] LWK(MensajeISO __mensaje)
        {
            // When DE056 is null, a fixed 32-digit constant marked as a test key is used, so the
            // result is 16 bytes. Otherwise the bytes come straight from DE056.
            if (__mensaje.DE056 == null)
            {
                //clave de prueba
                return Utilidades.HexToByteArray("00000000000000000000000000000000");
            }
            return Utilidades.HexToByteArray(__mensaje.DE056);
        }
        /// <summary>
        /// Picks the text through Texto and returns its characters as bytes. See Texto for how ind
        /// maps to a message.
        /// </summary>
        internal byte[] Mostrar(int ind)
        {
           return Utilidades.HexToByteArray(Utilidades.StringToHexa(Texto(ind)));
        }
        internal byte[] OtrasSolicitudes(MensajeISO __mensaje)
        {
            // The DE004 amount is left-padded to 12 digits (six bytes), so "1500" becomes
            // "000000001500". A longer DE004 is not cut, and a null one throws.
            return Utilidades.HexToByteArray(__mensaje.DE004.PadLeft(12,'0'));
        }
        string Texto(int __indice)
        {
            // An index of 1 gives mensaje2 and 2 gives mensaje3. Any other value, including 0 or a
            // negative, falls back to mensaje4.
            if (__indice == 1) return mensaje2; 
            if (__indice == 2) return mensaje3;
            return mensaje4;
        }
        internal byte[] ICA(MensajeISO __mensaje)
        {
            {
                // Stores a fresh timestamp in the static FechaHoraTxn, which IC1 later replaces
                // with its own.
                FechaHoraTxn = Utilidades.TiempoTxn();

                // The national amount field is always twelve zeros here.
                string Monto = 0.ToString().PadLeft(12, '0');
                string ControlComplementario = Properties.Settings.Default.ForzarEnLinea.PadLeft(2,'0');
                OperacionesDeValidacion = Utilidades.BinToHex(Properties.Settings.Default.OpVb1 + Properties.Settings.Default.OpVb0, 2).PadLeft(2,'0');
                RFU = Convert.ToString(0).PadLeft(62, '0');
                // Fixed TLV field, kept in the static TLV and replaced by the shorter list that
                // IC1 writes.
                TLV = "002E9F395F245F348A5F2A578284959A9B9C9F029F039F099F109F1A9F1E9F269F279F339F349F359F369F379F409F41";
                string Acquirer = "03";
                string Interchange = "01";
                string NII = "16";
                                                            // DE056 is appended last. If it is null, C# string
                                                            // concatenation treats it as empty, so the message
                                                            // ends after the NII.
                                                            return Utilidades.HexToByteArray(mensaje1 +       //--MENSAJE VISUALIZADO EN TERMINAL
                                                                                            FechaHoraTxn +    //--FECHA HORA
                                                                                            __mensaje.DE004 + //--MONTO DE LA TRANSACCION
                                                                                            Monto +           //--MONTO NACIONAL (MONTOS DE ADJUNTOS EMV)
                                                                                            ControlComplementario +     //--CONTROL COMPLEMENTARIO
                                                                                            OperacionesDeValidacion +   //--OPERACIONES DE VALIDACION
                                                                                            RFU +                       //--00 CON RESTO DE CARACTARES RELLENOS DE CERR0.
                                                                                            TLV +                       //--TLV
                                                                                            Acquirer +                  //--CODIGO ENTIDAD FINANCIERA (03)
                                                                                            Interchange +               //--(01)
                                                                                            NII +                       //--NII
                                                                                            __mensaje.DE056             //--CODIGO PIN PAD
                                                                                            );
            }
        }
        internal byte[] IC1(MensajeISO __mensaje)
        {
            TAGS desgloseTlv = TAGS.T4F;
            string ResultadoProceso = "00";
            string PreguntaOnline;
            // The DE039 from the host decides ResultadoProceso. "90" gives "01"; "91", "96" or
            // "97" give "02"; "00" and any unlisted code leave it at "00".
            switch (__mensaje.DE039)
            {
                case "00":
                    if (__mensaje.DE055 != null && __mensaje.DE055 != "")
                    {
                        // DesgloseChip receives DE055 prefixed by its length as three digits, e.g.
                        // 40 characters give "040" + DE055. This step is skipped when DE055 is
                        // null or empty.
                        TagEMV.DesgloseChip(0, __mensaje.DE055.Length.ToString().PadLeft(3, '0') + __mensaje.DE055, ref desgloseTlv, 'V');
                    }
                    break;
                case "90":
                    ResultadoProceso = "01";
                    break;
                case "91":
                case "96":
                case "97":
                    ResultadoProceso = "02";
                    break;
            }
            // Any code other than "00" is sent as "XX". DE039 must not be null, because Equals is
            // called on it here.
            PreguntaOnline = Utilidades.StringToHexa(!__mensaje.DE039.Equals("00") ? "XX" : __mensaje.DE039);
            FechaHoraTxn = Utilidades.TiempoTxn();
            // RFU is 64 zero digits here, longer than in CF0 or ICA.
            RFU = "0".PadLeft(64, '0');//RFU+ PROTEGIDO 
            TLV = "00099F269F27959F369F41";  //--LISTA TAGS DE LA TRANSACCION
                                            // A missing DE038 is sent as "000000".
                                            return Utilidades.HexToByteArray(ResultadoProceso +       //--RESULTADO PROCESO
                                                                            PreguntaOnline +          //--CODIGO RESPUESTA 
                                                                            Utilidades.StringToHexa(__mensaje.DE038 == null ? "000000" : __mensaje.DE038) + //--CODIGO AUTORIZACION
                                                                            FechaHoraTxn +            //--FECHA HORA
                                                                            RFU +                     //--RFU CON PROTEGIDO DESDE LINUX (POR DEFECTO 0)
                                                                            TLV                       //--TLV             (POR DEFECTO LA INFO EMV)
                                                                            );
        }
    }   
}
