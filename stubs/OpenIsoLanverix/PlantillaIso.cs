// Stand-in for the OpenIsoLanverix ISO 8583 library, which no registry serves: only the members that GarviZa calls.

using System.Collections.Generic;

namespace OpenIsoLanverix
{
    #region Enumeraciones

    /// <summary>Redes con plantilla conocida.</summary>
    public enum RedIso
    {
        BANESCO
    }

    /// <summary>Forma en que un campo va en el mensaje.</summary>
    internal enum FormatoCampo
    {
        NumericoFijo,   // n: relleno con '0' a la izquierda
        AlfaFijo,       // an/ans: relleno con espacios a la derecha
        LlVar,          // 2 dígitos ASCII de longitud + texto
        LllVar,         // 3 dígitos ASCII de longitud + texto
        LlVarBinario,   // 2 dígitos ASCII (bytes) + bytes
        LllVarBinario   // 3 dígitos ASCII (bytes) + bytes
    }

    #endregion

    #region CampoIso

    /// <summary>Definición de un campo: formato, longitud (fija o máxima) y si exige dígitos.</summary>
    internal sealed class CampoIso
    {
        public int Numero { get; }
        public FormatoCampo Formato { get; }
        public int Longitud { get; }
        public bool SoloDigitos { get; }

        public CampoIso(int numero, FormatoCampo formato, int longitud, bool soloDigitos = false)
        {
            Numero = numero;
            Formato = formato;
            Longitud = longitud;
            SoloDigitos = soloDigitos || formato == FormatoCampo.NumericoFijo;
        }

        public bool EsBinario => Formato == FormatoCampo.LlVarBinario || Formato == FormatoCampo.LllVarBinario;

        /// <summary>Dígitos del prefijo de longitud (0 si es fijo).</summary>
        public int DigitosPrefijo => Formato switch
        {
            FormatoCampo.LlVar or FormatoCampo.LlVarBinario => 2,
            FormatoCampo.LllVar or FormatoCampo.LllVarBinario => 3,
            _ => 0
        };
    }

    #endregion

    #region PlantillaIso

    /// <summary>Definiciones de campo de una red.</summary>
    public sealed class PlantillaIso
    {
        private readonly Dictionary<int, CampoIso> _campos = new Dictionary<int, CampoIso>();

        internal RedIso Red { get; }

        internal PlantillaIso(RedIso red)
        {
            Red = red;
        }

        internal void Agregar(int numero, FormatoCampo formato, int longitud, bool soloDigitos = false)
        {
            _campos[numero] = new CampoIso(numero, formato, longitud, soloDigitos);
        }

        /// <summary>Definición del campo; los no listados son LLLVAR de texto (máx. 999).</summary>
        internal CampoIso Campo(int numero)
        {
            return _campos.TryGetValue(numero, out CampoIso campo)
                ? campo
                : new CampoIso(numero, FormatoCampo.LllVar, 999);
        }

        /// <summary>Plantilla de BANESCO (47, 48, 54, 56, 60..63, 90: LLLVAR de texto por defecto).</summary>
        internal static PlantillaIso Banesco()
        {
            var p = new PlantillaIso(RedIso.BANESCO);
            int[] numeros = { 3, 4, 7, 11, 12, 13, 14, 18, 19, 22, 23, 24, 25, 49 };
            int[] largos = { 6, 12, 10, 6, 6, 4, 4, 4, 3, 3, 3, 3, 2, 3 };
            for (int i = 0; i < numeros.Length; i++)
            {
                p.Agregar(numeros[i], FormatoCampo.NumericoFijo, largos[i]);
            }
            p.Agregar(37, FormatoCampo.AlfaFijo, 12);
            p.Agregar(38, FormatoCampo.AlfaFijo, 6);
            p.Agregar(39, FormatoCampo.AlfaFijo, 2);
            p.Agregar(41, FormatoCampo.AlfaFijo, 8);
            p.Agregar(42, FormatoCampo.AlfaFijo, 15);
            p.Agregar(43, FormatoCampo.AlfaFijo, 40);
            p.Agregar(2, FormatoCampo.LlVar, 19, soloDigitos: true);
            p.Agregar(32, FormatoCampo.LlVar, 11);
            p.Agregar(35, FormatoCampo.LlVar, 40);
            p.Agregar(45, FormatoCampo.LlVar, 76);
            p.Agregar(52, FormatoCampo.LlVarBinario, 32);
            p.Agregar(53, FormatoCampo.LlVarBinario, 32);
            p.Agregar(55, FormatoCampo.LllVarBinario, 999);
            return p;
        }
    }

    #endregion
}
