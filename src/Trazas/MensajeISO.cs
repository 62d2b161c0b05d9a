namespace GarviZa.Trazas
{
    /// <summary>
    /// Card message fields. Each property is named after its numbered data element, so DE002 is
    /// element 2.
    /// </summary>
    public class MensajeISO
    {
        /* NUMERO DE TARJETA */
        public string DE002 { get; set; }
        /* CODIGO DE PROCESAMIENTO */
        public string DE003 { get; set; }
        /* MONTO DE LA TRANSACCION*/
        public string DE004 { get; set; }
        /* FECHA Y HORA DE TRANSMISION */
        public string DE007 { get; set; }
        /* NUMERO INTERNO DE AUDITORIA */
        public int DE011 { get; set; }
        /* FECHA DE VIGENCIA */
        public string DE014 { get; set; }
        /* CODIGO DEL COMERCIO */
        public int DE018 { get; set; }
        /* CODIGO DE PAIS DEL COMERCIO */
        public int DE019 { get; set; }
        /* MODO DE INGRESO - MERCHANTS LABEL PRINT */
        public string DE022 { get; set; }
        /* SECUENCIA DE TARJETA */
        public string DE023 { get; set; }
        /* CODIGO DE SERVICIO */
        public string DE024 { get; set; }
        /* CODIGO DE BASE (?) */
        public string DE025 { get; set; }
        /* TRACK 2*/
        public string DE035 { get; set; }
        /* CODIGO DE AUTORIZACION */
        public string DE038 { get; set; }
        /* CODIGO DE RESPUESTA */
        public string DE039 { get; set; }
        /* CODIGO DE TERMINAL */
        public string DE041 { get; set; }
        /* CODIGO DE COMERCIO */
        public string DE042 { get; set; }
        /* NOMBRE Y LOCALIZACION DE COMERCIO */
        public string DE043 { get; set; }
        /* TRACK 1 */
        public string DE045 { get; set; }
        /* INFORMACION ADICIONAL USADA EN NACIONAL */
        public string DE047 { get; set; }
        /* INFORMACION PRIVADA - INFORMACIÓN ADICIONAL */
        public string DE048 { get; set; }
        /* CODIGO DE MONEDA */
        public string DE049 { get; set; }
        /* PIN BLOCK (DATOS DE SENCILLOS) */
        public string DE052 { get; set; }
        /* INFORMACION DE CONTROL RELACIONADA CON SEGURIDAD */
        public string DE053 { get; set; }
        /* INFORMACION ADICIONAL - MONTOS */
        public string DE054 { get; internal set; }
        /* DATA DE INFORMACION EMV */
        public string DE055 { get; set; }
        /* MENSAJES PARA IMPRIMIR EN TICKET BANDA -> INFORMACION ADICIONAL DE AUTORIZACION DE CAJERO AUTOMATICO*/
        public string DE056 { get; set; }
        /* INDICADOR DEL TIPO DE LECTURA DE TARJETA */
        public string DE060 { get; set; }
        /* DIRECCION DE VIA PUBLICA */
        public string DE061 { get; set; }
        /* INFORMACIÓN QUE SE ENVIA UNA LEIDA LA TARJETA EMV */
        public string DE090 { get; set; }
        /* INFORMACIÓN DE LA TRANSACCIÓN */
        internal GarviZa.Modo_Captura.DetalleRecibo infoRecibo { get; set; }

     }
}
