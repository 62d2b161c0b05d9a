// Stand-in for the OpenIsoLanverix ISO 8583 library, which no registry serves: only the members that GarviZa calls.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace OpenIsoLanverix
{
    /// <summary>Mensaje ISO 8583 sin MTI: bitmap(s) y campos 2..128 en texto ASCII o binario.</summary>
    public class Iso8583
    {
        #region Estado

        private readonly PlantillaIso _plantilla;
        private readonly SortedDictionary<int, string> _campos = new SortedDictionary<int, string>();

        #endregion

        #region Constructores

        public Iso8583()
            : this(SelectRed(RedIso.BANESCO))
        {
        }

        public Iso8583(PlantillaIso plantilla)
        {
            _plantilla = plantilla ?? throw new ArgumentNullException(nameof(plantilla));
        }

        public static PlantillaIso SelectRed(RedIso red)
        {
            if (red == RedIso.BANESCO) { return PlantillaIso.Banesco(); }
            throw new ArgumentException("Red ISO desconocida: " + red, nameof(red));
        }

        #endregion

        #region Campos

        /// <summary>Valor del campo (null si no está); asignar null o "" lo elimina.</summary>
        public string this[int campo]
        {
            get
            {
                ValidarNumero(campo);
                return _campos.TryGetValue(campo, out string valor) ? valor : null;
            }
            set
            {
                ValidarNumero(campo);
                if (string.IsNullOrEmpty(value))
                {
                    _campos.Remove(campo);
                }
                else
                {
                    _campos[campo] = value;
                }
            }
        }

        private static void ValidarNumero(int campo)
        {
            if (campo < 2 || campo > 128)
            {
                throw new ArgumentOutOfRangeException(nameof(campo), "El campo debe estar entre 2 y 128.");
            }
        }

        #endregion

        #region Empaquetado

        /// <summary>Bitmap primario (y secundario si hay campos > 64) seguido de los campos en orden.</summary>
        public byte[] ToMsg()
        {
            bool secundario = _campos.Count > 0 && _campos.Keys.Max() > 64;

            var bitmap = new byte[secundario ? 16 : 8];
            if (secundario) { bitmap[0] |= 0x80; }
            foreach (int n in _campos.Keys)
            {
                bitmap[(n - 1) / 8] |= (byte)(0x80 >> ((n - 1) % 8));
            }

            var salida = new List<byte>(bitmap);
            foreach (KeyValuePair<int, string> par in _campos)
            {
                salida.AddRange(EmpacarCampo(_plantilla.Campo(par.Key), par.Value));
            }
            return salida.ToArray();
        }

        private static byte[] EmpacarCampo(CampoIso def, string valor)
        {
            byte[] datos;
            if (def.EsBinario)
            {
                datos = DeHex(valor, def.Numero);
            }
            else
            {
                if (def.Formato == FormatoCampo.NumericoFijo) { valor = valor.PadLeft(def.Longitud, '0'); }
                if (def.Formato == FormatoCampo.AlfaFijo) { valor = valor.PadRight(def.Longitud, ' '); }
                if (valor.Any(c => c > 0x7F))
                {
                    throw new ArgumentException("Campo " + def.Numero + ": contiene caracteres no ASCII.");
                }
                if (def.SoloDigitos && !SonDigitos(valor))
                {
                    throw new ArgumentException("Campo " + def.Numero + ": debe contener solo dígitos.");
                }
                datos = Encoding.ASCII.GetBytes(valor);
            }

            if (datos.Length > def.Longitud)
            {
                throw new ArgumentException(string.Format(
                    "Campo {0}: longitud {1} supera el máximo de {2}.", def.Numero, datos.Length, def.Longitud));
            }

            if (def.DigitosPrefijo == 0)
            {
                return datos;
            }
            string prefijo = datos.Length.ToString().PadLeft(def.DigitosPrefijo, '0');
            var resultado = new byte[prefijo.Length + datos.Length];
            Encoding.ASCII.GetBytes(prefijo, 0, prefijo.Length, resultado, 0);
            Buffer.BlockCopy(datos, 0, resultado, prefijo.Length, datos.Length);
            return resultado;
        }

        #endregion

        #region Desempaquetado

        /// <summary>Lee desde offset lo que escribe ToMsg y reemplaza los campos (los bytes sobrantes se ignoran).</summary>
        public void Unpack(byte[] datos, int offset)
        {
            if (datos == null) { throw new ArgumentNullException(nameof(datos)); }
            if (offset < 0 || offset > datos.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "Desplazamiento fuera del mensaje.");
            }

            int pos = offset;
            byte[] bitmap = Leer(datos, ref pos, 8, "bitmap primario");
            if ((bitmap[0] & 0x80) != 0)
            {
                byte[] completo = new byte[16];
                Buffer.BlockCopy(bitmap, 0, completo, 0, 8);
                Buffer.BlockCopy(Leer(datos, ref pos, 8, "bitmap secundario"), 0, completo, 8, 8);
                bitmap = completo;
            }

            // Se llena aparte para no dejar el mensaje a medias si algo falla
            var nuevos = new SortedDictionary<int, string>();
            for (int n = 2; n <= bitmap.Length * 8; n++)
            {
                if ((bitmap[(n - 1) / 8] & (0x80 >> ((n - 1) % 8))) == 0) { continue; }

                CampoIso def = _plantilla.Campo(n);
                int largo = def.Longitud;
                if (def.DigitosPrefijo > 0)
                {
                    string prefijo = Encoding.ASCII.GetString(Leer(datos, ref pos, def.DigitosPrefijo, "longitud del campo " + n));
                    if (!SonDigitos(prefijo) || (largo = int.Parse(prefijo)) > def.Longitud)
                    {
                        throw new FormatException(string.Format(
                            "Campo {0}: prefijo de longitud inválido '{1}' (máximo {2}).", n, prefijo, def.Longitud));
                    }
                }

                byte[] bruto = Leer(datos, ref pos, largo, "campo " + n);
                if (def.EsBinario)
                {
                    nuevos[n] = Convert.ToHexString(bruto);
                }
                else
                {
                    if (bruto.Any(b => b > 0x7F))
                    {
                        throw new FormatException("Campo " + n + ": contiene bytes no ASCII.");
                    }
                    string valor = Encoding.ASCII.GetString(bruto);
                    if (def.SoloDigitos && !SonDigitos(valor))
                    {
                        throw new FormatException("Campo " + n + ": se esperaban solo dígitos.");
                    }
                    nuevos[n] = valor;
                }
            }

            _campos.Clear();
            foreach (var par in nuevos) { _campos[par.Key] = par.Value; }
        }

        private static byte[] Leer(byte[] datos, ref int pos, int cantidad, string que)
        {
            if (datos.Length - pos < cantidad)
            {
                throw new FormatException(string.Format(
                    "Mensaje corto: faltan bytes para {0} (se esperaban {1}, quedan {2}).", que, cantidad, datos.Length - pos));
            }
            var parte = new byte[cantidad];
            Buffer.BlockCopy(datos, pos, parte, 0, cantidad);
            pos += cantidad;
            return parte;
        }

        #endregion

        #region Utilidades

        private static bool SonDigitos(string texto) => texto.All(c => c >= '0' && c <= '9');

        private static byte[] DeHex(string hex, int campo)
        {
            if (hex.Length % 2 != 0)
            {
                throw new ArgumentException("Campo " + campo + ": el texto hexadecimal debe tener longitud par.");
            }
            try
            {
                return Convert.FromHexString(hex);
            }
            catch (FormatException)
            {
                throw new ArgumentException("Campo " + campo + ": el valor no es hexadecimal válido.");
            }
        }

        #endregion
    }
}
