/*
 * Runs complete sales against a simulated PinPad in both models, 'V' and 'I'. Each test opens a
 * `Dispositivo` in a `using` block, which sets the model, serial and the card the device will
 * present. `Cliente` then reads the card, builds the ISO 8583 packet, and the test unpacks it with
 * the BANESCO layout. The last test passes a built packet and a JSON gateway reply to
 * `ProcesarRespuesta` to close the sale. Failure paths check the numeric response codes for a
 * missing port, a key of the wrong length and an account type that doesn't match the card.
 */
using GarviZa.POS;
using OpenIsoLanverix;
using PinPad;
using Xunit;

namespace GarviZa.Tests
{
    /// <summary>
    /// Ventas con el PinPad simulado, en los dos modelos: lectura de la tarjeta, paquete y cierre
    /// con la respuesta de la pasarela.
    /// </summary>
    [Collection("PinPad")]
    public class VentasTests
    {
        /// <summary>
        /// Approved gateway reply used to close a sale. Replacing the quoted "00" only changes
        /// `responsecode`, because no other value is exactly "00".
        /// </summary>
        private const string Aprobada = "{\"success\":true,\"responsecode\":\"00\",\"approval\":\"011234\",\"amount\":\"15.50\",\"authid\":\"910A0102030405060708" + "30308A023030\"}";

        /// <summary>
        /// Sale of 15.50 with reference "12345678" and the simulated device's key. The reference
        /// appears zero-padded to twelve digits in field 63.
        /// </summary>
        private static Objetos.DataBlockSolvaTia Compra(Objetos.TipoCuenta cuenta)
        {
            return new Cliente().GenerarPaqueteCompra("12345678", 15.50m, Dispositivo.Llave, cuenta, false, "TERM0001");
        }

        /// <summary>
        /// The code and message are put into the failure text, so a refused packet shows why it was
        /// refused.
        /// </summary>
        private static Iso8583 Paquete(Objetos.DataBlockSolvaTia block)
        {
            Assert.True(block.Exito, block.CodigoRespuesta + " " + block.Mensaje);
            return ReglasTests.Desempacar(block.Paquete);
        }

        /// <summary>
        /// The 'V' serial has nine digits and the 'I' serial eight, and each is paired with its
        /// model. A chip credit sale must send entry mode "051", field 55 with the amount inside it
        /// and track 2, but no expiry in field 14.
        /// </summary>
        [Theory]
        [InlineData('V', "275123456")]
        [InlineData('I', "27512345")]
        public void Compra_ChipCredito(char modelo, string serial)
        {
            using (new Dispositivo(modelo, serial, Dispositivo.Visa(true), true))
            {
                Iso8583 iso = Paquete(Compra(Objetos.TipoCuenta.Credito));
                Assert.Equal("4761739001010119", iso[2]);
                Assert.Equal("004000", iso[3]);
                Assert.Equal("000000001550", iso[4]);
                Assert.Equal("051", iso[22]);
                Assert.StartsWith("4761739001010119D2512201", iso[35]);
                Assert.Contains("9F0206000000001550", iso[55]);
                Assert.Equal("TERM0001", iso[41]);
                Assert.Equal("000012345678", iso[63]);
                Assert.Null(iso[14]);
            }
        }

        /// <summary>
        /// A Maestro chip card with a savings account uses processing code "004010". It must carry
        /// a 16-hex-digit PIN block that is not all zeros.
        /// </summary>
        [Theory]
        [InlineData('V', "275123456")]
        [InlineData('I', "27512345")]
        public void Compra_ChipMaestroConPin(char modelo, string serial)
        {
            using (new Dispositivo(modelo, serial, Dispositivo.Maestro(true), true))
            {
                Iso8583 iso = Paquete(Compra(Objetos.TipoCuenta.Ahorro));
                Assert.Equal("004010", iso[3]);
                Assert.Equal("5011050000000003", iso[2]);
                Assert.Matches("^[0-9A-F]{16}$", iso[52]);
                Assert.NotEqual("0000000000000000", iso[52]);
            }
        }

        /// <summary>
        /// With `Visa(false)` the card is swiped, so entry mode starts with "02" and both tracks go
        /// in fields 45 and 35.
        /// </summary>
        [Theory]
        [InlineData('V', "275123456")]
        [InlineData('I', "27512345")]
        public void Compra_BandaCredito(char modelo, string serial)
        {
            using (new Dispositivo(modelo, serial, Dispositivo.Visa(false), true))
            {
                Iso8583 iso = Paquete(Compra(Objetos.TipoCuenta.Credito));
                Assert.Equal("004000", iso[3]);
                Assert.StartsWith("02", iso[22]);
                Assert.StartsWith("B4761739001010119^PEREZ/JUAN^2512101", iso[45]);
                Assert.StartsWith("4761739001010119D2512101", iso[35]);
            }
        }

        /// <summary>
        /// A swiped debit card still has to ask for the PIN, so field 52 is filled just as in the
        /// chip case.
        /// </summary>
        [Theory]
        [InlineData('V', "275123456")]
        [InlineData('I', "27512345")]
        public void Compra_BandaDebitoConPin(char modelo, string serial)
        {
            using (new Dispositivo(modelo, serial, Dispositivo.Maestro(false), true))
            {
                Iso8583 iso = Paquete(Compra(Objetos.TipoCuenta.Ahorro));
                Assert.Equal("004010", iso[3]);
                Assert.Equal("5011050000000003", iso[2]);
                Assert.Matches("^[0-9A-F]{16}$", iso[52]);
            }
        }

        /// <summary>
        /// The port points to a path that doesn't exist, so each route that opens the device ends
        /// with code 99. This covers both account types and the card-present packet. These settings
        /// are shared statics.
        /// </summary>
        [Fact]
        public void Compra_SinPuerto_Codigo99()
        {
            Properties.Settings.Default.Puerto = "/tmp/garviza-no-existe";
            Properties.Settings.Default.Modelo = 'V';
            Assert.Equal(99, Compra(Objetos.TipoCuenta.Credito).CodigoRespuesta);
            Assert.Equal(99, Compra(Objetos.TipoCuenta.Ahorro).CodigoRespuesta);
            Objetos.DataBlockSolvaTia block = new Cliente().GenerarPaquetePresente(new Objetos.Merchant { Operacion = 1, TipoCuenta = 3, Monto = 15.50m, Terminal = "TERM0001" });
            Assert.False(block.Exito);
            Assert.Equal(99, block.CodigoRespuesta);
        }

        /// <summary>
        /// A key of the wrong length runs without a `Dispositivo` and ends in code 3. The message
        /// ends with the device status "Estatus =&gt; 10".
        /// </summary>
        [Fact]
        public void Compra_LlaveDeOtraLongitud_ReintentaYCodigo3()
        {
            Objetos.DataBlockSolvaTia block = new Cliente().GenerarPaqueteCompra("12345678", 15.50m, "0123", Objetos.TipoCuenta.Credito, false, "TERM0001");
            Assert.False(block.Exito);
            Assert.Equal(3, block.CodigoRespuesta);
            Assert.EndsWith("Estatus => 10", block.Mensaje);
        }

        /// <summary>
        /// A debit card sold as credit is refused with code 4 by `GenerarPaqueteCompra`.
        /// </summary>
        [Fact]
        public void Compra_DebitoConCuentaCredito_Codigo4()
        {
            using (new Dispositivo('V', "275123456", Dispositivo.Maestro(true), true))
            {
                Objetos.DataBlockSolvaTia block = Compra(Objetos.TipoCuenta.Credito);
                Assert.False(block.Exito);
                Assert.Equal(4, block.CodigoRespuesta);
            }
        }

        /// <summary>
        /// A successful card-present sale writes "HOST" into `merchant.banda`. The same merchant
        /// object is then reused with operation 6, which this route refuses with code 38 and the
        /// matching generic message.
        /// </summary>
        [Theory]
        [InlineData('V', "275123456")]
        [InlineData('I', "27512345")]
        public void PaquetePresente(char modelo, string serial)
        {
            using (new Dispositivo(modelo, serial, Dispositivo.Visa(true), true))
            {
                Objetos.Merchant merchant = new Objetos.Merchant { Operacion = 1, TipoCuenta = 3, Monto = 15.50m, Terminal = "TERM0001" };
                Iso8583 iso = Paquete(new Cliente().GenerarPaquetePresente(merchant));
                Assert.Equal("HOST", merchant.banda);
                Assert.Equal("4761739001010119", iso[2]);
                merchant.Operacion = 6;
                Objetos.DataBlockSolvaTia consulta = new Cliente().GenerarPaquetePresente(merchant);
                Assert.Equal(38, consulta.CodigoRespuesta);
                Assert.Equal(new Excepciones().Genericos(38), consulta.Mensaje);
            }
        }

        /// <summary>
        /// Through `GenerarPaquetePresente`, the debit-card-with-credit-account refusal is code 39
        /// instead of the 4 that `GenerarPaqueteCompra` returns.
        /// </summary>
        [Fact]
        public void PaquetePresente_TarjetaDebitoConCuentaCredito_Codigo39()
        {
            using (new Dispositivo('V', "275123456", Dispositivo.Maestro(true), true))
            {
                Objetos.Merchant merchant = new Objetos.Merchant { Operacion = 1, TipoCuenta = 3, Monto = 15.50m, Terminal = "TERM0001" };
                Objetos.DataBlockSolvaTia block = new Cliente().GenerarPaquetePresente(merchant);
                Assert.False(block.Exito);
                Assert.Equal(39, block.CodigoRespuesta);
            }
        }

        /// <summary>
        /// The approved reply must give back a masked card number (first six and last four digits),
        /// scheme, line, AID and hex TVR and ARQC values. It must also leave T9F27 at "40". A fresh
        /// packet is built before the rejected reply because the parsed card state is static. With
        /// response code "05", T9F27 must end at "00".
        /// </summary>
        [Theory]
        [InlineData('V', "275123456")]
        [InlineData('I', "27512345")]
        public void ProcesarRespuesta_AprobadaYRechazada(char modelo, string serial)
        {
            using (new Dispositivo(modelo, serial, Dispositivo.Visa(true), true))
            {
                string paquete = Compra(Objetos.TipoCuenta.Credito).Paquete;
                Objetos.RespuestaSolvaTia respuesta = new Cliente().ProcesarRespuesta(paquete, Aprobada);
                Assert.True(respuesta.Exito, respuesta.Mensaje);
                Assert.Equal("476173******0119", respuesta.Paquete.cardnumber);
                Assert.Equal("VISA", respuesta.Paquete.cardtype);
                Assert.Equal("CREDITO", respuesta.Paquete.cardline);
                Assert.Equal("A0000000031010", respuesta.Paquete.aid);
                Assert.Matches("^[0-9A-F]{10}$", respuesta.Paquete.tvr);
                Assert.Matches("^[0-9A-F]{16}$", respuesta.Paquete.arqc);
                Assert.False(string.IsNullOrEmpty(respuesta.Paquete.tsi));
                Assert.Equal("40", TagEMV.T9F27);

                paquete = Compra(Objetos.TipoCuenta.Credito).Paquete;
                respuesta = new Cliente().ProcesarRespuesta(paquete, Aprobada.Replace("\"00\"", "\"05\""));
                Assert.Equal("05", respuesta.Paquete.responsecode);
                Assert.Equal("00", TagEMV.T9F27);
            }
        }
    }
}
