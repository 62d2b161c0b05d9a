/*
 * Holds the hex text pieces of the PIN pad purchase frames in static fields, with one nested class
 * for the debit frame and one for the credit frame. Escribe joins a class's public fields into one
 * hex string.
 */
using GarviZa.Properties;
using System.Linq;
using System.Reflection;
using System.Text;

namespace GarviZa.Verifone.Vx820
{
    class Estructuras
    {
        internal static string separador = "1C";
        /// <summary>
        /// Adding or removing a public field here changes the debit frame that Escribe writes; null
        /// fields contribute nothing.
        /// </summary>
        internal class Débito
        {
            //Tipo de Lectura de PIN
            public static string minPIN = Utilidades.StringToHexa("04");
            public static string maxPIN = Utilidades.StringToHexa("06");
            public static string nullFlag = Utilidades.StringToHexa("N");
            public static string IndiceDeLlave;
            public static string LlaveTrabajo;
            public static string mensaje2;
            public static string mensaje1 = Utilidades.StringToHexa("COMPRA MAESTRO") + Estructuras.separador;
            public static string MensajeProcesado;
            public static string Flag3DES;
        }

        internal class Crédito
        {
            //Tipo de Transaccion: Compra = 0 || Anulación = 1
            //indicadorMonto:No es notación de coma.
            public static string TipoTransaccionEMV = Utilidades.StringToHexa(Settings.Default.TipoTransaccionEMV);
            public static string IndicadorMonto = "4D54";
            public static string IndicadorMontoAdicional = "4D41";
            public static string MontoTransaccion;
            public static string MontoAdicional;
        }

        public static string Escribe(bool __debito)
        {
            FieldInfo[] Campos = (__debito) ? typeof(Estructuras.Débito).GetFields() : typeof(Estructuras.Crédito).GetFields();
            StringBuilder _cadenaArmada = new StringBuilder();
            foreach (var campo in Campos)
            {
                // Static fields need no instance, hence null; a null value appends nothing.
                _cadenaArmada.Append(campo.GetValue(null));
            }
            return _cadenaArmada.ToString();
        }
    }
}
