/*
 * Runs one sale against the PinPad from start to finish. It fills the settings from the arguments,
 * tests the connection, loads the work key and builds the purchase data block. It then posts that
 * block to the gateway and passes the gateway's reply to ProcesarRespuesta, which closes the sale
 * on the PinPad. The same Paquete string goes to both the gateway and ProcesarRespuesta, and the
 * exit code is 0 only when the closing step reports success.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using GarviZa.POS;

namespace Ejemplo
{
    /// <summary>
    /// Un punto de venta: prueba el PinPad, lee la tarjeta, envía el paquete a la pasarela y
    /// cierra la venta con su respuesta. Argumentos: puerto serial, dirección de la pasarela y modelo.
    /// </summary>
    internal class Program
    {
        private const string LlaveTrabajo = "0123456789ABCDEFFEDCBA9876543210";

        private static int Main(string[] args)
        {
            GarviZa.Properties.Settings.Default.Puerto = args.Length > 0 ? args[0] : "/tmp/pinpad";
            GarviZa.Properties.Settings.Default.Pasarela = args.Length > 1 ? args[1] : "http://127.0.0.1:8085/pos";
            // Missing arguments fall back to defaults, and only the first character of the third
            // argument is kept, so "Ingenico" selects 'I'.
            GarviZa.Properties.Settings.Default.Modelo = args.Length > 2 ? args[2][0] : 'V';
            Cliente cliente = new Cliente();

            // These two results are only printed, so a failure here does not stop the run.
            Objetos.RespuestaSolvaTia conexion = cliente.TestConexion();
            Console.WriteLine("TestConexion: " + conexion.Exito + " " + conexion.Mensaje);
            Objetos.RespuestaSolvaTia llave = cliente.CargarLLaveTrabajo(LlaveTrabajo);
            Console.WriteLine("CargarLLaveTrabajo: " + llave.Exito + " " + llave.Mensaje);

            Objetos.DataBlockSolvaTia compra = cliente.GenerarPaqueteCompra("12345678", 15.50m, LlaveTrabajo, Objetos.TipoCuenta.Credito, false, "TERM0001");
            Console.WriteLine("GenerarPaqueteCompra: " + compra.Exito + " " + compra.CodigoRespuesta + " " + compra.Mensaje);
            if (!compra.Exito) return 1;
            Console.WriteLine("DataBlock: " + compra.Paquete);

            string json;
            using (HttpClient http = new HttpClient())
            {
                // The call blocks on Result, and the body is read whatever the HTTP status is.
                HttpResponseMessage envio = http.PostAsync(GarviZa.Properties.Settings.Default.Pasarela, new FormUrlEncodedContent(new Dictionary<string, string> { { "DataBlock", compra.Paquete } })).Result;
                json = envio.Content.ReadAsStringAsync().Result;
            }
            Console.WriteLine("Pasarela: " + json);

            Objetos.RespuestaSolvaTia cierre = cliente.ProcesarRespuesta(compra.Paquete, json);
            Console.WriteLine("ProcesarRespuesta: " + cierre.Exito + " " + cierre.CodigoRespuesta + " " + cierre.Mensaje);
            // Without a response object there is no receipt to print, so the run ends with 1.
            if (cierre.Paquete == null) return 1;
            Console.WriteLine("Recibo: respuesta " + cierre.Paquete.responsecode + ", aprobación " + cierre.Paquete.approval
                + ", tarjeta " + cierre.Paquete.cardnumber + " " + cierre.Paquete.cardtype + " " + cierre.Paquete.cardline
                + ", AID " + cierre.Paquete.aid + ", TVR " + cierre.Paquete.tvr + ", ARQC " + cierre.Paquete.arqc + ", TC " + cierre.Paquete.tc + ", TSI " + cierre.Paquete.tsi);
            return cierre.Exito ? 0 : 1;
        }
    }
}
