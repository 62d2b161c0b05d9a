using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using OpenIsoLanverix;
using System.Reflection;
using GarviZa.Trazas;
using GarviZa.POS;
using GarviZa.Verifone.Vx820;
using System.Management;
using System.Security;
using System.IO;
using Objetos;

namespace GarviZa
{
    public class Utilidades
    {
        public static double factor;

        /// <summary>
        /// Convierte la porción de un arreglo a una cadena, con el propósito de poder contatenar luego con otra cadena
        /// </summary>
        /// <param name="ArrLista">La cantidad es equivalente a la longitud por lo que es un tamaño fijo</param>
        /// <param name="posicion">Inicio de rango</param>
        /// <returns>Cadena formada a partir del arreglo</returns>
        public static string ConvertirArreglosaString(int[] ArrLista, int posicion)
        {
            // Concatenates each element's decimal text with no separator, so {1,23} and {12,3}
            // both give "123"; the result is only unambiguous when every element has one digit.
            StringBuilder cadena = new StringBuilder();
            // Elements before posicion are skipped; a posicion at or past Length returns an empty
            // string.
            for (int i = posicion; i < ArrLista.Length; i++)
            {
                cadena.Append(ArrLista[i]);
            }
            return cadena.ToString();
        }

        /// <summary>
        /// Convierte una cadena de caracteres hexadecimales en una cadena de caracteres binarios
        /// </summary>
        /// <param name="CadenaS">Entrada de datos el cual sera convertido</param>
        /// <returns>Una cadena de caracteres con bits</returns>
        public static string ConvierteHexaaBinario(string CadenaS)
        {
            string output = string.Empty;
            // Reads two characters per byte, so an odd-length input throws at the last Substring.
            for (int i = 0; i < CadenaS.Length; i += 2)
            {
                // PadLeft(8) keeps every byte at exactly eight bits, e.g. "0A" becomes "00001010",
                // which Calculo_LRC relies on when it slices by eight.
                output += Convert.ToString(Convert.ToInt32(CadenaS.Substring(i, 2), 16), 2).PadLeft(8, '0');
            }
            return output;
        }

        /// <summary>
        /// Calcula e valor de la cadena en binario por el método de Checksum
        /// </summary>
        /// <param name="input">Cadena de entrada en binario</param>
        /// <returns>Un valor entero representativo(LRC)</returns>
        public static int Calculo_LRC(string input)
        {
            string chkSum = string.Empty;
            // Integer division drops any trailing bits that do not fill a whole byte.
            int Bloques = input.Length / 8;
            byte[] DatosBytes = new byte[Bloques];

            //Realizamos la conversión de datos a bytes
            for (int i = 0; i < Bloques; i++)
            {
                DatosBytes[i] = Convert.ToByte(input.Substring(8 * i, 8), 2);
            }
            // XOR of all bytes; an empty input gives 0, e.g. bytes 0x02 and 0x03 give 0x01.
            int total = 0;
            //Realizamos la operación Xor calculando e residual de los datos cifrados
            for (int i = 0; i < DatosBytes.Length; i++)
            {
                total ^= DatosBytes[i];
            }
            return total;
        }

        /// <summary>
        /// Convierte una cadena de caracteres en un arreglo de bytes.
        /// </summary>
        /// <param name="hex">Cadena con corresponde a una trama del mensaje ISO8583</param>
        /// <returns>Un arreglo de bytes que corresponde a la cadena pasada como parametro</returns>
        public static Byte[] HexToByteArray(String hex)
        {
            // Only even offsets start a pair; an odd-length string throws on the final
            // one-character Substring.
            Byte[] arr = Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
            return arr;
        }

        //display hex equivalent for a string text.
        public static String StringToHexa(string txt)
        {
            char[] charValues = txt.ToCharArray();
            string valorFinal = string.Empty;
            foreach (char c in charValues)
            {
                // No padding is applied, so characters below 0x10 yield one hex digit and the
                // output is no longer two digits per character; "0A" gives "3041".
                valorFinal += Convert.ToString(Convert.ToInt32(c), 16);
            }
            return valorFinal;
        }

        /// <summary>
        /// Segmenta en subcadenas una cadena en bits junto con el factor multiplo de ocho para convertir dicha segmentación en cadena en hexadecimal.
        /// </summary>
        /// <param name="bin">Cadena en binario</param>
        /// <param name="posiciones">Factor entero multiplo de ocho</param>
        /// <returns>
        /// Un CompleteMessage que resulta de la concatenación de datos 
        ///</returns>
        /// <example>
        ///int y = BinToHex("00001100"),8
        ///</example>
        public static String BinToHex(String bin, int posiciones)
        {
            int i = 0;
            string output = string.Empty;
            while (i < bin.Length)
            {
                // Each group gives one hex digit per four bits, e.g. "00001100" with 8 gives "0C".
                output += Convert.ToInt32(bin.Substring(i, posiciones), 2).ToString("X" + (posiciones + 3) / 4);
                i += posiciones;
            }
            return output;
        }

        public static string TiempoTxn()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// Convierte una cadena de caracteres en su equivalente en hexadecimal.
        /// </summary>
        /// <param name="txt">Cadena de caracteres en texto plano</param>
        /// <returns>Una cadena de texto que representa el valor de cada byte convertidos en hexadecimal</returns>
        public static String EnteroToHexa(int[] txt)
        {
            string valorFinal = string.Empty;
            foreach (int p in txt)
            {
                char c = (char)p;
                // Pads each value to two hex digits, e.g. 5 becomes "05"; values above 255 give
                // more than two digits.
                valorFinal += Convert.ToString(Convert.ToInt32(c), 16).PadLeft(2, '0');
            }
            return valorFinal;
        }

        /// <summary>
        /// Convierte una cadena en un entero agregando un espacio en blanco para que nunca esté vacía.
        /// </summary>
        /// <param name="CadenaChar">Expresión de cadena a analizar.</param>
        /// <param name="factor">Entero multiplo de 8 que delimitará en grupo de caracteres</param>
        /// <returns>Arreglo de tipo entero</returns>
        /// <example>
        /// <code>
        /// StringToArrayInt("1234567890",1);
        /// </code>
        /// </example>
        public static int[] StringToArrayInt(string CadenaChar, int factor)
        {
            int i = 0;
            // The array has Length/factor slots; a shorter trailing group is not given its own
            // slot.
            int[] lista = new int[CadenaChar.Length / factor];
            for (int indice = 0; indice < CadenaChar.Length; indice += factor)
            {
                try
                {
                    // Convert.ToInt32 throws FormatException on non-digit text, which is not
                    // caught here.
                    lista[i] = Convert.ToInt32(CadenaChar.Substring(indice, factor));
                }
                catch (ArgumentOutOfRangeException)
                {
                    // A trailing group shorter than factor makes Substring throw; the catch steps
                    // back one group and rewrites the previous slot with everything from there to
                    // the end, e.g. "12345" with factor 2 gives {12, 345}.
                    indice = indice - factor;
                    i--;
                    lista[i] = Convert.ToInt32(CadenaChar.Substring(indice, CadenaChar.Length - indice));
                    indice = indice + factor;
                }
                i++;
            }
            return lista;
        }

        /// <summary>
        /// Convierte una cadena de caracteres hexa en un texto plano
        /// </summary>
        /// <param name="cadenaHexa">Cadena en hexadecimal</param>
        /// <returns>Cadena de caracteres</returns>
        public static String StringHexToIntToChar(String cadenaHexa)
        {
            string valFinal = string.Empty;
            for (int i = 0; i < cadenaHexa.Length; i += 2)
            {
                // Each pair becomes one character by its code point, so the output has one
                // character per input byte.
                int codigo = Convert.ToInt32(cadenaHexa.Substring(i, 2), 16);
                valFinal += Char.ConvertFromUtf32(codigo);
            }
            return valFinal;
        }

        //************** Cifrar Tarjeta Debito o Credito
        #region CifrarTarjeta
        /// <summary>
        /// Método que oculta los datos de la tarjeta por medio de simbolos (*)
        /// </summary>
        /// <param name="numeroTarjeta">Primary Account Number</param>
        /// <returns>Cadena de texto (String)</returns>
        public static string CifrarTarjeta(string numeroTarjeta)
        {
            string __tarjetaCifrada = string.Empty;
            int start = 0;
            int end = 0;
            int Longitud = numeroTarjeta.Length;
            // Any other length leaves start and end at 0, so no digit is masked.
            switch (Longitud)
            {
                case 12:
                case 13:
                    start = 4;
                    end = 9;
                    break;
                case 14:
                case 15:
                    start = 5;
                    end = 10;
                    break;
                case 16:
                case 17:
                    start = 5;
                    end = 11;
                    break;
                case 18:
                case 19:
                    start = 5;
                    end = 14;
                    break;
            }
            for (int i = 0; i < numeroTarjeta.Length; i++)
            {
                // Both bounds are exclusive, e.g. a 16-digit number masks positions 6 to 10 only,
                // keeping six leading and five trailing digits.
                if (i > start && i < end)
                {
                    __tarjetaCifrada += "*";
                }
                else
                {
                    __tarjetaCifrada += numeroTarjeta.Substring(i, 1);
                }
            }
            return __tarjetaCifrada;
        }
        #endregion

        public static string ValidaLrcRcv(ref string __trazaHexa)
        {
            string _mrcL = string.Empty;
            // The LRC covers everything except the last two hex characters, which hold the
            // received LRC byte.
            _mrcL = Convert.ToString(Calculo_LRC(ConvierteHexaaBinario(__trazaHexa.Substring(0, __trazaHexa.Length - 2))));
            // Strips the last four hex characters, two bytes, from the caller's string through the
            // ref parameter.
            __trazaHexa = __trazaHexa.Remove(__trazaHexa.Length - 4, 4);
            return _mrcL;
        }

        internal static void tipoOperacion()
        {
            // Sets the shared static factor from the Windows major and minor version; major
            // versions other than 5 and 6, and 6.0, leave factor unchanged.
            switch (Environment.OSVersion.Version.Major)
            {
                case 5:
                    factor = 1.15;
                    break;
                case 6:
                    switch (Environment.OSVersion.Version.Minor)
                    {
                        case 2:
                            factor = 1;
                            break;
                        case 1:
                            factor = 1.10;
                            break;
                        case 0:
                            break;
                        default:
                            factor = 1;
                            break;
                    }
                    break;
            }
            return;
        }

        public static void logMerchant(string __rsp, Iso8583 DE, string __idSerial, string __cuenta, string __mensaje)
        {
            string pathLog = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "logMerchant.txt");
            string Logheader = string.Empty;
            string __traza = (DE)[2];
            string __aut = (DE)[38] == null ? "N/A" : (DE)[38];
            string __v = (DE)[39] == null ? "N/A" : (DE)[39];

            Modo_Captura.EsquemaTarjeta __esquema = new Modo_Captura.EsquemaTarjeta();
            StringBuilder __cadenaBld = new StringBuilder();
            FileStream fs = null;

            // When field 2 is missing, nineteen zeros stand in so that the six-digit prefix and
            // the masking below still work.
            if (__traza == null) __traza = ("0").PadLeft(19, '0');

            // The first six digits of the card number are taken as the issuer prefix; non-digits
            // there throw.
            __esquema.IdentificadorEmisor(Convert.ToInt32(__traza.Substring(0, 6)));

            if (!File.Exists(pathLog))
            {
                // The header row is only written when the file does not yet exist, so every row
                // after it keeps the same column order.
                using (fs = File.Create(pathLog))
                {
                    Byte[] title = new UTF8Encoding(true).GetBytes("     Fecha     ;");
                    fs.Write(title, 0, title.Length);
                    Byte[] _codigo = new UTF8Encoding(true).GetBytes("Código;");
                    fs.Write(_codigo, 0, _codigo.Length);
                    Byte[] _producto = new UTF8Encoding(true).GetBytes(" Producto ;");
                    fs.Write(_producto, 0, _producto.Length);
                    Byte[] _tipoCuenta = new UTF8Encoding(true).GetBytes("   Tipo  ;");
                    fs.Write(_tipoCuenta, 0, _tipoCuenta.Length);
                    Byte[] _numeroTarjeta = new UTF8Encoding(true).GetBytes("      Tarjeta      ;");
                    fs.Write(_numeroTarjeta, 0, _numeroTarjeta.Length);
                    Byte[] _idSerialCT = new UTF8Encoding(true).GetBytes("  Serial   ;");
                    fs.Write(_idSerialCT, 0, _idSerialCT.Length);
                    Byte[] _aut = new UTF8Encoding(true).GetBytes("Autorización;");
                    fs.Write(_aut, 0, _aut.Length);
                    Byte[] _v = new UTF8Encoding(true).GetBytes("Respuesta;");
                    fs.Write(_v, 0, _v.Length);
                    Byte[] Trama = new UTF8Encoding(true).GetBytes("Trama;");
                    fs.Write(Trama, 0, Trama.Length);
                }
                File.AppendAllText(pathLog, "\n" + Logheader + Environment.NewLine);
            }

            __cadenaBld.Append((TiempoTxn()).PadRight(15) + ";");
            __cadenaBld.Append((__rsp).PadLeft(6) + ";");
            __cadenaBld.Append((__esquema.Producto).PadRight(10) + ";");
            // An empty account type falls back to the type found from the card prefix.
            __cadenaBld.Append(((__cuenta == "") ? __esquema.Tipo.PadRight(9) : __cuenta.ToUpper().PadRight(9)) + ";");
            // Only the masked card number is written to the log.
            __cadenaBld.Append((CifrarTarjeta(__traza)).PadRight(19) + ";");
            __cadenaBld.Append((__idSerial).PadRight(11) + ";");
            __cadenaBld.Append((__aut).PadRight(12) + ";");
            __cadenaBld.Append((__v).PadRight(9) + ";");
            __cadenaBld.Append((__mensaje).PadLeft(5) + ";");

            using (StreamWriter w = new StreamWriter(fs = File.Open(pathLog, FileMode.Append)))
            {
                w.WriteLine(__cadenaBld);
            }
            fs.Close();
        }

        public DataBlockSolvaTia ValidaCuenta(Objetos.TipoCuenta __cuenta, string __retorno, Iso8583 __dE)
        {
            Objetos.DataBlockSolvaTia _info = new DataBlockSolvaTia();
            POS.Cliente cliente = new POS.Cliente();

            // Always returns a failed result with code 4; the approval code "00" only adds the
            // extra call before it returns.
            _info.CodigoRespuesta = 4;
            _info.Exito = false;
            _info.Mensaje = "No se pudo procesar la transacción. El tipo de cuenta " + __cuenta.ToString() + " no coincide con la tarjeta utilizada.";
            if (__retorno.Equals("00"))
            {
                cliente.ProcesarRespuesta(BitConverter.ToString(__dE.ToMsg()).Replace("-", ""), "");
            }
            return _info;
        }
    }
}
