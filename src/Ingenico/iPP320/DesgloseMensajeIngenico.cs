/*
 * Parses one PIN pad response frame, given as hex text, into MensajeISO fields and the next step
 * of the exchange. The constructor reads the 4-digit length and the 2-digit response code, strips
 * them from traza, and picks band-style key-loading mode (code "06") or chip mode. Each method
 * then reads fixed-width fields from traza while advancing the cursor posicion, which starts at 0
 * for every new instance. Compras fills card data and builds the host message through
 * Mensaje_Mercury, Cierre_Chip parses the closing TLV and receipt data, OtrasRespuestas moves a
 * step code forward, and Formateo maps pad codes to the codes returned to callers.
 */
using GarviZa.Modo_Captura;
using GarviZa.Trazas;

namespace GarviZa.Ingenico.iPP320
{
    class DesgloseMensajeIngenico
    {
        #region INSTANCIA DE OBJETOS
        /// <summary>
        /// Passed by ref to TagEMV.DesgloseChip whenever chip TLV data is parsed.
        /// </summary>
        TAGS tags;
        /// <summary>
        /// Cursor into traza, counted in hex characters. Each method advances it past the fields it
        /// reads.
        /// </summary>
        int posicion;
        int longitud;
        string traza;
        string codigoRespuesta;
        private static string Ksn { get; set; }
        Mensaje_Mercury irHost { get; set; }
        EsquemaTarjeta esquema { get; set; }
        DetalleRecibo detalle { get; set; }
        /// <summary>
        /// Set to 'B' after a key-loading frame (code "06") and 'C' otherwise. Compras takes its
        /// band path only on 'B'.
        /// </summary>
        char lecturaDispositivo;
        string delimitador;
        string iniciador;
        /// <summary>
        /// Number of characters skipped at the start of the DE045 field: 2 in key-loading mode,
        /// otherwise the default 0.
        /// </summary>
        int desplazamiento;
        #endregion
        #region CONSTRUCTOR
        internal DesgloseMensajeIngenico(string __traza, string __codigo)
        {
            irHost = new Mensaje_Mercury();
            esquema = new EsquemaTarjeta();
            detalle = new DetalleRecibo();
            tags = TAGS.T4F;
            delimitador = "";
            iniciador = "";
            lecturaDispositivo = 'C';
            posicion = 0;
            traza = __traza;
            // The first four hex digits give the byte count that follows. Doubling it for hex
            // characters and adding the four header digits gives the total length, e.g. "0010"
            // gives 16*2+4 = 36. After the six header and code digits are removed, longitud
            // becomes 30, the length left in traza.
            longitud = int.Parse(__traza.Substring(0, 4), System.Globalization.NumberStyles.HexNumber) * 2 + 4;
            codigoRespuesta = __traza.Substring(4, 2);
            traza = traza.Remove(0, 6);
            longitud -= 6;
            // Code "06" switches to band-style parsing, with ';' and '?' framing the track data,
            // and is then treated as success "00".
            if (codigoRespuesta.Equals("06")) //CARGA DE LLAVES
            {
                delimitador = "?";
                iniciador = ";";
                desplazamiento = 2;
                codigoRespuesta = "00";
                lecturaDispositivo = 'B';
            }
        }
        #endregion
        #region RESPUESTAS AL POS
        internal string configuracionPinPad(ref MensajeISO __datosVpos, ref string __p)
        {
            string pk = string.Empty;
            string msrKSN = string.Empty;
            // The step name is switched from CF0 to LWK whatever the response code is.
            __p = __p.Replace("CF0", "LWK");
            if (codigoRespuesta.Equals("00"))
            {
                // The serial is the 8 characters after the first 4. The cursor then skips that
                // whole 12-character block, and the next 40 hex characters (20 bytes) are
                // converted to text.
                Principal.SerialTerminal = traza.Substring(posicion + 4, 8);
                posicion += 12;
                pk = Utilidades.StringHexToIntToChar(traza.Substring(posicion, 40));
                posicion += 40;
                // Whatever is left after those fields is converted too. If nothing is left, msrKSN
                // stays empty.
                if (longitud - posicion > 0)
                {
                    msrKSN = Utilidades.StringHexToIntToChar(traza.Substring(posicion, longitud - posicion));
                }
            }
            return codigoRespuesta;
        }
        internal string OtrasRespuestas(ref string __codigoAdicional)
        {
            // LWK goes to "*KEY" when Solicitud_CargaPk is set, and otherwise to "FIN" after
            // Principal.financiero is set. KEY goes to "aid" and RMV to "FIN"; null or any other
            // value is left unchanged.
            if (__codigoAdicional != null)
            {
                switch (__codigoAdicional)
                {
                    case "LWK":
                       if (Properties.Settings.Default.Solicitud_CargaPk)
                        {
                            __codigoAdicional = "*KEY";
                            break;
                        }
                        else
                        {
                            Principal.financiero = true;
                            __codigoAdicional = "FIN";
                            break;
                        }
                    case "KEY":
                        __codigoAdicional = "aid";
                        break;
                    case "RMV":
                        __codigoAdicional = "FIN";
                        break;
                }
            }
            // The frame's response code is returned unmapped, unlike in Compras and Cierre_Chip,
            // which pass it through Formateo.
            return codigoRespuesta;
        }
        internal string Compras(bool __noSolicitoPIN, Track __banda, ref MensajeISO __datosVpos, ref OpenIsoLanverix.Iso8583 __trazaToMercury, ref string __tipoOperacion)
        {
            // With no PIN requested, the frame carries card data at fixed offsets. Otherwise only
            // PIN data is read from it.
            if (__noSolicitoPIN)
            {
                if (codigoRespuesta == "00")
                {
                    if (Properties.Settings.Default.ActivarTrazas)
                    {
                        System.Console.WriteLine("TRAZA => " + traza);
                    }
                    string cardSource = traza.Substring(posicion, 2);
                    posicion += 2;
                    string Ksn = traza.Substring(posicion, 16);
                    posicion += 16;                    
                    // The 20-character PAN field is padded with 'F', and Trim strips that padding
                    // from both ends.
                    __datosVpos.DE002 = traza.Substring(posicion, 20).Trim(new char[] { 'F' });
                    posicion += 20;
                    // Track 2 starts two characters into its 42-character field and is 37
                    // characters long. 'D' becomes '=', and in band mode ';' and '?' wrap the
                    // track, while chip mode adds nothing.
                    __datosVpos.DE035 = iniciador + traza.Substring(posicion + 2, 37).Replace('D', '=') + delimitador;
                    posicion += 42;
                    // DE045 occupies 162 characters. In band mode the first 2 are skipped, leaving
                    // 160, and each NUL character is replaced by the delimiter.
                    __datosVpos.DE045 = Utilidades.StringHexToIntToChar(traza.Substring(posicion + desplazamiento, (162 - desplazamiento))).Replace("\0", delimitador);
                    posicion += 162;
                    if (lecturaDispositivo.Equals('B')) // BANDA
                    {
					// Everything after the first '?' is dropped, keeping the '?' itself. Without a
					// '?', DE045 is left whole.
					int indice = __datosVpos.DE045.IndexOf(delimitador);
					if (indice >= 0)
					{
						__datosVpos.DE045 = __datosVpos.DE045.Remove(indice + 1);
					}
                        __datosVpos.DE022 = "020";
                        // Band data is parsed from DE045 followed by DE035 and then validated. The
                        // message that irHost builds is handed back for the host.
                        Track.DesgloseBanda(__datosVpos.DE045 + __datosVpos.DE035, ref __datosVpos);
                        Track.ValidacionBanda(ref __datosVpos, ref codigoRespuesta, ref __tipoOperacion, irHost, 'I');
                        __trazaToMercury = irHost.messageIso_VPOS;
                    }
                    else if (__tipoOperacion.Equals("ICB")) // CHIP
                    {
                        // Chip fields follow the common ones: 10 characters of TVR, 2 of
                        // cryptogram information, 16 for DE052, then TLV data up to longitud.
                        string tvr = traza.Substring(posicion, 10); //TVR
                        posicion += 10;
                        string infocriptograma = traza.Substring(posicion, 2); //INFO CRIPTOGRAMA
                        posicion += 2;
                        __datosVpos.DE052 = traza.Substring(posicion, 16); //DATOS RECIBIDOS DESDE PINPAD
                        posicion += 16;
                        // If the TLV parse returns anything other than "00", TagEMV.respuestaEmv
                        // is mapped through Formateo and returned at once.
                        if (TagEMV.DesgloseChip(1, traza.Substring(posicion, longitud - posicion), ref tags, 'I').Equals("00")) //INFORMACION MAS BAJA DEL LINUX BYTE TLV
                        {
                            // The PAN is the track-2 data up to its first 'D', and DE014 is the
                            // four characters after its last 'D'.
                            __datosVpos.DE002 = TagEMV.T57.Substring(0, TagEMV.T57.IndexOf("D"));
                            __datosVpos.DE007 = TagEMV.T9A.Substring(2, 4) + TagEMV.T9F21;
                            __datosVpos.DE014 = TagEMV.T57.Substring(TagEMV.T57.LastIndexOf("D") + 1, 4).PadLeft(4, '0');
                            __datosVpos.DE022 = TagEMV.T9F39 + "1";
                            __datosVpos.DE023 = TagEMV.T5F34 != null ? TagEMV.T5F34.PadLeft(3, '0') : "0".PadLeft(3, '0');
                            __datosVpos.DE035 = TagEMV.T57;
						// For any AID other than the one compared here, a track under 38
						// characters has its 'F' removed, is padded with '0' to 37, and gets a
						// final 'F', giving 38.
						if (TagEMV.T84 != "A0000000043060" && __datosVpos.DE035.Length < 38)
						{
							
							__datosVpos.DE035 = TagEMV.T57.Replace("F", "").PadRight(37, '0') + "F";
						}
                            __datosVpos.DE055 = GarviZa.Modo_Captura.ValidarEmv.Objeto<EtiquetadoEmv>(TagEMV.lista);
                            if (Properties.Settings.Default.ActivarTrazas)
                            {
                                System.Console.WriteLine("InfoCriptograma => " + cardSource);
                                System.Console.WriteLine("ID APP => " + TagEMV.T84);
                            }
                            // A missing AID becomes ten zeros, so IdentificadorTarjeta and the
                            // comparison below receive a string.
                            if (TagEMV.T84 == null)
                            {
                                TagEMV.T84 = "0".PadLeft(10, '0');
                            }
                            // The host message is built only when cardSource is "80" or the AID
                            // matches that constant. A DEBITO scheme yields "DEB", and any other
                            // scheme yields "HOST".
                            if (cardSource.Equals("80") || (TagEMV.T84 == "A0000000043060"))
                            {
                                esquema.IdentificadorTarjeta(TagEMV.T84);
                                if (Properties.Settings.Default.ActivarTrazas)
                                {
                                    System.Console.WriteLine("ESQUEMA => " + esquema.Tipo + " - " + esquema.Producto);
                                }
						irHost.ArmarMensaje(esquema.Tipo, __datosVpos);
						__trazaToMercury = irHost.messageIso_VPOS;
                                __tipoOperacion = esquema.Tipo.Equals("DEBITO") ? "DEB" : "HOST";
					}
                        }
					else
						return Formateo(TagEMV.respuestaEmv);
                    }
                    else
                    {
                        __tipoOperacion = "ICB";
                    }
                }
            }
            else
            {
                // With a PIN requested, DE052 is read from the start of traza. An empty frame
                // gives code "14", which Formateo turns into "24".
                if (traza.Length > 0)
                {
                    __datosVpos.DE052 = ObtenerPinData();
                    Track.InformacionComplementaria(irHost, ref __datosVpos, ref __tipoOperacion);
                    __trazaToMercury = irHost.messageIso_VPOS;
                }
                else
                {
                    codigoRespuesta = "14";
                }
            }
            return Formateo(codigoRespuesta);
        }

        /// <summary>
        /// "18" gives "20". "00", "04", "05", "06", "08" and "90" give "00". "14" gives "24". "15",
        /// "16", "17" and "99" give "09". Any unlisted code gives "99".
        /// </summary>
        private string Formateo(string codigoRespuesta)
        {
            switch (codigoRespuesta)
            {
                case "18":
                    codigoRespuesta = "20";
                    break;
                case "00":
                case "04":
                case "05":
                case "06":
                case "08":
                case "90":
                    codigoRespuesta = "00";
                    break;
                case "01":
                    codigoRespuesta = "17";
                    break;
                case "02":
                    codigoRespuesta = "16";
                    break;
                case "03":
                    codigoRespuesta = "15";
                    break;
                case "07":
                    codigoRespuesta = "28";
                    break;
                case "09":
                    codigoRespuesta = "36";
                    break;
                case "10":
                    codigoRespuesta = "37";
                    break;
                case "11":
                case "12":
                case "13":
                    codigoRespuesta = "27";
                    break;
                case "14":
                    codigoRespuesta = "24";
                    break;
                case "15":
                case "16":
                case "17":
                case "99":

                    codigoRespuesta = "09";
                    break;
                default:
                    codigoRespuesta = "99";
                    break;
            }
            return codigoRespuesta;
        }
        internal string Cierre_Chip(MensajeISO __ingresoVPOS, TagEMV datosEmv, ref string __codigoAdicional)
        {
            // cardSource and Ksn are read at the current cursor, but on success the cursor is
            // reset to absolute position 84, where the closing TLV data is read from.
            string cardSource = traza.Substring(posicion, 2); // CARDSOURCE
            posicion += 2;
            string Ksn = traza.Substring(posicion , 16); // CAPTURA KSN
            posicion += 16;
            if (codigoRespuesta.Equals("00"))
            {
                posicion = 84;
                TagEMV.DesgloseChip(1, traza.Substring(posicion, longitud - posicion), ref tags, 'I'); // INFORMACION MAS BAJA DEL LINUX BYTE TLV
                // RMV makes OtrasRespuestas move to FIN at the next step.
                __codigoAdicional = "RMV";
                // T4F is overwritten with the AID before the scheme is identified and the receipt
                // details are built.
                TagEMV.T4F = TagEMV.T84;
                esquema.IdentificadorTarjeta(TagEMV.T84);
                __ingresoVPOS.infoRecibo = detalle.detalleRecibo(detalle, datosEmv, esquema);
            }
            return Formateo(codigoRespuesta);
        }
        internal string ObtenerPinData()
        {
            // Reads 16 characters at the current cursor, which is still 0 when Compras takes its
            // PIN path.
            return traza.Substring(posicion, 16);
        }
        #endregion
    }
}
