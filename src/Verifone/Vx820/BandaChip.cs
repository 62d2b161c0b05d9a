/*
 * Two capture modes prepare the shared Estructuras.Débito fields before a debit frame is written,
 * and return hex text for the start of the frame. Stripe mode clears the working key and the 3DES
 * flag, so Escribe emits nothing for them, and sends the card number. Chip mode fills both fields
 * and returns only the hex of "0".
 */
using GarviZa.Trazas;
using GarviZa.Modo_Captura;
using OpenIsoLanverix;

namespace GarviZa.Verifone.Vx820
{
    class Banda : Captura
    {
        public Banda(MensajeISO mensaje)
            : base(mensaje)
        {
        }

        public override string Datos()
        {
            Estructuras.Débito.LlaveTrabajo = null;
            Estructuras.Débito.MensajeProcesado = Estructuras.separador + Utilidades.StringToHexa("PROCESANDO");
            Estructuras.Débito.Flag3DES = null;
            return "2E" + Utilidades.StringToHexa(mensaje.DE002) + Estructuras.separador;
        }
    }

    class Chip : Captura
    {
        public Chip(MensajeISO mensaje)
            : base(mensaje)
        {
        }

        public override string Datos()
        {
            Estructuras.Débito.LlaveTrabajo = Utilidades.StringToHexa("DUKPT ENCRYPTION");
            Estructuras.Débito.MensajeProcesado = Estructuras.separador + Utilidades.StringToHexa("PROCESANDO") + Estructuras.separador;
            Estructuras.Débito.Flag3DES = Utilidades.StringToHexa("1");

            return Utilidades.StringToHexa("0");
        }
    }
}
