using System.Collections.Generic;

namespace GarviZa.Modo_Captura
{
    /*CLASE QUE SE UTILIZA CON LAS DICTIONARY PARA ARMAR LOS DATOS ENVIADOS AL CHIP*/
    class EtiquetadoEmv
    {
        /// <summary>
        /// Flag marks tags that are sent to the chip. Valor holds the hex value, and its length
        /// must be even.
        /// </summary>
        public bool Flag { get; set; }
        public string Valor { get; set; }

        /*ETIQUETAS QUE SE COLOCAN SEGÚN DETALLE EN PLATAFORMA EMV*/
        public static Dictionary<string, EtiquetadoEmv> Etiquetas()
        {
            // A new dictionary is built on each call, so values filled by one caller do not leak
            // to another. Key names are "T" followed by the EMV tag in hex.
            Dictionary<string, EtiquetadoEmv> Datos = new Dictionary<string, EtiquetadoEmv>()
            {
                {"T5F2A",new EtiquetadoEmv(){ Flag=true,Valor= null}},  // CURRENCY CODE TRANSACTION
                {"T5F24",new EtiquetadoEmv(){ Flag=true,Valor= null}},  // APPLICATION EXPIRATION
                {"T5F34",new EtiquetadoEmv(){ Flag=true,Valor= null}},  // PAN SEQUENCE NUMBER
                {"T82",new EtiquetadoEmv(){ Flag=true,Valor= null}},    // APPLICATION INTERCHANGE PROFILE
                {"T84",new EtiquetadoEmv(){ Flag=true,Valor= null}},    // DDF NAME
                {"T4F",new EtiquetadoEmv(){ Flag=true,Valor= null}},    // AID
                {"T95",new EtiquetadoEmv(){ Flag=true,Valor= null}},    // TVR
                {"T9A",new EtiquetadoEmv(){ Flag=true,Valor= null}},    // TRANSACTION DATE
                {"T9C",new EtiquetadoEmv(){ Flag=true,Valor= null}},    // TRANSACTION TYPE 
                {"T9F02",new EtiquetadoEmv(){ Flag=true,Valor= null}},  // TRANSACTION AMOUNT
                {"T9F03",new EtiquetadoEmv(){ Flag=true,Valor= null}},  // ADDITIONAL AMOUNT
                {"T9F09",new EtiquetadoEmv(){ Flag=true,Valor= null}},  // APPLICATION VERSION
                {"T9F10",new EtiquetadoEmv(){ Flag=true,Valor= null}},  // CVM OUTCOME
                {"T9F1A",new EtiquetadoEmv(){ Flag=true,Valor= null}},  // TERMINAL COUNTRY CODE
                {"T9F1E",new EtiquetadoEmv(){ Flag=true,Valor= null}},  // INTERFACE DEVICE SERIAL NUMBER
                {"T9F26",new EtiquetadoEmv(){ Flag=true,Valor= null}},  // ARQC
                {"T9F27",new EtiquetadoEmv(){ Flag=true,Valor= null}},  // CID
                {"T9F33",new EtiquetadoEmv(){ Flag=true,Valor= null}},  // TERMINAL CAPABILITIES
                {"T9F34",new EtiquetadoEmv(){ Flag=true,Valor= null}},  // CVM RESULT
                {"T9F35",new EtiquetadoEmv(){ Flag=true,Valor= null}},  // TERMINAL TYPE
                {"T9F36",new EtiquetadoEmv(){ Flag=true,Valor= null}},  // ATC
                {"T9F37",new EtiquetadoEmv(){ Flag=true,Valor= null}},  // UNPREDICTABLE NUMBER
                {"T9F53",new EtiquetadoEmv(){ Flag=true,Valor= null}},  // TRANSACTION FRECUENCY
                {"T50",new EtiquetadoEmv(){ Flag=false,Valor= null}},    // APPLICATION LABEL
                {"T57",new EtiquetadoEmv(){ Flag=false,Valor= null}},    // T2
                {"T71",new EtiquetadoEmv(){ Flag=true,Valor= null}},    // ISSUER SCRIPT 1
                {"T72",new EtiquetadoEmv(){ Flag=true,Valor= null}},    // ISSUER SCRIPT 2
                {"T8A",new EtiquetadoEmv(){ Flag=false,Valor= null}},    // AUTHORIZATION RESPONSE CODE
                {"T91",new EtiquetadoEmv(){ Flag=true,Valor= null}},    // ISSUER AUTHENTICATION DATA
                {"T9B",new EtiquetadoEmv(){ Flag=false,Valor= null}},    // TSI
                {"T5F28",new EtiquetadoEmv(){ Flag=true,Valor= null}},  // ISUUER COUNTRY CODE
                {"T9F06",new EtiquetadoEmv(){ Flag=false,Valor= null}},   // AID TERMINAL 
                {"T9F07",new EtiquetadoEmv(){ Flag=false,Valor= null}},   // APPLICATION USAGE CONTROL
                {"T9F0D",new EtiquetadoEmv(){ Flag=false,Valor= null}},   // IAC DEFAULT
                {"T9F0E",new EtiquetadoEmv(){ Flag=false,Valor= null}},   // IAC DENIAL
                {"T9F0F",new EtiquetadoEmv(){ Flag=false,Valor= null}},   // IAC ONLINE
                {"T9F12",new EtiquetadoEmv(){ Flag=false,Valor= null}},   // APPLICATION PREFERRED NAME
                {"T9F21",new EtiquetadoEmv(){ Flag=false,Valor= null}},   // TIME TRANSACTION
                {"T9F39",new EtiquetadoEmv(){ Flag=true,Valor= null}},    // POS ENTRY MODE // CAMBIO 01/04/2019
                {"T9F40",new EtiquetadoEmv(){ Flag=true,Valor= null}},    // ADDITIONAL TERMINAL CAPABILITIES
                {"T9F41",new EtiquetadoEmv(){ Flag=false,Valor= null}},   // TRANSACTION SEQUENCE COUNTER
                {"T9F5B",new EtiquetadoEmv(){ Flag=false,Valor= null}},   // ISSUER SCRIPT RESULTS
                {"T87",new EtiquetadoEmv(){ Flag=true,Valor= null}},      // TERMINAL PRIORITY
            };
            return Datos;
        }

    }
}
