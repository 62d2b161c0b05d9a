namespace GarviZa.Trazas
{
    /// <summary>
    /// Elementos de datos del mensaje al host: un miembro por cada propiedad DExxx de MensajeISO.
    /// </summary>
    internal enum ElementosSolicitudAutorización
    {
        DE002, DE003, DE004, DE007, DE011, DE014, DE018, DE019, DE022, DE023, DE024, DE025, DE035, DE038,
        DE039, DE041, DE042, DE043, DE045, DE047, DE048, DE049, DE052, DE053, DE054, DE055, DE056, DE060,
        DE061, DE090
    }
}
