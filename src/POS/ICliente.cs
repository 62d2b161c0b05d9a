using System;

namespace GarviZa.POS
{
    #region Interfaz del Cliente
    /// <summary>
    /// Contrato de los métodos públicos para la integración mediante DLL.
    /// </summary>
    public interface ICliente
    {
        /// <summary>
        /// Carga la llave pública en el PinPad.
        /// </summary>
        Objetos.RespuestaSolvaTia CargarLLave(string llave);

        /// <summary>
        /// Carga la llave de trabajo en el PinPad.
        /// </summary>
        Objetos.RespuestaSolvaTia CargarLLaveTrabajo(string LlavePinPad);

        /// <summary>
        /// Genera el datablock para una transacción con tarjeta presente.
        /// </summary>
        Objetos.DataBlockSolvaTia GenerarPaquetePresente(Objetos.Merchant __merchant);

        /// <summary>
        /// Genera el datablock para una transacción con tarjeta no presente.
        /// </summary>
        Objetos.DataBlockSolvaTia GenerarPaqueteNoPresente(Objetos.Merchant merchant);

        /// <summary>
        /// Genera el datablock de una consulta.
        /// </summary>
        Objetos.DataBlockSolvaTia Consulta(String Terminal, Objetos.DatosAdicionales __dataAdicional);

        /// <summary>
        /// Realiza una compra leyendo la tarjeta y enviándola a la pasarela SolvaTia.
        /// </summary>
        Objetos.RespuestaSolvaTia CompraSolvaTia(string LLavePublica, string LLavePrivada, string Cedula, decimal Monto, string LlavePinPad, Objetos.TipoCuenta TipoCuenta);

        /// <summary>
        /// Genera el datablock de una compra o anulación.
        /// </summary>
        Objetos.DataBlockSolvaTia GenerarPaqueteCompra(String Cedula, decimal Monto, String LlavePinPad, Objetos.TipoCuenta TipoCuenta, Boolean Anulacion, string Terminal);

        /// <summary>
        /// Procesa la respuesta de la pasarela y cierra la operación en el PinPad.
        /// </summary>
        Objetos.RespuestaSolvaTia ProcesarRespuesta(string Datablock, string Respuesta);

        /// <summary>
        /// Consulta el serial del PinPad.
        /// </summary>
        Objetos.RespuestaSolvaTia ObtenerSerial();

        /// <summary>
        /// Verifica que el PinPad esté conectado correctamente.
        /// </summary>
        Objetos.RespuestaSolvaTia TestConexion();

        /// <summary>
        /// Limpia el buffer del PinPad.
        /// </summary>
        Objetos.RespuestaSolvaTia LimpiarPinPad();

        /// <summary>
        /// Reinicia el PinPad.
        /// </summary>
        Objetos.RespuestaSolvaTia Reiniciar();
    }
    #endregion
}
