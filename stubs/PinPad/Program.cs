// Stand-in pin pad (Vx820 / iPP320 modes), a device that cannot be had here: answers the library's serial frames from the card it holds. Knows nothing of the library beyond the frames.
using System;
using System.Collections.Generic;
using System.Threading;

namespace PinPad
{
    internal static class Program
    {
        #region Arranque
        // Uso: dotnet run --project stubs/PinPad -- [--puerto P] [--modelo V|I] [--serial S] [--chip] [--pan N]
        //      [--vence YYMM] [--servicio NNN] [--aid HEX] [--pin NNNN] [--nombre "APELLIDO/NOMBRE"]
        private static int Main(string[] args)
        {
            string[] conValor = { "puerto", "modelo", "serial", "pan", "vence", "servicio", "aid", "pin", "nombre" };
            Dictionary<string, string> op = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                string clave = args[i].StartsWith("--") ? args[i].Substring(2) : "";
                if (clave == "chip")
                {
                    op[clave] = "si";
                }
                else if (Array.IndexOf(conValor, clave) >= 0 && i + 1 < args.Length)
                {
                    op[clave] = args[++i];
                }
                else
                {
                    Console.Error.WriteLine("opcion no valida: " + args[i]);
                    return 2;
                }
            }
            string Op(string clave, string porDefecto) => op.TryGetValue(clave, out string v) ? v : porDefecto;

            // Sin --chip la tarjeta es de banda (codigo de servicio 101 por defecto).
            Tarjeta d = new Tarjeta(), tarjeta = new Tarjeta { Chip = op.ContainsKey("chip") };
            tarjeta.Pan = Op("pan", d.Pan); tarjeta.Vence = Op("vence", d.Vence); tarjeta.Servicio = Op("servicio", tarjeta.Chip ? "201" : "101");
            tarjeta.Aid = Op("aid", d.Aid); tarjeta.Pin = Op("pin", d.Pin); tarjeta.Nombre = Op("nombre", d.Nombre);
            string puerto = Op("puerto", "/tmp/pinpad-dispositivo"), modelo = Op("modelo", "V"), serial = Op("serial", "275123456");

            PinPadSimulado pad = new PinPadSimulado(puerto, modelo.Length > 0 ? modelo[0] : 'V', serial, tarjeta);
            pad.Registro = linea => Console.WriteLine(linea);
            pad.Iniciar();
            Console.WriteLine("PinPad simulado listo: modelo " + modelo + " en " + puerto + ", serial " + serial + ", tarjeta "
                + (tarjeta.Chip ? "chip " + tarjeta.Aid : "banda") + " " + tarjeta.Pan);
            Esperar(pad);
            return 0;
        }
        #endregion

        #region Espera
        // Corre hasta Ctrl+C o hasta que maten el proceso.
        private static void Esperar(PinPadSimulado pad)
        {
            ManualResetEvent fin = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; fin.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => pad.Detener();
            fin.WaitOne();
            pad.Detener();
        }
        #endregion
    }
}
