// Stand-in for the payment gateway (a server that cannot be had here): takes the POST form on 127.0.0.1 and answers the JSON that REST.SolvaTiaResponse reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using OpenIsoLanverix;

namespace Pasarela
{
    public class ServidorPasarela
    {
        #region Campos
        private readonly int puerto;
        private readonly decimal limite;
        private readonly object cerrojo = new object();
        private HttpListener escucha;
        private Task tarea;
        private int contador;
        private Dictionary<string, string> ultimaSolicitud = new Dictionary<string, string>();
        #endregion

        #region Publico
        public ServidorPasarela(int puerto, decimal limite)
        {
            this.puerto = puerto;
            this.limite = limite;
        }

        // Una linea por solicitud atendida (la usa Program para imprimir).
        public event Action<string> Registro;

        // Campos del formulario del ultimo POST recibido, ya decodificados.
        public Dictionary<string, string> UltimaSolicitud { get { lock (cerrojo) { return new Dictionary<string, string>(ultimaSolicitud); } } }

        public void Iniciar()
        {
            escucha = new HttpListener();
            escucha.Prefixes.Add("http://127.0.0.1:" + puerto + "/");
            escucha.Start();
            tarea = Task.Run(Escuchar);
        }

        public void Detener()
        {
            if (escucha == null)
                return;
            try { escucha.Stop(); escucha.Close(); } catch (ObjectDisposedException) { }
            tarea.Wait(2000);
            escucha = null;
        }
        #endregion

        #region Atencion
        private void Escuchar()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = escucha.GetContext(); }
                catch (Exception) { return; } // detenido
                try { Atender(ctx); }
                catch (Exception ex)
                {
                    try { Rechazar(ctx, 500, "Error interno: " + ex.Message); } catch (Exception) { }
                }
            }
        }

        private void Atender(HttpListenerContext ctx)
        {
            if (ctx.Request.HttpMethod != "POST")
            {
                Rechazar(ctx, 405, "Solo se acepta POST");
                return;
            }
            string cuerpo;
            using (StreamReader lector = new StreamReader(ctx.Request.InputStream))
                cuerpo = lector.ReadToEnd();
            var campos = HttpUtility.ParseQueryString(cuerpo); // decodifica %xx y '+'
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string clave in campos.AllKeys)
                form[clave ?? ""] = campos[clave];
            lock (cerrojo) { ultimaSolicitud = form; }

            // DataBlock: hex de un mensaje Iso8583 empaquetado.
            Iso8583 iso = new Iso8583();
            string bloque = form.GetValueOrDefault("DataBlock", "");
            try { iso.Unpack(Convert.FromHexString(bloque), 0); }
            catch (Exception ex)
            {
                Rechazar(ctx, 400, bloque.Length == 0 ? "Falta DataBlock" : "DataBlock invalido: " + ex.Message);
                return;
            }

            // Monto: Amount del formulario o, si falta, campo 4 en centimos.
            decimal monto;
            string texto = form.GetValueOrDefault("Amount", "");
            bool valido = texto.Length > 0
                ? decimal.TryParse(texto, NumberStyles.Number, CultureInfo.InvariantCulture, out monto)
                : decimal.TryParse(iso[4], NumberStyles.None, CultureInfo.InvariantCulture, out monto);
            if (!valido)
            {
                Rechazar(ctx, 400, texto.Length > 0 ? "Amount invalido: " + texto : "Falta el monto (Amount o campo 4)");
                return;
            }
            if (texto.Length == 0)
                monto /= 100m;

            string tarjeta = form.GetValueOrDefault("CardNumber", "").Trim();
            if (tarjeta.Length == 0)
                tarjeta = (iso[2] ?? "").Trim();
            Responder(ctx, 200, Contestar(iso, monto, tarjeta, ctx.Request.Url.AbsolutePath));
        }
        #endregion

        #region Respuesta
        private object Contestar(Iso8583 iso, decimal monto, string tarjeta, string ruta)
        {
            int n = Interlocked.Increment(ref contador);
            string referencia = (n % 1000000).ToString("000000");
            bool aprobada = tarjeta.Length > 0 && monto <= limite;
            string codigo = tarjeta.Length == 0 ? "14" : (aprobada ? "00" : "51");
            string mensaje = tarjeta.Length == 0 ? "TARJETA INVALIDA" : (aprobada ? "APROBADA" : "FONDOS INSUFICIENTES");
            string importe = monto.ToString("0.00", CultureInfo.InvariantCulture);
            string mascara = tarjeta.Length < 10 ? new string('*', tarjeta.Length)
                : tarjeta.Substring(0, 6) + "******" + tarjeta.Substring(tarjeta.Length - 4);

            // Aprobacion: dos digitos del contador y los ultimos cuatro de la tarjeta.
            string cola = tarjeta.PadLeft(4, '0');
            string aprobacion = aprobada ? (n % 100).ToString("00") + cola.Substring(cola.Length - 4) : null;
            string authid = aprobada && (iso[22] ?? "").StartsWith("05") ? DatosEmisor(iso[55]) : "";

            Registro?.Invoke("POST " + ruta + " monto " + importe + " tarjeta " + mascara + " respuesta " + codigo);
            return new
            {
                success = aprobada, message = mensaje, id = Guid.NewGuid().ToString(), code = "200",
                reference = referencia, voucher = referencia, ordernumber = "ORD" + referencia,
                sequence = n.ToString(CultureInfo.InvariantCulture), approval = aprobacion, lote = "001",
                responsecode = codigo, deferred = "false",
                datetime = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                amount = importe, cardnumber = mascara, terminal = (iso[41] ?? "").Trim(), authid = authid
            };
        }

        private void Rechazar(HttpListenerContext ctx, int estado, string motivo)
        {
            Registro?.Invoke(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " rechazado: " + motivo);
            Responder(ctx, estado, new { success = false, message = motivo, code = estado.ToString() });
        }

        private static void Responder(HttpListenerContext ctx, int estado, object cuerpo)
        {
            byte[] datos = JsonSerializer.SerializeToUtf8Bytes(cuerpo);
            ctx.Response.StatusCode = estado;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.Close(datos, false);
        }
        #endregion

        #region EMV
        // Tag 91 (ARPC de 8 bytes + ARC "00") y tag 8A; "" si no hay ARQC (9F26).
        private static string DatosEmisor(string campo55)
        {
            byte[] arqc = null;
            try { arqc = BuscarTlv(Convert.FromHexString(campo55 ?? ""), 0, (campo55 ?? "").Length / 2, 0x9F26); }
            catch (FormatException) { }
            if (arqc == null)
                return "";
            // ARPC: primeros 8 bytes de SHA-256(ARQC + ARC "00").
            byte[] hash = SHA256.HashData(Convert.FromHexString(Convert.ToHexString(arqc) + "3030"));
            return "910A" + Convert.ToHexString(hash, 0, 8) + "3030" + "8A023030";
        }

        // BER-TLV: tags de varios bytes, largos 81/82, entra en los construidos.
        private static byte[] BuscarTlv(byte[] d, int i, int fin, int buscada)
        {
            while (i < fin)
            {
                if (d[i] == 0x00 || d[i] == 0xFF) { i++; continue; } // relleno
                byte primero = d[i];
                int tag = d[i++];
                if ((primero & 0x1F) == 0x1F)
                    do { if (i >= fin) return null; tag = (tag << 8) | d[i]; } while ((d[i++] & 0x80) != 0);
                if (i >= fin) return null;
                int largo = d[i++];
                if (largo == 0x81 && i < fin) largo = d[i++];
                else if (largo == 0x82 && i + 1 < fin) { largo = (d[i] << 8) | d[i + 1]; i += 2; }
                else if (largo >= 0x80) return null;
                if (i + largo > fin) return null;
                if (tag == buscada) return d.AsSpan(i, largo).ToArray();
                if ((primero & 0x20) != 0)
                {
                    byte[] interno = BuscarTlv(d, i, i + largo, buscada);
                    if (interno != null) return interno;
                }
                i += largo;
            }
            return null;
        }
        #endregion
    }
}
