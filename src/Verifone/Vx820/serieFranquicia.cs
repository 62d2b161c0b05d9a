/*
 * Plain data holder pairing a numeric start and end series with a card type and description.
 */
namespace GarviZa.Verifone.Vx820
{
    public class serieFranquicia
    {
        public long serieInicial { get; set; }
        public long serieFinal { get; set; }
        public string tipoTarjeta { get; set; }
        public string Descripcion { get; set; }

    }
}
