using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using GarviZa.Ingenico.iPP320;
using GarviZa.Trazas;
using GarviZa.Verifone.Vx820;

namespace GarviZa.Generalidades_PinPad
{
    /// <summary>
    /// Conexión con el PinPad por el puerto serial de la configuración (Puerto, Modelo) y las
    /// operaciones del dispositivo que no son de venta.
    /// </summary>
    public class DetalleDispositivos
    {
        #region Estado
        /* PASO QUE SIGUE A LA VERIFICACIÓN DE LLAVES DEL VX820: MODO DE LECTURA */
        internal string codigoInicio = "Z90";
        /* ESTATUS DEL PINPAD EN LA ÚLTIMA CARGA DE LLAVE PÚBLICA Y DE TRABAJO */
        internal static string estadoCapk = "C0";
        internal static string estadoLlaveTrabajo = "C0";
        /* MILISEGUNDOS DE ESPERA DE UNA RESPUESTA QUE NO DEPENDE DEL TARJETAHABIENTE */
        internal const int TiempoRespuesta = 3000;
        private SerialPort puerto;
        #endregion

        #region Operaciones del dispositivo
        /// <summary>
        /// El puerto abre y el PinPad responde la consulta de parámetros.
        /// </summary>
        public bool PruebaConexion()
        {
            try
            {
                if (Modelo() == 'I')
                    return ConfiguracionIngenico(new MensajeISO()) == "00";
                return new DatosTerminal().DatosTemporalPinPad(Intercambio("Z1", null, TiempoRespuesta)[1]) == "00";
            }
            catch (Exception) { return false; }
            finally { Cerrar(); }
        }

        /// <summary>
        /// Deja el PinPad en espera con el texto de terminal listo.
        /// </summary>
        public bool LimpiarDispositivo()
        {
            try
            {
                string p;
                if (Modelo() == 'I')
                    return Intercambio("DSP", new ConstruirMensajeIngenico().Mostrar(3), TiempoRespuesta)[1].Substring(4, 2) == "00";
                return Intercambio("Z3", new ConstruirMensajeVerifone().Z3(2, out p), TiempoRespuesta)[1] == "00";
            }
            catch (Exception) { return false; }
            finally { Cerrar(); }
        }

        /// <summary>
        /// Reinicia el PinPad (Z8 o CF0). Con __reiniciarFlujo la próxima venta repite la
        /// inicialización del PinPad.
        /// </summary>
        public bool ReiniciarPinPad(bool __reiniciarFlujo)
        {
            try
            {
                string p;
                bool reiniciado;
                if (Modelo() == 'I') reiniciado = ConfiguracionIngenico(new MensajeISO()) == "00";
                else reiniciado = Intercambio("Z8", new ConstruirMensajeVerifone().Z8(out p), TiempoRespuesta)[1] == "00";
                if (__reiniciarFlujo) Principal.financiero = false;
                return reiniciado;
            }
            catch (Exception) { return false; }
            finally { Cerrar(); }
        }

        /// <summary>
        /// Serial leído de los parámetros del PinPad; "000000000" cuando no responde.
        /// </summary>
        public string NumeroSerialTerminal()
        {
            try
            {
                string p;
                if (Modelo() == 'I')
                {
                    if (ConfiguracionIngenico(new MensajeISO()) != "00") return "000000000";
                }
                else
                {
                    string datos = Intercambio("Z1", null, TiempoRespuesta)[1];
                    new DesgloseMensajeVerifone(datos, 0, false).ParametrosPinPad(datos, out p);
                }
                return Principal.SerialTerminal;
            }
            catch (Exception) { return "000000000"; }
            finally { Cerrar(); }
        }

        public string Capk()
        {
            return estadoCapk;
        }

        public string LlaveTrabajo()
        {
            return estadoLlaveTrabajo;
        }

        /// <summary>
        /// Paso que pide el PIN de una tarjeta de débito de banda: "VB" Vx820, "IB" iPP320.
        /// </summary>
        public string CodigoOperacionDebito(string __terminalBanda)
        {
            return (__terminalBanda == "IB") ? "*PIN" : "*E02";
        }

        /// <summary>
        /// Configuración del iPP320 (CF0): deja el serial en Principal.SerialTerminal y devuelve el
        /// estatus del PinPad.
        /// </summary>
        internal string ConfiguracionIngenico(MensajeISO __mensaje)
        {
            string p = "CF0";
            string[] r = Intercambio("CF0", new ConstruirMensajeIngenico().CF0(true), TiempoRespuesta);
            return new DesgloseMensajeIngenico(r[1], r[0]).configuracionPinPad(ref __mensaje, ref p);
        }
        #endregion

        #region Puerto serial
        internal static char Modelo()
        {
            return Properties.Settings.Default.Modelo;
        }

        /// <summary>
        /// Envía un comando con Mensaje_PinPad y lee la respuesta: {código, datos}. Los datos son
        /// texto en el Vx820 y, en el iPP320, el hexadecimal de longitud, estatus y datos.
        /// </summary>
        internal string[] Intercambio(string __comando, byte[] __datos, int __espera)
        {
            if (puerto == null || !puerto.IsOpen)
            {
                // Un puerto con ruta que no existe es un PinPad desconectado, no un acceso denegado.
                if (Path.IsPathRooted(Properties.Settings.Default.Puerto) && !File.Exists(Properties.Settings.Default.Puerto))
                    throw new FileNotFoundException(Properties.Settings.Default.Puerto);
                puerto = new SerialPort(Properties.Settings.Default.Puerto, 9600, Parity.None, 8, StopBits.One);
                puerto.WriteTimeout = TiempoRespuesta;
                puerto.Open();
                puerto.DiscardInBuffer();
            }
            Mensaje_PinPad mensaje = new Mensaje_PinPad()
            {
                InicioMensaje = "02",
                FinMensaje = "03",
                Tipo = System.Text.Encoding.ASCII.GetBytes(__comando),
                Data = __datos,
                SinDatos = __datos == null || (__datos.Length == 0 && Modelo() == 'V'),
                Terminal = Modelo()
            };
            byte[] trama = mensaje.Mensaje_de_Solicitud();
            puerto.Write(trama, 0, trama.Length);

            // Respuesta: 02, código de tres caracteres, (longitud de dos bytes en el iPP320), datos, 03 y LRC.
            puerto.ReadTimeout = __espera;
            while (puerto.ReadByte() != 0x02) { }
            List<byte> respuesta = new List<byte>(Leer(3));
            if (Modelo() == 'I')
            {
                byte[] longitud = Leer(2);
                respuesta.AddRange(longitud);
                respuesta.AddRange(Leer(longitud[0] * 256 + longitud[1] + 1));
            }
            else
            {
                int b;
                do { b = puerto.ReadByte(); respuesta.Add((byte)b); } while (b != 0x03);
            }
            respuesta.AddRange(Leer(1));

            string hexa = BitConverter.ToString(respuesta.ToArray()).Replace("-", "");
            string lrc = hexa.Substring(hexa.Length - 2);
            if (Utilidades.ValidaLrcRcv(ref hexa) != Convert.ToInt32(lrc, 16).ToString())
                throw new InvalidDataException("LRC");
            string codigo = System.Text.Encoding.ASCII.GetString(respuesta.ToArray(), 0, 3);
            string datos = (Modelo() == 'I') ? hexa.Substring(6) : Utilidades.StringHexToIntToChar(hexa.Substring(6));
            return new string[] { codigo, datos };
        }

        private byte[] Leer(int __cantidad)
        {
            byte[] datos = new byte[__cantidad];
            int leidos = 0;
            while (leidos < __cantidad) leidos += puerto.Read(datos, leidos, __cantidad - leidos);
            return datos;
        }

        internal void Cerrar()
        {
            if (puerto != null && puerto.IsOpen) puerto.Close();
            puerto = null;
        }

        /// <summary>
        /// Código de puerto para una falla del intercambio (los que nombran Cliente y EstadoOperacionVx).
        /// </summary>
        internal static string CodigoPuerto(Exception __ex)
        {
            if (__ex is TimeoutException) return "C7";
            if (__ex is UnauthorizedAccessException) return "C4";
            if (__ex is IOException) return "C0";
            // Una respuesta que no se pudo leer.
            return "C8";
        }
        #endregion
    }
}
