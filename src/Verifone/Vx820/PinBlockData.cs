/*
 * Splits a PIN reply string into fixed-length fields and stores them in static properties. The
 * constructor picks which fields appear and in what order; ObtienePinblock walks those keys, takes
 * each length from EstructuraPin, cuts consecutive substrings and routes each through Asignacion
 * to its property. With option 3 the length field read first sets how long the key serial number
 * is.
 */
using System;
using System.Collections.Generic;

namespace GarviZa.Verifone.Vx820
{
    class PinBlockData
    {
        /// <summary>
        /// Keys into EstructuraPin, in the order their fields appear in the reply.
        /// </summary>
        private int[] Formato;
        private bool variable;

        /// <summary>
        /// Static, so every instance shares these values and each parse overwrites what an earlier
        /// one stored.
        /// </summary>
        private static string OpcionesTeclado { get; set; } // 1N
        private static string LongitudPin { get; set; } //2N
        private static string FormatoEncripcion { get; set; } //2N
        public static string KeySerialNumber { get; set; } // 20DF
        public static string PinBlock { get; set; } //16N

        /// <summary>
        /// Chooses which fields the PIN reply contains, by key in EstructuraPin. Option 0 reads
        /// 1+2+2+16 = 21 characters. Option 1 reads 1+20+16 = 37. Option 2 reads 2+2+16 = 20.
        /// Option 3 makes the key serial length variable.
        /// </summary>
        public PinBlockData ( int __opcion)
        {
            switch (__opcion)
            {

                case 0:
                    Formato = new int[4] { 0, 1, 2, 4 };
                    break;

                case 1:
                    Formato = new int[3] { 0, 3, 4 };
                    break;

                case 2:
                    Formato = new int[3] { 1, 2, 4 };
                    break;

                case 3:
                    variable = true;
                    Formato = new int[3] { 1, 3, 4 };
                    break;
                default:
                    break;
            }
            
         }


        /// <summary>
        /// Built anew on each call, so the key serial length changed for option 3 lasts only for
        /// one parse.
        /// </summary>
        public static Dictionary<int,int> EstructuraPin()
        {
            Dictionary<int, int> estructurapin = new Dictionary<int, int>
            {
               {0, 1},
               { 1, 2 },
               {2, 2 },
               { 3, 20 },
               { 4, 16 }
            };

            return estructurapin;
        }

       
        private void Asignacion(int __i, string valor)
        {
            switch (__i)
            {

                /* Opciones de teclado */
                case 0:
                    OpcionesTeclado = valor;
                    break;

                    /*longitud del pin necesario: campo variable */
                case 1:
                    LongitudPin = valor;
                    break;

                    /* Formato de encriptacion de ISO 9564 */
                case 2:
                    FormatoEncripcion = valor;
                    break;

                    /* Numero de serie de la llave. kEY SERIAL NUMBER - 20DF*/
                case 3:
                    KeySerialNumber = valor;
                    break;

                    /* PINBLOCK - resultado final encriptado */
                case 4:
                    PinBlock = valor;
                    break;

                default:
                    break;
            }
        }

        internal void ObtienePinblock(string datosPin)
        {
            int PosicionInicial = 0;
            bool BanLengthPin = true;

            Dictionary<int, int> EstPin = EstructuraPin();

            // Any option other than 0 to 3 leaves Formato null, and this loop then throws.
            foreach (int reg in Formato)
            {
                // i counts entries passed before the match and picks the property in Asignacion,
                // so it must equal that key's position in EstPin.
                int i = 0;
                foreach (KeyValuePair<int, int> entry in EstPin)
                {
                    if (reg.Equals(entry.Key))
                    {
                        // A reply shorter than the summed lengths makes Substring throw.
                        Asignacion(i, datosPin.Substring(PosicionInicial, entry.Value));
                        PosicionInicial += entry.Value;

                        // Example with option 3: a length of "12" makes the key serial 12
                        // characters, so the reply uses 2+12+16 = 30. A non-numeric length throws
                        // FormatException; the flag limits the change to the first time.
                        if (variable && LongitudPin != null && BanLengthPin)
                        {
                            EstPin[3] = Convert.ToInt16(LongitudPin);
                            BanLengthPin = false;
                        }
                        break;
                        
                    }
                    i++;
                }
            }
        }
    }
}
