/*
 * Checks the request packets and the rules that sales rely on without a PinPad attached. Each
 * packet test builds a request through `Cliente`, unpacks the hex result with the BANESCO ISO 8583
 * layout and compares single fields. Other tests feed fixed strings straight into the parsers for
 * EMV TLV, card schemes, Vx820 replies, magnetic tracks and PIN blocks. Many of these parsers keep
 * their results in static members such as `TagEMV`, `Track.CodigoServicio`, `PinBlockData` and the
 * settings. The "PinPad" collection therefore runs these tests one at a time with the sales tests,
 * so they don't overwrite each other's state.
 */
using System;
using GarviZa;
using GarviZa.Modo_Captura;
using GarviZa.POS;
using GarviZa.Trazas;
using GarviZa.Verifone.Vx820;
using OpenIsoLanverix;
using Xunit;

namespace GarviZa.Tests
{
    /// <summary>
    /// Paquetes que no usan el PinPad, y las reglas en que se apoyan las ventas.
    /// </summary>
    [Collection("PinPad")]
    public class ReglasTests
    {
        /// <summary>
        /// Turns a packet produced by `Cliente` back into fields, using the same BANESCO layout the
        /// packet was built with, so each test can index fields by number.
        /// </summary>
        internal static Iso8583 Desempacar(string paquete)
        {
            Iso8583 iso = new Iso8583(Iso8583.SelectRed(RedIso.BANESCO));
            iso.Unpack(Convert.FromHexString(paquete), 0);
            return iso;
        }

        /// <summary>
        /// Builds a fixed merchant request that changes only in operation, account type and
        /// additional amount. The base amount 100.50 appears as "000000010050" in field 4, and
        /// expiry 526 appears as "0526" in field 14.
        /// </summary>
        private static Objetos.Merchant Merchant(int operacion, int cuenta, decimal adicional)
        {
            return new Objetos.Merchant { Operacion = operacion, TipoCuenta = cuenta, Monto = 100.50m, MontoAdicional = adicional, Terminal = "TERM0001", Tarjeta = "4761739001010119", Expiracion = 526 };
        }

        #region Paquetes sin PinPad
        /// <summary>
        /// A card-not-present sale with operation 1, account 3 and no additional amount. The test
        /// expects entry mode "011", processing code "130000" and no field 54.
        /// </summary>
        [Fact]
        public void NoPresente_EmpacaLosCamposDelMerchant()
        {
            Objetos.DataBlockSolvaTia block = new Cliente().GenerarPaqueteNoPresente(Merchant(1, 3, 0));
            Assert.True(block.Exito);
            Iso8583 iso = Desempacar(block.Paquete);
            Assert.Equal("4761739001010119", iso[2]);
            Assert.Equal("130000", iso[3]);
            Assert.Equal("000000010050", iso[4]);
            Assert.Equal("0526", iso[14]);
            Assert.Equal("011", iso[22]);
            Assert.Equal("TERM0001", iso[41]);
            Assert.Null(iso[54]);
        }

        /// <summary>
        /// With 10.00 extra in operation 1, field 4 holds 100.50 + 10.00 = "000000011050" and field
        /// 54 holds "000000001000". In operation 8, field 4 stays at "000000010050" while field 54
        /// still carries the extra amount.
        /// </summary>
        [Fact]
        public void NoPresente_MontoAdicional_SumaEnOperacion1YSoloCampo54EnOperacion8()
        {
            Iso8583 iso = Desempacar(new Cliente().GenerarPaqueteNoPresente(Merchant(1, 3, 10m)).Paquete);
            Assert.Equal("000000011050", iso[4]);
            Assert.Equal("000000001000", iso[54]);
            iso = Desempacar(new Cliente().GenerarPaqueteNoPresente(Merchant(8, 3, 10m)).Paquete);
            Assert.Equal("000000010050", iso[4]);
            Assert.Equal("000000001000", iso[54]);
        }

        /// <summary>
        /// Account type 1 in operation 1 is refused with code 6. An additional amount in operation
        /// 2 is refused with code 5, so the account check and the amount check report different
        /// codes.
        /// </summary>
        [Fact]
        public void NoPresente_RechazaCuentaYMontoAdicional()
        {
            Objetos.DataBlockSolvaTia block = new Cliente().GenerarPaqueteNoPresente(Merchant(1, 1, 0));
            Assert.False(block.Exito);
            Assert.Equal(6, block.CodigoRespuesta);
            block = new Cliente().GenerarPaqueteNoPresente(Merchant(2, 3, 10m));
            Assert.False(block.Exito);
            Assert.Equal(5, block.CodigoRespuesta);
        }

        /// <summary>
        /// Operation 6 yields processing code "600000". Any other operation, such as 1 here, is
        /// refused with code 9 and no packet is used.
        /// </summary>
        [Fact]
        public void Consulta_SoloOperacion6()
        {
            Objetos.DataBlockSolvaTia block = new Cliente().Consulta("TERM0001", new Objetos.DatosAdicionales { Operacion = 6 });
            Assert.True(block.Exito);
            Iso8583 iso = Desempacar(block.Paquete);
            Assert.Equal("600000", iso[3]);
            Assert.Equal("TERM0001", iso[41]);
            block = new Cliente().Consulta("TERM0001", new Objetos.DatosAdicionales { Operacion = 1 });
            Assert.False(block.Exito);
            Assert.Equal(9, block.CodigoRespuesta);
        }
        #endregion

        #region TagEMV
        /// <summary>
        /// Form 'V' wraps the TLV as "E" plus a three-digit length plus the TLV itself. The parser
        /// must stop at that length and leave `posicionEmv` on the first character after it, here
        /// "PIN". T9F37 is preset because it is absent from the TLV, and the assertion shows the
        /// parse leaves it untouched. The value "3035" under 8A comes out as "05".
        /// </summary>
        [Fact]
        public void DesgloseChip_FormaV_LeeEtiquetasYDejaLaPosicionDelPin()
        {
            TAGS tags = TAGS.T4F;
            TagEMV.T9F37 = "11223344";
            string tlv = "4F07A0000000031010" + "9F270180" + "8A023035" + "9F26080102030405060708";
            Assert.Equal("00", TagEMV.DesgloseChip(1, "E" + tlv.Length.ToString("000") + tlv + "PIN", ref tags, 'V'));
            Assert.Equal("A0000000031010", TagEMV.T4F);
            Assert.Equal("80", TagEMV.T9F27);
            Assert.Equal("05", TagEMV.T8A);
            Assert.Equal("0102030405060708", TagEMV.T9F26);
            Assert.Equal("11223344", TagEMV.T9F37);
            Assert.Equal("PIN", ("E" + tlv.Length.ToString("000") + tlv + "PIN").Substring(TagEMV.posicionEmv));
        }

        /// <summary>
        /// Form 'I' uses a two-character prefix. Tag 9F10 has the BER long-form length 81 82,
        /// meaning one length byte follows, giving 0x82 = 130 bytes or 260 hex characters. In the
        /// first call, tag 95 declares 5 bytes but only 9 hex digits follow, so the parser returns
        /// "03". Adding the last digit gives "00" and fills both T95 and the 9F10 entry in `lista`.
        /// </summary>
        [Fact]
        public void DesgloseChip_FormaI_LongitudLargaYTramaDanada()
        {
            TAGS tags = TAGS.T4F;
            string valor = new string('A', 2 * 130);
            Assert.Equal("03", TagEMV.DesgloseChip(1, "01" + "9F108182" + valor + "9505000004000", ref tags, 'I'));
            Assert.Equal("00", TagEMV.DesgloseChip(1, "01" + "9F108182" + valor + "95050000040000", ref tags, 'I'));
            Assert.Equal("0000040000", TagEMV.T95);
            Assert.Equal(valor, TagEMV.lista["T9F10"].Valor);
        }
        #endregion

        #region Esquema de la tarjeta
        /// <summary>
        /// An AID with two extra trailing characters is still recognised as VISA credit. A second
        /// AID followed by `AccionTerminal` on its product must set the application version to
        /// "0001".
        /// </summary>
        [Fact]
        public void EsquemaTarjeta_AidConSufijoYAccionDelProducto()
        {
            EsquemaTarjeta esquema = new EsquemaTarjeta();
            esquema.IdentificadorTarjeta("A0000000031010FF");
            Assert.Equal("VISA", esquema.Producto);
            Assert.Equal("CREDITO", esquema.Tipo);
            esquema.IdentificadorTarjeta("A0000001544442");
            esquema.AccionTerminal(esquema.Producto);
            Assert.Equal("0001", esquema.VersionApl);
        }
        #endregion

        #region Desglose del Vx820
        [Fact]
        public void DesgloseVerifone_CodigoDeLaTarjetaYTrazaSinCodigo()
        {
            // Segunda GENERATE AC con AAC y 8A "00": la tarjeta rechaza lo que el host aprobó.
            string tlv = "4F07A0000000031010" + "570F4761739001010119D251220100000F" + "9F270100" + "8A023030" + "95050000000000" + "9B02E800";
            // The reply string is "00", then "E" with the three-digit length and the TLV, and the
            // call must return "20".
            MensajeISO mensaje = new MensajeISO();
            Iso8583 host = null;
            TagEMV tags = new TagEMV();
            Track banda = new Track();
            string estado = "E13";
            Assert.Equal("20", new DesgloseMensajeVerifone("00E" + tlv.Length.ToString("000") + tlv, 2, true).Compras(ref mensaje, ref host, ref tags, ref banda, ref estado));

            // Track 2 here is taken from a band read in model 0, and the card number must be
            // copied into DE002.
            mensaje = new MensajeISO { DE003 = "004000", DE022 = "021" };
            new DesgloseMensajeVerifone(";4761739001010119=251210100000?", 0, false).OperacionBanda(false, banda, ref mensaje, ref host, ref estado);
            Assert.Equal("4761739001010119", mensaje.DE002);
        }

        /// <summary>
        /// `BinToHex` converts 8 bits at a time: "00001100" gives "0C" and "00000001" gives "01".
        /// `MontoA` is taken from DE054 "1000", padded to "000000001000" before hex conversion, not
        /// from DE004. The key code "05" maps to button 4, and "04" only has to produce some text.
        /// </summary>
        [Fact]
        public void Conversiones_GruposDeBitsMontoAdicionalYTeclas()
        {
            Assert.Equal("0C01", Utilidades.BinToHex("0000110000000001", 8));
            Assert.Equal(Utilidades.StringToHexa("000000001000"), new ConstruirMensajeVerifone(new MensajeISO { DE004 = "000000001550", DE054 = "1000" }).MontoA);
            Assert.Equal("Pulso el boton 4", new TeclaPresionada().teclaPresionada("05"));
            Assert.False(string.IsNullOrEmpty(new TeclaPresionada().teclaPresionada("04")));
        }
        #endregion

        #region Mensaje al host
        /// <summary>
        /// The same message is built twice and only DE022 changes. With chip entry "051", field 55
        /// and track 2 are sent, while PAN, track 1 and PIN block are left out even though they are
        /// set. With band entry "021", track 1 is sent and field 55 is not.
        /// </summary>
        [Fact]
        public void ArmarMensaje_ElMapaDependeDelModoDeEntrada()
        {
            MensajeISO mensaje = new MensajeISO { DE002 = "4761739001010119", DE003 = "004000", DE004 = "000000001000", DE022 = "051", DE035 = "4761739001010119D2512201", DE041 = "TERM0001", DE045 = "B4761^X^2512", DE052 = "0011223344556677", DE055 = "9F270180" };
            Mensaje_Mercury chip = new Mensaje_Mercury();
            chip.ArmarMensaje("CREDITO", mensaje);
            Assert.Equal("9F270180", chip.messageIso_VPOS[55]);
            Assert.Equal("4761739001010119D2512201", chip.messageIso_VPOS[35]);
            Assert.Null(chip.messageIso_VPOS[2]);
            Assert.Null(chip.messageIso_VPOS[45]);
            Assert.Null(chip.messageIso_VPOS[52]);
            mensaje.DE022 = "021";
            Mensaje_Mercury banda = new Mensaje_Mercury();
            banda.ArmarMensaje("CREDITO", mensaje);
            Assert.Equal("B4761^X^2512", banda.messageIso_VPOS[45]);
            Assert.Null(banda.messageIso_VPOS[55]);
        }
        #endregion

        #region Banda
        /// <summary>
        /// With both tracks, DE045 is track 1 without its sentinels, and DE035 is track 2 with '='
        /// turned into 'D' and an 'F' pad. DE014 is read as "2512" and the service code as 101.
        /// Track 2 alone gives the same DE035. A bare card number with no separators must reset the
        /// static service code to 0.
        /// </summary>
        [Fact]
        public void DesgloseBanda_LeeTarjetaVencimientoYCodigoDeServicio()
        {
            MensajeISO mensaje = new MensajeISO();
            Track.DesgloseBanda("%B4761739001010119^PEREZ/JUAN^2512101000000?;4761739001010119=251210100000?", ref mensaje);
            Assert.Equal("4761739001010119", mensaje.DE002);
            Assert.Equal("2512", mensaje.DE014);
            Assert.Equal(101, Track.CodigoServicio);
            Assert.Equal("B4761739001010119^PEREZ/JUAN^2512101000000", mensaje.DE045);
            Assert.Equal("4761739001010119D251210100000F", mensaje.DE035);
            Track.DesgloseBanda(";4761739001010119=251210100000?", ref mensaje);
            Assert.Equal("4761739001010119D251210100000F", mensaje.DE035);
            Assert.Equal(101, Track.CodigoServicio);
            Track.DesgloseBanda("4761739001010119", ref mensaje);
            Assert.Equal(0, Track.CodigoServicio);
        }

        /// <summary>
        /// Each case reads as "service code:expected code:expected state". With Fallback off, 101
        /// and 201 go to "HOST", 120 answers "*E02" and 999 is refused with "78" and an empty
        /// state.
        /// </summary>
        [Fact]
        public void ValidacionBanda_CodigosDeServicio()
        {
            string[] esperado = { "101:00:HOST", "120:00:*E02", "201:00:HOST", "999:78:" };
            foreach (string caso in esperado)
            {
                string[] c = caso.Split(':');
                MensajeISO mensaje = new MensajeISO { DE002 = "4761739001010119", DE003 = "004000", DE022 = "021" };
                string codigo = "00", estado = string.Empty;
                Track.CodigoServicio = int.Parse(c[0]);
                Track.ValidacionBanda(ref mensaje, ref codigo, ref estado, new Mensaje_Mercury(), 'V');
                Assert.Equal(c[1], codigo);
                Assert.Equal(c[2], estado);
            }
            // Fallback is a shared setting, so it is switched back off in `finally` even if an
            // assertion fails. Otherwise later tests in the collection would see it on. With
            // Fallback on and model 'I', service code 201 gives code "F2" and rewrites the entry
            // mode to "921".
            Properties.Settings.Default.Fallback = true;
            try
            {
                MensajeISO mensaje = new MensajeISO { DE002 = "4761739001010119" };
                string codigo = "00", estado = string.Empty;
                Track.CodigoServicio = 201;
                Track.ValidacionBanda(ref mensaje, ref codigo, ref estado, new Mensaje_Mercury(), 'I');
                Assert.Equal("F2", codigo);
                Assert.Equal("921", mensaje.DE022);
            }
            finally { Properties.Settings.Default.Fallback = false; }
        }
        #endregion

        #region PIN
        /// <summary>
        /// The constructor argument picks the layout of the PinPad reply. The pin block is always
        /// the last 16 hex characters. Layouts 1 and 3 carry a key serial number before it, of 20
        /// and 10 characters here. Layouts 0 and 2 carry none, so `KeySerialNumber` keeps whatever
        /// an earlier call left.
        /// </summary>
        [Fact]
        public void PinBlockData_LosCuatroFormatos()
        {
            string ksn = "FFFF0275123400000001";
            new PinBlockData(0).ObtienePinblock("1" + "04" + "01" + "0123456789ABCDEF");
            Assert.Equal("0123456789ABCDEF", PinBlockData.PinBlock);
            new PinBlockData(1).ObtienePinblock("1" + ksn + "1111111111111111");
            Assert.Equal(ksn, PinBlockData.KeySerialNumber);
            Assert.Equal("1111111111111111", PinBlockData.PinBlock);
            new PinBlockData(2).ObtienePinblock("04" + "01" + "2222222222222222");
            Assert.Equal("2222222222222222", PinBlockData.PinBlock);
            new PinBlockData(3).ObtienePinblock("10" + "FFFF012345" + "3333333333333333");
            Assert.Equal("FFFF012345", PinBlockData.KeySerialNumber);
            Assert.Equal("3333333333333333", PinBlockData.PinBlock);
        }
        #endregion
    }
}
