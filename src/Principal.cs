/*
 * Drives one PinPad exchange of a sale on the configured model, 'V' or 'I'. inicio copies the ISO
 * 8583 fields named by the DE properties of MensajeISO into a MensajeISO, then chooses by field
 * 39. An empty field 39 means read the card and build the host message, and a filled one means
 * hand the host reply to the card and close. The static financiero flag, the chip state and the
 * shared DetalleDispositivos port persist across calls, so the read of a sale must come before its
 * close. Exceptions from either path become port codes.
 */
using System;
using System.Reflection;
using GarviZa.Generalidades_PinPad;
using GarviZa.Ingenico.iPP320;
using GarviZa.Modo_Captura;
using GarviZa.Trazas;
using GarviZa.Verifone.Vx820;
using OpenIsoLanverix;

namespace GarviZa
{
    /// <summary>
    /// Flujo de una venta con el PinPad de la configuración (Vx820 'V' o iPP320 'I'): la lectura
    /// de la tarjeta y, en la segunda llamada, la respuesta del host.
    /// </summary>
    public class Principal
    {
        #region Estado compartido
        /* INICIALIZACIÓN DEL PINPAD REALIZADA */
        public static bool financiero;
        public static string SerialTerminal = "000000000";
        /* RESULTADO DE LA ÚLTIMA LECTURA: "HOST" CRÉDITO, "DEB" DÉBITO */
        public static string chip = string.Empty;
        public static DetalleDispositivos detalles = new DetalleDispositivos();
        public static RedIso Servidor = RedIso.BANESCO;
        #endregion

        #region inicio
        /// <summary>
        /// Un intercambio con el PinPad. Con iso[39] vacío lee la tarjeta y deja en iso el mensaje
        /// para el host; con iso[39] lleno entrega la respuesta del host a la tarjeta. Devuelve "00"
        /// o el código del desglose o del puerto.
        /// </summary>
        public static string inicio(ref Iso8583 iso, ref string chip, ref DetalleRecibo recibo, bool __cerrarPuerto)
        {
            MensajeISO mensaje = new MensajeISO();
            // Only properties named DE plus digits map to an ISO field, so DE022 maps to field 22,
            // and an int property keeps its default when the text does not parse.
            foreach (PropertyInfo propiedad in typeof(MensajeISO).GetProperties())
            {
                string valor = Campo(propiedad) > 0 ? iso[Campo(propiedad)] : null;
                int numero;
                if (valor == null) continue;
                if (propiedad.PropertyType == typeof(int))
                {
                    if (int.TryParse(valor, out numero)) propiedad.SetValue(mensaje, numero);
                }
                else propiedad.SetValue(mensaje, valor);
            }

            // Field 39 carries the host response code, so an empty one marks the first,
            // card-reading call.
            bool lectura = string.IsNullOrEmpty(iso[39]);
            Iso8583 host = null;
            string estado = string.Empty;
            string codigo;
            try
            {
                // A fresh tag list for each reading keeps tags from an earlier card out of the new
                // message.
                if (lectura) TagEMV.lista = EtiquetadoEmv.Etiquetas();
                if (DetalleDispositivos.Modelo() == 'I')
                    codigo = lectura ? LecturaIngenico(mensaje, ref host, ref estado) : CierreIngenico(mensaje);
                else
                    codigo = lectura ? LecturaVerifone(mensaje, ref host, ref estado) : CierreVerifone(mensaje);
            }
            catch (Exception ex)
            {
                // A timeout gives C7, denied access C4, other I/O errors C0 and anything else C8.
                codigo = DetalleDispositivos.CodigoPuerto(ex);
            }
            finally
            {
                // With false the port stays open, and the next Intercambio reuses it instead of
                // reopening it.
                if (__cerrarPuerto) detalles.Cerrar();
            }

            if (lectura && codigo == "00")
            {
                // A good read must end in HOST (credit) or DEB (debit), and any other state
                // returns 99 and leaves iso, chip and recibo unchanged.
                if (estado != "HOST" && estado != "DEB") return "99";
                chip = estado;
                Principal.chip = estado;
                // El mensaje para el host, y los campos leídos que su mapa deja fuera (tarjeta, vencimiento, PIN).
                foreach (PropertyInfo propiedad in typeof(MensajeISO).GetProperties())
                {
                    if (Campo(propiedad) == 0 || propiedad.PropertyType != typeof(string)) continue;
                    // The host message wins, and a field it lacks is taken from what the read left
                    // in mensaje; only string properties are copied back.
                    string valor = host[Campo(propiedad)] ?? (string)propiedad.GetValue(mensaje);
                    if (valor != null) iso[Campo(propiedad)] = valor;
                }
            }
            // The caller's recibo is replaced only when the exchange produced receipt data.
            if (mensaje.infoRecibo != null) recibo = mensaje.infoRecibo;
            return codigo;
        }

        private static int Campo(PropertyInfo __propiedad)
        {
            return __propiedad.Name.StartsWith("DE") ? Convert.ToInt32(__propiedad.Name.Remove(0, 2)) : 0;
        }
        #endregion

        #region Vx820
        private static string LecturaVerifone(MensajeISO __mensaje, ref Iso8583 __host, ref string __estado)
        {
            ConstruirMensajeVerifone construir = new ConstruirMensajeVerifone();
            // TimeoutToCapture is in seconds and bounds the steps that wait on the cardholder,
            // while the other steps wait TiempoRespuesta, 3000 ms.
            int espera = Properties.Settings.Default.TimeoutToCapture * 1000;
            string p;
            string[] r;
            // Z8 runs only while financiero is false. A *E06 answer when the last public key load
            // did not give 00 returns C1 and leaves financiero false, so the next sale tries
            // again.
            while (!financiero)
            {
                detalles.Intercambio("Z8", construir.Z8(out p), DetalleDispositivos.TiempoRespuesta);
                // La carga de llaves públicas pedida en la configuración debe haberse hecho (CargarLLave).
                if (p == "*E06" && DetalleDispositivos.estadoCapk != "00") return "C1";
                financiero = true;
            }
            r = detalles.Intercambio("V11", construir.SeleccionVerificacionLlaves(out p, Utilidades.StringToHexa("01")), DetalleDispositivos.TiempoRespuesta);
            if (new DesgloseMensajeVerifone(r[1], 0, false).ValidacionDeLlaves(r[1]) != "00") return "C1";
            // V11 names the next step in p with a leading asterisk, which is stripped to form the
            // command sent with the Z90 payload.
            detalles.Intercambio(p.TrimStart('*'), construir.Z90(), DetalleDispositivos.TiempoRespuesta);

            ConstruirMensajeVerifone venta = new ConstruirMensajeVerifone(__mensaje);
            TagEMV tags = new TagEMV();
            Track banda = new Track();
            r = detalles.Intercambio("E01", venta.Compra(), espera);
            __estado = r[0];
            string codigo = new DesgloseMensajeVerifone(r[1], 2, true).Compras(ref __mensaje, ref __host, ref tags, ref banda, ref __estado);
            // Compras sets __estado to request a PIN step: E02 for a chip card and *E02 for a
            // debit magnetic card. The band path parses from offset 1 and does not take its state
            // from the reply code.
            if (codigo == "00" && __estado == "E02")
            {
                // PIN de la tarjeta chip.
                r = detalles.Intercambio("E02", venta.Compras(new Chip(__mensaje).Datos(), true), espera);
                __estado = r[0];
                codigo = new DesgloseMensajeVerifone(r[1], 2, true).Compras(ref __mensaje, ref __host, ref tags, ref banda, ref __estado);
            }
            else if (codigo == "00" && __estado == "*E02")
            {
                // PIN de la tarjeta de débito de banda.
                r = detalles.Intercambio("E02", venta.Compras(new Banda(__mensaje).Datos(), true), espera);
                codigo = new DesgloseMensajeVerifone(r[1], 1, false).OperacionBanda(true, banda, ref __mensaje, ref __host, ref __estado);
            }
            return codigo;
        }

        private static string CierreVerifone(MensajeISO __mensaje)
        {
            ConstruirMensajeVerifone construir = new ConstruirMensajeVerifone();
            string codigo = "00";
            string p;
            // Only when field 22 is "051" does the card receive the host reply through E03, parsed
            // with the state preset to E13; other entries keep code 00.
            if (__mensaje.DE022 == "051")
            {
                string[] r = detalles.Intercambio("E03", construir.E03(__mensaje), DetalleDispositivos.TiempoRespuesta);
                string estado = "E13";
                Iso8583 host = null;
                TagEMV tags = new TagEMV();
                Track banda = new Track();
                codigo = new DesgloseMensajeVerifone(r[1], 2, true).Compras(ref __mensaje, ref host, ref tags, ref banda, ref estado);
            }
            // Z3 returns the PinPad to idle on every close, and its answer does not affect the
            // returned code.
            detalles.Intercambio("Z3", construir.Z3(1, out p), DetalleDispositivos.TiempoRespuesta);
            return codigo;
        }
        #endregion

        #region iPP320
        private static string LecturaIngenico(MensajeISO __mensaje, ref Iso8583 __host, ref string __estado)
        {
            ConstruirMensajeIngenico construir = new ConstruirMensajeIngenico();
            int espera = Properties.Settings.Default.TimeoutToCapture * 1000;
            string codigo;
            string[] r;
            while (!financiero)
            {
                string p = "LWK";
                // The CF0 configuration and the LWK work key load must each return 00, or their
                // code is returned and financiero stays false for a retry. A *KEY answer without a
                // loaded public key gives C1.
                codigo = detalles.ConfiguracionIngenico(__mensaje);
                if (codigo != "00") return codigo;
                r = detalles.Intercambio("LWK", construir.LWK(__mensaje), DetalleDispositivos.TiempoRespuesta);
                codigo = new DesgloseMensajeIngenico(r[1], r[0]).OtrasRespuestas(ref p);
                if (codigo != "00") return codigo;
                if (p == "*KEY" && DetalleDispositivos.estadoCapk != "00") return "C1";
                financiero = true;
            }

            Track banda = new Track();
            __estado = "CRD";
            r = detalles.Intercambio("CRD", construir.OtrasSolicitudes(__mensaje), espera);
            codigo = new DesgloseMensajeIngenico(r[1], r[0]).Compras(true, banda, ref __mensaje, ref __host, ref __estado);
            // ICB continues a chip card with ICA, while *PIN asks for a debit PIN whose reply is
            // parsed with the first flag false.
            if (codigo == "00" && __estado == "ICB")
            {
                r = detalles.Intercambio("ICA", construir.ICA(__mensaje), espera);
                codigo = new DesgloseMensajeIngenico(r[1], r[0]).Compras(true, banda, ref __mensaje, ref __host, ref __estado);
            }
            else if (codigo == "00" && __estado == "*PIN")
            {
                r = detalles.Intercambio("PIN", construir.OtrasSolicitudes(__mensaje), espera);
                codigo = new DesgloseMensajeIngenico(r[1], r[0]).Compras(false, banda, ref __mensaje, ref __host, ref __estado);
            }
            return codigo;
        }

        private static string CierreIngenico(MensajeISO __mensaje)
        {
            ConstruirMensajeIngenico construir = new ConstruirMensajeIngenico();
            string codigo = "00";
            string[] r;
            if (__mensaje.DE022 == "051")
            {
                string estado = "IC1";
                r = detalles.Intercambio("IC1", construir.IC1(__mensaje), DetalleDispositivos.TiempoRespuesta);
                codigo = new DesgloseMensajeIngenico(r[1], r[0]).Cierre_Chip(__mensaje, new TagEMV(), ref estado);
                // When IC1 leaves the state at RMV, message 2 is shown, and its answer does not
                // change the returned code.
                if (estado == "RMV")
                {
                    r = detalles.Intercambio("DSP", construir.Mostrar(2), DetalleDispositivos.TiempoRespuesta);
                    new DesgloseMensajeIngenico(r[1], r[0]).OtrasRespuestas(ref estado);
                }
            }
            // Display 1 ends every close whatever the entry mode, and its answer is ignored.
            detalles.Intercambio("DSP", construir.Mostrar(1), DetalleDispositivos.TiempoRespuesta);
            return codigo;
        }
        #endregion
    }
}
