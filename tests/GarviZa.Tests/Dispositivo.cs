/*
 * Builds one disposable test rig per use: socat links two pseudo-terminals, the library's settings
 * point at one end, and a PinPadSimulado listens on the other when a card is given. Without a card
 * the library's port opens onto silence, which the no-device tests rely on. The settings are
 * shared static state, so two live rigs would overwrite each other's port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GarviZa.Generalidades_PinPad;
using PinPad;

namespace GarviZa.Tests
{
    /// <summary>
    /// Un par de puertos socat con el PinPad simulado en un extremo y la configuración de la
    /// librería apuntando al otro.
    /// </summary>
    internal sealed class Dispositivo : IDisposable
    {
        /// <summary>
        /// 32 hex digits, i.e. 16 bytes, the exact size the simulator accepts as a working key in
        /// both modes.
        /// </summary>
        internal const string Llave = "0123456789ABCDEFFEDCBA9876543210";
        private static int contador;
        private readonly Process socat;
        private readonly PinPadSimulado pad;

        internal static Tarjeta Visa(bool chip)
        {
            return new Tarjeta { Chip = chip, Pan = "4761739001010119", Vence = "2512", Servicio = chip ? "201" : "101", Aid = "A0000000031010", Pin = "1234", Nombre = "PEREZ/JUAN" };
        }

        /// <summary>
        /// As a chip card, its AID containing 043060 makes the simulator ask for a PIN, which the
        /// Visa AID does not.
        /// </summary>
        internal static Tarjeta Maestro(bool chip)
        {
            return new Tarjeta { Chip = chip, Pan = "5011050000000003", Vence = "2612", Servicio = chip ? "220" : "120", Aid = "A0000000043060", Pin = "4321", Nombre = "GOMEZ/ANA" };
        }

        internal Dispositivo(char modelo, string serial, Tarjeta tarjeta, bool cargarLlave = false)
        {
            // Process id plus a shared counter keeps link names apart across test processes and
            // across rigs in one run.
            string nombre = "/tmp/garviza-" + Environment.ProcessId + "-" + Interlocked.Increment(ref contador);
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + nombre + " pty,raw,echo=0,link=" + nombre + "-dispositivo") { UseShellExecute = false });
            // Waits up to 100 × 50 ms = 5 s for both links and goes on even if they never appear.
            for (int i = 0; i < 100 && !(File.Exists(nombre) && File.Exists(nombre + "-dispositivo")); i++) Thread.Sleep(50);
            Properties.Settings.Default.Puerto = nombre;
            Properties.Settings.Default.Modelo = modelo;
            // Each rig starts with the flag cleared, so state left by an earlier test does not
            // carry over.
            Principal.financiero = false;
            if (tarjeta != null)
            {
                pad = new PinPadSimulado(nombre + "-dispositivo", modelo, serial, tarjeta);
                pad.Iniciar();
            }
            if (cargarLlave) LlavesPinPad.WorkingKey(Llave);
        }

        public void Dispose()
        {
            // Stopping the simulator first lets its reader thread leave the loop while the pty
            // still exists.
            if (pad != null) pad.Detener();
            socat.Kill();
            socat.WaitForExit();
        }
    }
}
