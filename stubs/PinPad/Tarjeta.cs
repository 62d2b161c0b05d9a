// Stand-in pin pad (Vx820 / iPP320 modes), a device that cannot be had here: answers the library's serial frames from the card it holds. Knows nothing of the library beyond the frames.
namespace PinPad
{
    #region Tarjeta
    // La tarjeta que el pin pad tiene (insertada si Chip, deslizada si no).
    public class Tarjeta
    {
        public bool Chip;
        public string Pan = "4761739001010119";
        public string Vence = "3012";            // YYMM
        public string Servicio = "201";          // 3 digitos
        public string Aid = "A0000000031010";    // hex
        public string Pin = "1234";              // 4 a 6 digitos
        public string Nombre = "PEREZ/JUAN";
    }
    #endregion
}
