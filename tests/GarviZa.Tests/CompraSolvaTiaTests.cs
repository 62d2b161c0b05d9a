/*
 * Runs one purchase end to end against a local gateway server and the simulated Vx820. The first
 * case is a successful sale, whose posted form and packed ISO 8583 data block are checked field by
 * field. The second is the same call with no simulator answering, which must fail with code 3. The
 * gateway is stopped in a finally block whatever the asserts do.
 */
using System.Net;
using System.Net.Sockets;
using GarviZa.POS;
using OpenIsoLanverix;
using Pasarela;
using Xunit;

namespace GarviZa.Tests
{
    /// <summary>
    /// La compra directa: lectura de la tarjeta y envío del formulario a la pasarela simulada.
    /// </summary>
    [Collection("PinPad")]
    public class CompraSolvaTiaTests
    {
        [Fact]
        public void CompraSolvaTia_LlegaALaPasarela()
        {
            // Binding to port 0 lets the system pick a free loopback port; the listener is stopped
            // at once so the gateway server can bind that same number.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            ServidorPasarela pasarela = new ServidorPasarela(puerto, 1000m);
            pasarela.Iniciar();
            // Points the library's gateway address at that server, so the form the client posts
            // can be read back from UltimaSolicitud.
            Properties.Settings.Default.Pasarela = "http://127.0.0.1:" + puerto + "/pos";
            try
            {
                // A Visa chip card, with the working key loaded while the rig is built (last
                // argument true).
                using (new Dispositivo('V', "275123456", Dispositivo.Visa(true), true))
                {
                    Objetos.RespuestaSolvaTia respuesta = new Cliente().CompraSolvaTia("publica", "privada", "12345678", 15.50m, Dispositivo.Llave, Objetos.TipoCuenta.Credito);
                    Assert.True(respuesta.Exito, respuesta.Mensaje);
                    Assert.Equal("15.50", pasarela.UltimaSolicitud["Amount"]);
                    Assert.Equal("4761739001010119", pasarela.UltimaSolicitud["CardNumber"]);
                    Iso8583 iso = ReglasTests.Desempacar(pasarela.UltimaSolicitud["DataBlock"]);
                    // Field 4 holds the amount in cents, padded to twelve digits: 15.50 becomes
                    // 1550 and then 000000001550, while the form's Amount keeps the decimal point.
                    Assert.Equal("000000001550", iso[4]);
                    Assert.Equal("004000", iso[3]);
                    // The card number travels in the CardNumber form field, and field 2 of the
                    // data block is expected to be absent.
                    Assert.Null(iso[2]);
                }
                using (new Dispositivo('V', null, null))
                {
                    // Sin respuesta del PinPad: diez reintentos y luego el código 3.
                    Objetos.RespuestaSolvaTia respuesta = new Cliente().CompraSolvaTia("publica", "privada", "12345678", 15.50m, Dispositivo.Llave, Objetos.TipoCuenta.Credito);
                    Assert.False(respuesta.Exito);
                    Assert.Equal(3, respuesta.CodigoRespuesta);
                }
            }
            finally
            {
                pasarela.Detener();
            }
        }
    }
}
