/*
 * Exercises each non-sale operation of Cliente on both pin pad models. Each runs inside a fresh
 * Dispositivo rig holding a Visa chip card, except the no-device case, which builds the rig
 * without a simulator. Each row pairs a model with a serial of the length that model reports: nine
 * digits for V and eight for I. The key tests also send one malformed value and expect rejection
 * code 70.
 */
using GarviZa.POS;
using Xunit;

namespace GarviZa.Tests
{
    /// <summary>
    /// Trabajos del PinPad que no son ventas, en los dos modelos, contra el PinPad simulado.
    /// </summary>
    [Collection("PinPad")]
    public class PinPadTests
    {
        /// <summary>
        /// Eight hex digits repeated 32 times give 256 hex characters, inside the 128 to 496 range
        /// the simulator accepts for this key.
        /// </summary>
        private static readonly string LlavePublica = string.Concat(System.Linq.Enumerable.Repeat("C3D2A5F1", 32));

        [Theory]
        [InlineData('V', "275123456")]
        [InlineData('I', "27512345")]
        public void TestConexion(char modelo, string serial)
        {
            using (new Dispositivo(modelo, serial, Dispositivo.Visa(true)))
            {
                Assert.True(new Cliente().TestConexion().Exito);
            }
        }

        [Theory]
        [InlineData('V', "275123456")]
        [InlineData('I', "27512345")]
        public void ObtenerSerial(char modelo, string serial)
        {
            using (new Dispositivo(modelo, serial, Dispositivo.Visa(true)))
            {
                Objetos.RespuestaSolvaTia respuesta = new Cliente().ObtenerSerial();
                Assert.True(respuesta.Exito);
                // The simulator reports its serial trimmed or zero-padded to nine digits (V) or
                // eight (I), matching the lengths in the rows above.
                Assert.Equal(serial, respuesta.Mensaje);
            }
        }

        [Theory]
        [InlineData('V')]
        [InlineData('I')]
        public void SinPinPad_Codigo1(char modelo)
        {
            using (new Dispositivo(modelo, null, null))
            {
                Assert.Equal(1, new Cliente().TestConexion().CodigoRespuesta);
                Objetos.RespuestaSolvaTia serial = new Cliente().ObtenerSerial();
                Assert.Equal(1, serial.CodigoRespuesta);
                Assert.Equal("000000000", serial.Mensaje);
            }
        }

        [Theory]
        [InlineData('V', "275123456")]
        [InlineData('I', "27512345")]
        public void LimpiarPinPad(char modelo, string serial)
        {
            using (new Dispositivo(modelo, serial, Dispositivo.Visa(true)))
            {
                Assert.True(new Cliente().LimpiarPinPad().Exito);
            }
        }

        [Theory]
        [InlineData('V', "275123456")]
        [InlineData('I', "27512345")]
        public void Reiniciar(char modelo, string serial)
        {
            using (new Dispositivo(modelo, serial, Dispositivo.Visa(true)))
            {
                // The rig clears this flag, so it is set here to see Reiniciar clear it.
                Principal.financiero = true;
                Assert.True(new Cliente().Reiniciar().Exito);
                Assert.False(Principal.financiero);
            }
        }

        [Theory]
        [InlineData('V', "275123456")]
        [InlineData('I', "27512345")]
        public void CargarLLave(char modelo, string serial)
        {
            using (new Dispositivo(modelo, serial, Dispositivo.Visa(true)))
            {
                Assert.True(new Cliente().CargarLLave(LlavePublica).Exito);
                // Same length, but the first two characters are not hex; the simulator refuses
                // such key data, and the test expects code 70.
                Objetos.RespuestaSolvaTia rechazo = new Cliente().CargarLLave("ZZ" + LlavePublica.Substring(2));
                Assert.False(rechazo.Exito);
                Assert.Equal(70, rechazo.CodigoRespuesta);
            }
        }

        [Theory]
        [InlineData('V', "275123456")]
        [InlineData('I', "27512345")]
        public void CargarLLaveTrabajo(char modelo, string serial)
        {
            using (new Dispositivo(modelo, serial, Dispositivo.Visa(true)))
            {
                Assert.True(new Cliente().CargarLLaveTrabajo(Dispositivo.Llave).Exito);
                // Dropping two characters leaves 30 hex digits (15 bytes), short of the exact 32
                // digits or 16 bytes the simulator takes as a working key.
                Objetos.RespuestaSolvaTia rechazo = new Cliente().CargarLLaveTrabajo(Dispositivo.Llave.Substring(2));
                Assert.False(rechazo.Exito);
                Assert.Equal(70, rechazo.CodigoRespuesta);
            }
        }
    }
}
