using System;
using System.Collections.Generic;

namespace GarviZa.POS
{
    #region Excepciones
    /// <summary>
    /// Traduce los códigos de respuesta del PinPad y de la validación a mensajes para el usuario.
    /// </summary>
    public class Excepciones
    {
        #region Campos
        /// <summary>
        /// Tipo de cuenta de la operación en curso.
        /// </summary>
        private readonly Objetos.TipoCuenta tipoCuenta;

        /// <summary>
        /// Mensajes por código de respuesta.
        /// </summary>
        private static readonly Dictionary<int, string> mensajes = new Dictionary<int, string>
        {
            // Códigos del PinPad Ingenico sin equivalente en Verifone
            { 9, "No hay comunicación con el PinPad o el dispositivo no respondió. Verifique la conexión e intente nuevamente." },
            { 36, "El PinPad rechazó la operación (código de dispositivo 09). Por favor intente nuevamente." },
            { 37, "El PinPad no pudo completar la operación (código de dispositivo 10). Por favor intente nuevamente." },
            // Códigos comunes (Formateo de Verifone e Ingenico)
            { 12, "Falló la ejecución del proceso en el PinPad." },
            { 13, "Falló el inicio de la aplicación EMV de la tarjeta." },
            { 14, "Falló la lectura de los datos de la tarjeta." },
            { 15, "Transacción cancelada desde el terminal." },
            { 16, "La tarjeta fue extraída del lector antes de finalizar la transacción." },
            { 17, "Falló el procesamiento de la tarjeta chip (1er o 2do GENERATE AC)." },
            { 18, "Transacción cancelada por tiempo de espera agotado en el ingreso del PIN." },
            { 19, "Transacción no aprobada por la tarjeta: la aprobación está sujeta a una autorización del emisor." },
            { 20, "La tarjeta rechazó la aprobación del host (Offline). La transacción no fue completada." },
            { 21, "Error de formato en la solicitud enviada al PinPad." },
            { 22, "El PinPad no responde la solicitud." },
            { 23, "Error en la apertura del lector de banda magnética." },
            { 24, "Tiempo de espera expirado. Por favor intente nuevamente." },
            { 25, "Error en la lectura de la banda magnética." },
            { 26, "Error en el monto de la transacción." },
            { 27, "Error al procesar la transacción en el PinPad." },
            { 28, "Error en la longitud de la trama leída de la tarjeta." },
            { 29, "Error al iniciar la lectura de la tarjeta chip." },
            { 30, "Aplicación de la tarjeta restringida." },
            { 31, "La información leída de la tarjeta chip no es correcta." },
            { 32, "Tarjeta restringida." },
            { 33, "Falló el Fallback por dígitos incorrectos del código de servicio de la tarjeta." },
            { 34, "Transacción aprobada por la tarjeta (Offline)." },
            { 35, "Transacción rechazada por la tarjeta (Offline)." },
            { 99, "Error no identificado en el PinPad. Por favor intente nuevamente." },
            // Códigos de validación de la operación
            { 38, "Operación no permitida. La operación solicitada o la tarjeta utilizada no admiten monto adicional." }
        };
        #endregion

        #region Constructores
        /// <summary>
        /// Crea la instancia sin tipo de cuenta asociado.
        /// </summary>
        public Excepciones()
        {
        }

        /// <summary>
        /// Crea la instancia con el tipo de cuenta de la operación.
        /// </summary>
        /// <param name="tipo">Tipo de cuenta</param>
        public Excepciones(Objetos.TipoCuenta tipo)
        {
            tipoCuenta = tipo;
        }
        #endregion

        #region Genericos
        /// <summary>
        /// Devuelve el mensaje correspondiente al código de respuesta.
        /// </summary>
        /// <param name="codigo">Código de respuesta</param>
        /// <returns>Mensaje en español</returns>
        public string Genericos(int codigo)
        {
            string mensaje;
            if (codigo == 39)
            {
                // Sin tipo de cuenta válido se omite el nombre en el texto.
                return Enum.IsDefined(typeof(Objetos.TipoCuenta), tipoCuenta)
                    ? "El tipo de cuenta " + tipoCuenta.ToString() + " no coincide con la tarjeta utilizada."
                    : "El tipo de cuenta no coincide con la tarjeta utilizada.";
            }
            if (mensajes.TryGetValue(codigo, out mensaje))
            {
                return mensaje;
            }
            // Cualquier otro código recibe un mensaje general.
            return "No se pudo procesar la transacción. Por favor intente nuevamente. Código => " + codigo.ToString();
        }
        #endregion
    }
    #endregion
}
