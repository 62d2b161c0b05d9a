/*
 * Cuts a fixed-position terminal reply into serial, version, brand and model properties and
 * returns a status code.
 */
namespace GarviZa.Verifone.Vx820
{
    public class DatosTerminal
    {
        public string SerialTerminal { get; set; }
        public string VersionSistemaOp { get; set; }
        public string VersionAplicacion { get; set; }
        public string VersionKernel { get; set; }
        public string MarcaTerminal { get; set; }
        public string ModeloTerminal { get; set; }

        public string DatosTemporalPinPad(string respuesta) {
            string datosDevice = string.Empty;
            try
            {
                // Positions 0 to 10 hold the serial; dashes are removed, so the stored serial can
                // be shorter than 11 characters.
                SerialTerminal = respuesta.Substring(0, 11).Replace("-","");
                VersionSistemaOp = respuesta.Substring(11, 8);
                VersionAplicacion = respuesta.Substring(19, 6);
                VersionKernel = respuesta.Substring(25, 7);
                MarcaTerminal =   respuesta.Substring(32, 1);
                ModeloTerminal = respuesta.Substring(33, 2);

                datosDevice = "00";
            }
            catch (System.ArgumentOutOfRangeException)
            {
                // A reply under 35 characters makes Substring throw; fields parsed before the
                // throw keep their new values.
                datosDevice = "03";
            }
            
            return datosDevice;
        }


    }
}
