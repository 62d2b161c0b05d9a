using System;
using System.Collections.Generic;
using System.Reflection;
using GarviZa.Modo_Captura;

namespace GarviZa
{
    /*ETIQUETAS EMV QUE LEEN LOS DESGLOSES*/
    public enum TAGS
    {
        T4F, T57, T5F24, T5F34, T71, T72, T84, T8A, T91, T95, T9A, T9B, T9F21, T9F26, T9F27, T9F37, T9F39
    }

    /*CLASE QUE GUARDA LAS ETIQUETAS EMV LEÍDAS DEL CHIP*/
    public class TagEMV
    {
        #region Etiquetas
        public static string T4F;
        public static string T57;
        public static string T5F24;
        public static string T5F34;
        public static string T71;
        public static string T72;
        public static string T84;
        /* CODIGO DE RESPUESTA DE LA AUTORIZACION: SE GUARDA COMO TEXTO ("00", "Z1") */
        public static string T8A;
        public static string T91;
        public static string T95;
        public static string T9A;
        public static string T9B;
        public static string T9F21;
        public static string T9F26;
        public static string T9F27;
        public static string T9F37;
        public static string T9F39;

        /* VALORES LEÍDOS PARA ARMAR EL CAMPO 55 (ValidarEmv.Objeto) */
        internal static Dictionary<string, EtiquetadoEmv> lista = EtiquetadoEmv.Etiquetas();
        /* POSICIÓN DONDE TERMINAN LAS ETIQUETAS Y COMIENZAN LOS DATOS QUE LES SIGUEN (PIN) */
        internal static int posicionEmv;
        /* RESULTADO DEL ÚLTIMO DESGLOSE: "00" O CÓDIGO DE ERROR */
        internal static string respuestaEmv;
        #endregion

        #region DesgloseChip
        /// <summary>
        /// Lee las etiquetas BER-TLV (texto hexadecimal) y asigna las encontradas; las demás quedan
        /// como estaban. Forma 'V': en __posicion hay tres dígitos con la cantidad de caracteres de
        /// las etiquetas, que siguen. Forma 'I': las etiquetas empiezan __posicion bytes después del
        /// inicio y llegan hasta el final. Devuelve "00", o "03" cuando la trama no se puede leer.
        /// </summary>
        internal static string DesgloseChip(int __posicion, string __traza, ref TAGS __tags, char __terminal)
        {
            try
            {
                string datos;
                if (__terminal == 'V')
                {
                    int longitud = Convert.ToInt32(__traza.Substring(__posicion, 3));
                    datos = __traza.Substring(__posicion + 3, longitud);
                    posicionEmv = __posicion + 3 + longitud;
                }
                else
                {
                    datos = __traza.Substring(__posicion * 2);
                    posicionEmv = __traza.Length;
                }

                int i = 0;
                while (i < datos.Length)
                {
                    // Los bits 1 a 5 del primer byte en 1 indican que la etiqueta sigue en los bytes
                    // siguientes, mientras éstos tengan el bit 8 en 1.
                    string etiqueta = datos.Substring(i, 2);
                    i += 2;
                    if ((Convert.ToByte(etiqueta, 16) & 0x1F) == 0x1F)
                    {
                        string siguiente;
                        do
                        {
                            siguiente = datos.Substring(i, 2);
                            etiqueta += siguiente;
                            i += 2;
                        } while ((Convert.ToByte(siguiente, 16) & 0x80) != 0);
                    }
                    // Longitud corta (hasta 7F) o larga (81 o 82 seguido de uno o dos bytes).
                    int longitud = Convert.ToInt32(datos.Substring(i, 2), 16);
                    i += 2;
                    if (longitud > 0x80)
                    {
                        int bytes = (longitud & 0x7F) * 2;
                        longitud = Convert.ToInt32(datos.Substring(i, bytes), 16);
                        i += bytes;
                    }
                    string valor = datos.Substring(i, longitud * 2);
                    i += longitud * 2;
                    Asignar("T" + etiqueta.ToUpper(), valor.ToUpper(), ref __tags);
                }
                respuestaEmv = "00";
            }
            catch (Exception)
            {
                respuestaEmv = "03";
            }
            return respuestaEmv;
        }

        private static void Asignar(string __nombre, string __valor, ref TAGS __tags)
        {
            if (lista.ContainsKey(__nombre)) lista[__nombre].Valor = __valor;

            FieldInfo campo = typeof(TagEMV).GetField(__nombre, BindingFlags.Public | BindingFlags.Static);
            if (campo == null) return;
            campo.SetValue(null, __nombre == "T8A" ? Utilidades.StringHexToIntToChar(__valor) : __valor);
            __tags = (TAGS)Enum.Parse(typeof(TAGS), __nombre);
        }
        #endregion
    }
}
