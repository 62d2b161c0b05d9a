/*
 * Reports whether a code lies outside a fixed list of six codes: true when absent, including null,
 * false on an exact, case-sensitive match.
 */
using System.Collections.Generic;

namespace GarviZa.Verifone.Vx820
{
    public class TipoOperacion
    {
        List<string> EDC = new List<string>{"Z1","Z2","Z3","Z8","V11","DSP"};

        public bool tipoOperacion(string codigo) {

           
            if(EDC.Find(r => r.Equals(codigo)) == null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
