/*
 * Checks whether a card prefix is one of two fixed exception values held in a private list.
 */
using System.Collections.Generic;

namespace GarviZa.Verifone.Vx820
{
    public class BinesExcepcion
    {
        List<string> bines = new List<string>() { "540138", "540139" };

        public bool binesExcepcion(string bin) {

            bool respuestaConsulta = false;

            // Find returns null when nothing matches, so only an exact, case-sensitive match gives
            // true.
            if(bines.Find( r => r == bin) != null)
            {
                respuestaConsulta = true; 
            }
            return respuestaConsulta;
        }
    }
}
