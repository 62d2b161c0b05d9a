namespace Objetos
{
    #region Respuestas
    /// <summary>
    /// Respuesta de una operación con los datos devueltos por la pasarela SolvaTia.
    /// </summary>
    public class RespuestaSolvaTia
    {
        /// <summary>
        /// Código de respuesta de la operación (0 = éxito).
        /// </summary>
        public int CodigoRespuesta { get; set; }

        /// <summary>
        /// Indica si la operación finalizó correctamente.
        /// </summary>
        public bool Exito { get; set; }

        /// <summary>
        /// Mensaje descriptivo del resultado.
        /// </summary>
        public string Mensaje { get; set; }

        /// <summary>
        /// Respuesta de la pasarela SolvaTia.
        /// </summary>
        public GarviZa.POS.REST.SolvaTiaResponse Paquete { get; set; }
    }

    /// <summary>
    /// Resultado de la generación de un datablock para enviar a la pasarela.
    /// </summary>
    public class DataBlockSolvaTia
    {
        /// <summary>
        /// Código de respuesta de la operación (0 = éxito).
        /// </summary>
        public int CodigoRespuesta { get; set; }

        /// <summary>
        /// Indica si el datablock se generó correctamente.
        /// </summary>
        public bool Exito { get; set; }

        /// <summary>
        /// Mensaje descriptivo del resultado.
        /// </summary>
        public string Mensaje { get; set; }

        /// <summary>
        /// Mensaje ISO 8583 empaquetado en texto hexadecimal.
        /// </summary>
        public string Paquete { get; set; }
    }
    #endregion

    #region Datos de la operacion
    /// <summary>
    /// Datos del comercio y de la transacción a procesar.
    /// </summary>
    public class Merchant
    {
        /// <summary>
        /// Código de la operación solicitada.
        /// </summary>
        public int Operacion { get; set; }

        /// <summary>
        /// Tipo de cuenta (ver <see cref="Objetos.TipoCuenta"/>).
        /// </summary>
        public int TipoCuenta { get; set; }

        /// <summary>
        /// Monto de la transacción.
        /// </summary>
        public decimal Monto { get; set; }

        /// <summary>
        /// Monto adicional de la transacción.
        /// </summary>
        public decimal MontoAdicional { get; set; }

        /// <summary>
        /// Identificador del terminal.
        /// </summary>
        public string Terminal { get; set; }

        /// <summary>
        /// Número de la tarjeta (soporte no presente).
        /// </summary>
        public string Tarjeta { get; set; }

        /// <summary>
        /// Fecha de expiración de la tarjeta en formato AAMM.
        /// </summary>
        public int Expiracion { get; set; }

        /// <summary>
        /// Modo de lectura de la tarjeta devuelto por el PinPad.
        /// </summary>
        public string banda { get; set; }
    }

    /// <summary>
    /// Datos adicionales para las operaciones de consulta.
    /// </summary>
    public class DatosAdicionales
    {
        /// <summary>
        /// Código de la operación solicitada.
        /// </summary>
        public int Operacion { get; set; }
    }
    #endregion

    #region Enumerados
    /// <summary>
    /// Tipos de cuenta admitidos.
    /// </summary>
    public enum TipoCuenta
    {
        /// <summary>
        /// Cuenta de ahorro.
        /// </summary>
        Ahorro = 1,

        /// <summary>
        /// Cuenta corriente.
        /// </summary>
        Corriente = 2,

        /// <summary>
        /// Tarjeta de crédito.
        /// </summary>
        Credito = 3,

        /// <summary>
        /// Fondo de activos líquidos.
        /// </summary>
        FAL = 4,

        /// <summary>
        /// Tarjeta de alimentación TodoTicket.
        /// </summary>
        TodoTicket = 5
    }
    #endregion
}
