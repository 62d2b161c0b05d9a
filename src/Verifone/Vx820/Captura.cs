/*
 * Base for capture modes: keeps the ISO message; subclasses return hex text from Datos.
 */
using System;

namespace GarviZa.Verifone.Vx820
{
    abstract class Captura
    {
        protected GarviZa.Trazas.MensajeISO mensaje;
        public abstract String Datos();
        public Captura(GarviZa.Trazas.MensajeISO mensaje) {
            this.mensaje = mensaje;
        }
    }
}
