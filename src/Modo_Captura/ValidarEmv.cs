/*
 * Builds the chip data string from a tag dictionary and tests single bits of a byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GarviZa.Modo_Captura
{
    static class ValidarEmv
    {
        /*CONVIERTE EL DICCIONARIO EN UNA CADENA QUE SE ENVIARÁ AL CHIP*/
        public static string Objeto<T>(this IDictionary<string, EtiquetadoEmv> __origen) where T : class, new()
        {
            StringBuilder datos = new StringBuilder();
            string Etiqueta = string.Empty;
            foreach (KeyValuePair<string, EtiquetadoEmv> item in __origen)
            {
                // Appends the key without its leading 'T'; the bare tag is cut back out below if
                // no value follows it.
                datos.Append(item.Key).Remove(datos.ToString().LastIndexOf('T'), 1);
                Etiqueta = item.Key.Remove(0, 1);
                if (item.Value.Flag && item.Value.Valor != null && item.Value.Valor != "")
                {
                    // The length is half the value's hex-character count, written in hex with two
                    // digits. A 12-character 9F02 value yields 9F0206 followed by the value.
                    datos.Append(Convert.ToString(item.Value.Valor.Length / 2, 16).PadLeft(2, '0'));
                    datos.Append(item.Value.Valor);
                }
                else if (Etiqueta.Equals("9C") && item.Value.Valor == null) datos.Append("0100"); // VALOR POR DEFECTO A 9C AL NO ENCONTRAR EL VALOR CORRESPONDIENTE
                else datos.Remove(datos.ToString().LastIndexOf(Etiqueta), Etiqueta.Length);
            }

            return datos.ToString();
        }

        /*MAPEO DEL TVR Y EL TSI */
        internal static bool IsBitSet(this Byte b, Int32 pos)
        {
            if (pos < 0 || pos > 7) throw new ArgumentOutOfRangeException("pos", "El indice debe estar entre el rango 0 al 7.");
            // Bit 0 is the least significant: for 0x80, pos 7 is set and pos 0 is not.
            return ((b & (1 << pos)) != 0);
        }
    }
}
