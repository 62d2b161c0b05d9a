// Stand-in pin pad (Vx820 / iPP320 modes), a device that cannot be had here: answers the library's serial frames from the card it holds. Knows nothing of the library beyond the frames.
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace PinPad
{
    public class PinPadSimulado
    {
        #region Campos
        private const byte STX = 0x02, ETX = 0x03;
        // Los de 3 letras primero: "Z90" antes que cualquier "Z9x"/"Z1".
        private static readonly string[] comandosV = { "Z90", "V11", "E01", "E02", "E03", "E06", "E07", "E08", "Z1", "Z3", "Z8" };
        private static readonly string[] comandosI = { "CF0", "LWK", "KEY", "DSP", "CRD", "ICA", "PIN", "IC1" };
        private static readonly byte[] nada = new byte[0];
        private readonly string puerto, serial8, serial9;
        private readonly char modelo;
        private readonly Tarjeta tarjeta;
        private SerialPort puertoSerie;
        private Thread hilo;
        private volatile bool activo;
        private byte[] llave;                          // llave de trabajo (16 bytes), null si no hay
        private int atc, secuencia, contadorKsn;
        private string monto = "000000000000", otroMonto = "000000000000", un = "00000000";
        private bool pinOnline;                        // se tomo PIN en linea en esta transaccion
        internal Action<string> Registro;              // una linea por comando (Program la imprime)
        #endregion

        #region Publico
        public PinPadSimulado(string puerto, char modelo, string serial, Tarjeta tarjeta)
        {
            this.modelo = char.ToUpperInvariant(modelo);
            if (this.modelo != 'V' && this.modelo != 'I')
            {
                throw new ArgumentException("modelo debe ser 'V' o 'I'", nameof(modelo));
            }
            this.puerto = puerto;
            this.tarjeta = tarjeta ?? new Tarjeta();
            string digitos = new string((serial ?? "").Where(char.IsDigit).ToArray());
            serial8 = Ajustar(digitos, 8);
            serial9 = Ajustar(digitos, 9);
        }

        public void Iniciar()
        {
            if (activo) return;
            // 9600 8N1, sin DTR/RTS (en un pty lanza excepcion).
            puertoSerie = new SerialPort(puerto, 9600, Parity.None, 8, StopBits.One) { ReadTimeout = 100, WriteTimeout = 2000 };
            puertoSerie.Open();
            activo = true;
            hilo = new Thread(Atender) { IsBackground = true, Name = "PinPadSimulado" };
            hilo.Start();
        }

        public void Detener()
        {
            activo = false;
            if (hilo != null && hilo != Thread.CurrentThread) hilo.Join(2000);
            hilo = null;
            try { puertoSerie?.Close(); } catch (Exception) { }
            puertoSerie = null;
        }
        #endregion

        #region Tramas
        // Lee en trozos; una trama incompleta se descarta tras 3 s sin bytes.
        private void Atender()
        {
            var bufer = new System.Collections.Generic.List<byte>();
            byte[] leido = new byte[1024];
            Stopwatch silencio = Stopwatch.StartNew();
            while (activo)
            {
                int n = 0;
                try { n = puertoSerie.Read(leido, 0, leido.Length); }
                catch (TimeoutException) { }
                catch (Exception e) when (activo) { Registrar("error de lectura: " + e.Message); Thread.Sleep(200); }
                catch (Exception) { break; }
                if (n > 0)
                {
                    bufer.AddRange(leido.Take(n));
                    silencio.Restart();
                    try { while (Procesar(bufer)) { } }
                    catch (Exception e) { Registrar("error: " + e.Message); }
                }
                else if (bufer.Count > 0 && silencio.ElapsedMilliseconds > 3000) bufer.Clear();
            }
        }

        // Saca una trama del bufer y la contesta; false si faltan bytes.
        private bool Procesar(System.Collections.Generic.List<byte> b)
        {
            int inicio = b.IndexOf(STX);
            b.RemoveRange(0, inicio < 0 ? b.Count : inicio);
            byte[] f = b.ToArray();
            if (f.Length == 0) return false;
            if (modelo == 'V')
            {
                int fin = Array.IndexOf(f, ETX, 1), otro = Array.IndexOf(f, STX, 1);
                if (otro > 0 && (fin < 0 || otro < fin))
                {
                    b.RemoveRange(0, otro);        // STX nuevo antes del ETX: se resincroniza
                    return true;
                }
                if (fin < 0 || f.Length < fin + 2) return false;
                b.RemoveRange(0, fin + 2);
                string cuerpo = Encoding.Latin1.GetString(f, 1, fin - 1);
                string cmd = Lrc(f, 1, fin) == f[fin + 1] ? comandosV.FirstOrDefault(c => cuerpo.StartsWith(c, StringComparison.Ordinal)) : null;
                (string rsp, string datos) = cmd == null ? ("ERR", "70") : AtenderV(cmd, cuerpo.Substring(cmd.Length));
                Registrar((cmd ?? "?" + cuerpo.Substring(0, Math.Min(3, cuerpo.Length))) + " -> " + rsp + " " + (datos.Length <= 3 ? datos : datos.Substring(0, 2) + "... (" + datos.Length + ")"));
                Enviar(Encoding.Latin1.GetBytes(rsp + datos));
            }
            else
            {
                if (f.Length < 6) return false;
                int largo = f[4] << 8 | f[5];
                if (f.Length < largo + 8) return false;
                b.RemoveRange(0, largo + 8);
                string cmd = Encoding.Latin1.GetString(f, 1, 3);
                bool buena = f[largo + 6] == ETX && Lrc(f, 1, largo + 6) == f[largo + 7] && comandosI.Contains(cmd);
                (byte estado, byte[] datos) = buena ? AtenderI(cmd, f.Skip(6).Take(largo).ToArray()) : ((byte)0x70, nada);
                Registrar(cmd + " -> " + estado.ToString("X2"));
                int n = datos.Length + 1;
                Enviar(Unir(Encoding.Latin1.GetBytes(cmd), new[] { (byte)(n >> 8), (byte)n, estado }, datos));
            }
            return true;
        }

        // STX + cuerpo + ETX + LRC (XOR de todo tras STX, ETX incluido).
        private void Enviar(byte[] cuerpo)
        {
            byte[] f = new byte[cuerpo.Length + 3];
            f[0] = STX;
            cuerpo.CopyTo(f, 1);
            f[f.Length - 2] = ETX;
            f[f.Length - 1] = Lrc(f, 1, f.Length - 2);
            puertoSerie.Write(f, 0, f.Length);
        }

        private static byte Lrc(byte[] f, int desde, int hasta)
        {
            byte x = 0;
            for (int i = desde; i <= hasta; i++) x ^= f[i];
            return x;
        }
        #endregion

        #region Vx820
        private (string, string) AtenderV(string cmd, string d)
        {
            switch (cmd)
            {
                case "Z1":
                    return ("Z11", serial9.Substring(0, 3) + "-" + serial9.Substring(3, 3) + "-" + serial9.Substring(6) + "PCL01.02FW0102B000123V20");
                case "Z3":
                    Registrar("pantalla: " + string.Join(" | ", d.Split('\x1C').Skip(1)));
                    return ("Z31", "00");
                case "Z8":
                    return ("Z81", "00");
                case "V11":
                    return ("V12", llave != null ? "F01" : "000");
                case "Z90":
                    return ("Z91", "00");
                case "E01":
                    // tipo + "MT" + "MA" + 12 digitos del monto + 12 digitos del monto adicional
                    if (d.Length < 29 || d.Substring(1, 4) != "MTMA" || !Digitos(d.Substring(5, 12)) || !Digitos(d.Substring(17, 12))) return ("E11", "76");
                    NuevaTransaccion(d.Substring(5, 12), d.Substring(17, 12));
                    if (!tarjeta.Chip) return ("E11", "00B%" + Track1() + "?;" + Track2().Replace('D', '=') + "?");
                    return (PideClave() ? "E1A" : "E11", "00" + TextoEmv(Etiquetas("80", "")));
                case "E02":
                    if (llave == null) return ("E12", "09");
                    string bloque = Convert.ToHexString(BloquePin());
                    if (!tarjeta.Chip) return ("E12", "1" + Ksn() + bloque);
                    pinOnline = true;
                    return ("E12", "00" + TextoEmv(Etiquetas("80", "")) + "20" + Ksn() + bloque);
                case "E03":
                    // codigo host (2) + origen (1) + "0091"/"0071"/"0072" + LL + valor
                    if (d.Length < 3) return ("E13", "70");
                    string codigo = d.Substring(0, 2);
                    return ("E13", "00" + TextoEmv(SegundoAc(codigo, codigo == "00" && d[2] == '0', Tag91V(d.Substring(3)))));
                case "E06":
                    return ("E16", EsHex(d, 128, 496) ? "00" : "70");
                case "E07":
                    return ("E17", "00");
                default: // E08
                    if (!EsHex(d, 32, 32)) return ("E18", "70");
                    llave = Convert.FromHexString(d);
                    return ("E18", "00");
            }
        }

        private static string TextoEmv(string tlv) => "E" + tlv.Length.ToString("D3") + tlv;

        // Valor de 91 en los datos de E03; null si falta ("0091" + "01" + "00") o no se entiende.
        private static string Tag91V(string s)
        {
            for (int i = 0; i + 6 <= s.Length;)
            {
                if (!int.TryParse(s.Substring(i + 4, 2), System.Globalization.NumberStyles.HexNumber, null, out int n) || i + 6 + 2 * n > s.Length) return null;
                string valor = s.Substring(i + 6, 2 * n);
                if (s.Substring(i, 4) == "0091") return n == 0 || (n == 1 && valor == "00") ? null : valor.ToUpperInvariant();
                i += 6 + 2 * n;
            }
            return null;
        }
        #endregion

        #region iPP320
        private (byte, byte[]) AtenderI(string cmd, byte[] d)
        {
            switch (cmd)
            {
                case "CF0":
                    return (0, Unir(new byte[2], Convert.FromHexString(serial8), Encoding.ASCII.GetBytes("PCL0102-FW0102-B0001"), Convert.FromHexString(Ksn())));
                case "LWK":
                    if (d.Length != 16) return (0x70, nada);
                    llave = d;
                    return (0, nada);
                case "KEY":
                    return (EsHex(Encoding.Latin1.GetString(d), 128, 496) ? (byte)0 : (byte)0x70, nada);
                case "DSP":
                    Registrar("pantalla: " + Encoding.Latin1.GetString(d).Trim());
                    return (0, nada);
                case "CRD":
                    string m = Convert.ToHexString(d);
                    if (d.Length != 6 || !Digitos(m)) return (0x76, nada);
                    NuevaTransaccion(m, "000000000000");
                    return tarjeta.Chip ? ((byte)0, Crd(false)) : ((byte)6, Crd(true));
                case "ICA":
                    if (!tarjeta.Chip) return (0x10, nada);
                    byte[] bloque = new byte[8];
                    if (PideClave())
                    {
                        if (llave == null) return (9, nada);
                        bloque = BloquePin();
                        pinOnline = true;
                    }
                    return (0, Unir(Crd(true, false), Convert.FromHexString(Tvr()), new byte[] { 0x80 }, bloque, new byte[] { 1 }, Convert.FromHexString(Etiquetas("80", ""))));
                case "PIN":
                    return llave == null ? ((byte)9, nada) : ((byte)0, BloquePin());
                default: // IC1: resultado (1) + codigo host (2) + autorizacion (6) + fecha (7) + RFU (32) + etiquetas
                    if (d.Length < 3) return (0x70, nada);
                    string codigo = Encoding.Latin1.GetString(d, 1, 2);
                    byte[] cabecera = new byte[42];
                    cabecera[0] = 0x80;
                    Convert.FromHexString(Ksn().Substring(4)).CopyTo(cabecera, 1);
                    return (0, Unir(cabecera, new byte[] { 1 }, Convert.FromHexString(SegundoAc(codigo, codigo == "00", Tag91I(d, 48)))));
            }
        }

        // Bloque de lectura: origen, KSN (8), PAN (10), track 2 (21), track 1 (81).
        private byte[] Crd(bool pistas, bool conTrack1 = true)
        {
            byte[] r = new byte[121];
            r[0] = (byte)(tarjeta.Chip ? 0x80 : 0x90);
            Convert.FromHexString(Ksn().Substring(4)).CopyTo(r, 1);
            string t2 = Track2();
            Convert.FromHexString(pistas ? (tarjeta.Pan + new string('F', 20)).Substring(0, 20) : new string('F', 20)).CopyTo(r, 9);
            Convert.FromHexString(pistas ? (t2.Length.ToString("D2") + t2 + new string('F', 42)).Substring(0, 42) : new string('F', 42)).CopyTo(r, 19);
            if (pistas && conTrack1)
            {
                byte[] t1 = Encoding.Latin1.GetBytes("%" + Track1() + "?").Take(80).ToArray();
                r[40] = (byte)t1.Length;
                t1.CopyTo(r, 41);
            }
            return r;
        }

        // Valor de 91 si lo que sigue a la cabecera de IC1 es BER-TLV bien formado.
        private static string Tag91I(byte[] d, int i)
        {
            string valor = null;
            while (i < d.Length)
            {
                int tag = d[i++];
                if ((tag & 0x1F) == 0x1F)
                {
                    while (i < d.Length && (d[i] & 0x80) != 0) i++;
                    i++;
                }
                if (i >= d.Length) return null;
                int n = d[i++];
                if (n == 0x81 && i < d.Length) n = d[i++];
                else if (n >= 0x80) return null;
                if (i + n > d.Length) return null;
                if (tag == 0x91) valor = Convert.ToHexString(d, i, n);
                i += n;
            }
            return valor;
        }
        #endregion

        #region Tarjeta y EMV
        private void NuevaTransaccion(string monto, string otroMonto)
        {
            this.monto = monto;
            this.otroMonto = otroMonto;
            secuencia++;
            un = Convert.ToHexString(RandomNumberGenerator.GetBytes(4));
            pinOnline = false;
        }

        private bool PideClave() => tarjeta.Chip && (tarjeta.Aid ?? "").Contains("043060");
        private string Tvr() => pinOnline ? "0000040000" : "0000000000";

        private string Track2()
        {
            string t = tarjeta.Pan + "D" + tarjeta.Vence + tarjeta.Servicio;
            return t.Length >= 37 ? t.Substring(0, 37) : t + "1234567890".PadRight(37 - t.Length, '0').Substring(0, 37 - t.Length);
        }

        private string Track1() => "B" + tarjeta.Pan + "^" + tarjeta.Nombre + "^" + tarjeta.Vence + tarjeta.Servicio + "0000000000000";

        // KSN: "FFFF" + serial (8) + contador (8 hex).
        private string Ksn() => "FFFF" + serial8 + contadorKsn.ToString("X8");

        // Una GENERATE AC: todas las etiquetas con ATC nuevo y criptograma del hash.
        private string Etiquetas(string cid, string extra)
        {
            atc++;
            string atcHex = atc.ToString("X4"), aid = (tarjeta.Aid ?? "").ToUpperInvariant();
            string ac = Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes(monto + atcHex + un + tarjeta.Pan))).Substring(0, 16);
            string etiqueta = aid.Contains("043060") ? "MAESTRO DEBITO" : aid.Contains("041010") ? "MASTERCARD" : aid.Contains("A000000003") ? "VISA CREDITO" : "TARJETA EMV";
            DateTime ahora = DateTime.Now;
            string[] pares =
            {
                "4F", aid, "84", aid, "57", Par(Track2()), "5A", Par(tarjeta.Pan), "5F24", tarjeta.Vence + "31", "5F34", "01",
                "5F2A", "0937", "82", "5C00", "95", Tvr(), "9A", ahora.ToString("yyMMdd"), "9B", "E800", "9C", "00",
                "9F02", monto, "9F03", otroMonto, "9F09", "008C", "9F10", "06010A03A00000", "9F1A", "0862",
                "9F1E", Convert.ToHexString(Encoding.ASCII.GetBytes(serial8)), "9F21", ahora.ToString("HHmmss"), "9F26", ac,
                "9F27", cid, "9F33", "E0F8C8", "9F34", pinOnline ? "420300" : "1E0300", "9F35", "22", "9F36", atcHex,
                "9F37", un, "9F39", "05", "9F41", secuencia.ToString("D8"), "50", Convert.ToHexString(Encoding.ASCII.GetBytes(etiqueta))
            };
            StringBuilder t = new StringBuilder();
            for (int i = 0; i < pares.Length; i += 2) t.Append(Tlv(pares[i], pares[i + 1]));
            return t + extra;
        }

        // Segunda GENERATE AC: TC "40" si el host aprobo, AAC "00" si no; 8A = codigo en ASCII hex, 91 devuelto.
        private string SegundoAc(string codigo, bool aprobado, string tag91)
        {
            string extra = Tlv("8A", Convert.ToHexString(Encoding.Latin1.GetBytes(codigo))) + (tag91 != null ? Tlv("91", tag91) : "");
            return Etiquetas(aprobado ? "40" : "00", extra);
        }

        private static string Tlv(string tag, string valor)
        {
            int n = valor.Length / 2;
            return tag + (n >= 0x80 ? "81" : "") + n.ToString("X2") + valor;
        }

        private static string Par(string s) => s.Length % 2 == 0 ? s : s + "F";
        #endregion

        #region PIN
        // ISO 9564 formato 0 cifrado con 3DES-ECB bajo la llave de trabajo; cada PIN sube el contador del KSN.
        private byte[] BloquePin()
        {
            contadorKsn++;
            string pin = new string((tarjeta.Pin ?? "").Take(12).ToArray()), pan = tarjeta.Pan ?? "";
            byte[] claro = Convert.FromHexString(("0" + pin.Length.ToString("X") + pin).PadRight(16, 'F'));
            byte[] cuenta = Convert.FromHexString("0000" + Ajustar(pan.Length > 0 ? pan.Substring(0, pan.Length - 1) : "", 12));
            for (int i = 0; i < 8; i++) claro[i] ^= cuenta[i];
            using TripleDES des = TripleDES.Create();
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.None;
            using ICryptoTransform cifrador = des.CreateEncryptor(llave, null);
            return cifrador.TransformFinalBlock(claro, 0, 8);
        }
        #endregion

        #region Ayudas
        // Digitos ajustados a n: relleno con 0 a la izquierda, o los n de la derecha.
        private static string Ajustar(string d, int n) => d.Length >= n ? d.Substring(d.Length - n) : d.PadLeft(n, '0');
        private static bool Digitos(string s) => s.All(c => c >= '0' && c <= '9');
        private static bool EsHex(string s, int min, int max) => s.Length % 2 == 0 && s.Length >= min && s.Length <= max && s.All(Uri.IsHexDigit);
        private static byte[] Unir(params byte[][] partes) => partes.SelectMany(p => p).ToArray();
        private void Registrar(string linea) => Registro?.Invoke(linea);
        #endregion
    }
}
