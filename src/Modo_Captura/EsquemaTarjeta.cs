/*
 * Classifies a card into a product name and a credit or debit type. It does this either by
 * matching the chip application identifier against a fixed list or by finding the six-digit BIN
 * inside a fixed table of inclusive ranges. A third lookup copies per-product version and action
 * strings by product name. Each call rebuilds its table and writes the result into the instance it
 * runs on, so a caller creates an EsquemaTarjeta, calls one method, then reads Producto, Tipo,
 * Existe or the action strings. IdentificadorTarjeta and IdentificadorEmisor both overwrite
 * Producto and Tipo, so on one instance the later call wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarviZa.Modo_Captura
{
    /*CLASE QUE IDENTIFICA EL TIPO DE TARJETA*/
    /*CONTIENE EL IDENTIFICADOR DE LA TARJETA SEGÚN EL EMISOR*/
    class EsquemaTarjeta
    {
        /// <summary>
        /// Starts false; IdentificadorTarjeta sets it true on every call, and IdentificadorEmisor
        /// only ever sets it false.
        /// </summary>
        internal bool Existe;
        /// <summary>
        /// Application identifier held by rows of the IdentificadorTarjeta table; it is tested as a
        /// substring of the card's value.
        /// </summary>
        private string Identificador { get; set; }
        internal string Producto { get; set; }
        internal string Tipo { get; set; }

        /// <summary>
        /// Inclusive bounds of a BIN range in the IdentificadorEmisor table; both end values belong
        /// to the range.
        /// </summary>
        private long serieInicial { get; set; }
        private long serieFinal { get; set; }
        /// <summary>
        /// VersionApl and the three T strings below have private setters and are written only by
        /// AccionTerminal; they stay null until a call finds a row.
        /// </summary>
        public string VersionApl { get; private set; }
        internal string Tdefault { get; private set; }
        internal string Tdenial { get; private set; }
        internal string Tonline { get; private set; }

        /// <summary>
        /// Every table identifier contained in the last AID passed to IdentificadorTarjeta, in
        /// table order; empty when none match.
        /// </summary>
        internal string[] ciclos { get; set; }    
        
        /// <summary>
        /// These defaults hold before any lookup runs; table rows also pass through here before
        /// their initializers overwrite Producto and Tipo.
        /// </summary>
        internal EsquemaTarjeta()
        {
            Producto = "DESCONOCIDO";
            Tipo = "CREDITO";
            Existe = false;
        }

        /*INDENTIFICACION POR EL CAMPO(5F573) AID*/
        internal void IdentificadorTarjeta(string idAplicacion)
        {
            // Order matters: Find returns the first row whose identifier occurs in the card AID,
            // and the shorter base identifiers sit before their longer variants. For
            // A000000003101002 the first VISA row, A0000000031010, wins, and ciclos lists both
            // identifiers.
            List<EsquemaTarjeta> esquemaDetarjetas = new List<EsquemaTarjeta>() // Identificadores por Esquema
            {
                new EsquemaTarjeta(){Identificador = "A0000000031010",Producto="VISA",Tipo="CREDITO"},
                new EsquemaTarjeta(){Identificador = "A000000003101002",Producto="VISA",Tipo="CREDITO"},
                new EsquemaTarjeta(){Identificador = "A000000003101004",Producto="VISA",Tipo="CREDITO"},
                new EsquemaTarjeta(){Identificador = "A000000003101005",Producto="VISA",Tipo="CREDITO"},
                new EsquemaTarjeta(){Identificador = "A000000003101009",Producto="VISA",Tipo="CREDITO"},// AGREGADO
                new EsquemaTarjeta(){Identificador = "A0000000032010",Producto="VISA ELECTRON",Tipo="CREDITO"}, 
                new EsquemaTarjeta(){Identificador = "A0000000041010",Producto="MASTERCARD",Tipo="CREDITO"},
                new EsquemaTarjeta(){Identificador = "A000000004101001",Producto="MASTERCARD",Tipo="CREDITO"},// AGREGADO
                new EsquemaTarjeta(){Identificador = "A000000004101002",Producto="MASTERCARD",Tipo="CREDITO"},// AGREGADO
                new EsquemaTarjeta(){Identificador = "A0000000043060",Producto="MAESTRO",Tipo="DEBITO"},
                new EsquemaTarjeta(){Identificador = "A0000000049999",Producto="MASTERCARD",Tipo="CREDITO"},
                new EsquemaTarjeta(){Identificador = "A0000000050001",Producto="MASTERCARD",Tipo="CREDITO"},
                new EsquemaTarjeta(){Identificador = "A00000002501",Producto="AMEX",Tipo="CREDITO"},
                new EsquemaTarjeta(){Identificador = "A000000025010801",Producto="AMEX",Tipo="CREDITO"}, // AGREGADO
                new EsquemaTarjeta(){Identificador = "A000000025010402",Producto="AMEX",Tipo="CREDITO"}, // AGREGADO

                new EsquemaTarjeta(){Identificador = "A0000001544442",Producto="BANRICOMPRAS",Tipo="DEBITO"},
                new EsquemaTarjeta(){Identificador = "A0000006581010",Producto="MIRC",Tipo="CREDITO"},
                new EsquemaTarjeta(){Identificador = "A0000006582010",Producto="MIRD",Tipo="DEBITO"},
                new EsquemaTarjeta(){Identificador = "A0000002771010",Producto="INTERAC",Tipo="DEBITO"},
                new EsquemaTarjeta(){Identificador = "A0000001523010",Producto="DINERS CLUB",Tipo="CREDITO"} // AGREGADO

            };

            // Matches when the card AID contains the table AID, so a card AID with a suffix not
            // listed, such as "A0000000031010FF", matches the first VISA entry.
            EsquemaTarjeta _Dato_rango = esquemaDetarjetas.Find(r => idAplicacion.Contains(r.Identificador));

            /*AID o ADF permitidos o adicionales*/
            ciclos = esquemaDetarjetas.Where(r => idAplicacion.Contains(r.Identificador)).Select(r => r.Identificador).ToArray();

            // Existe ends true on both branches, so after this method it never marks a card as
            // unknown; an AID matching no row is reported as MAESTRO debit.
            if (_Dato_rango != null)
            {
                Producto = _Dato_rango.Producto;
                Tipo = _Dato_rango.Tipo;
                Existe = true;
            }
            else
            {
                Producto = "MAESTRO"; // MAESTRO QUE ES EL DEFAULT
                Tipo = "DEBITO";
                Existe = true;
            }
        }

        /*INDENTIFICACION POR EL CAMPO(5A) PAN del chip*/
        internal void IdentificadorEmisor(int __bin)
        {
            // Ranges ascend, but there are gaps such as 200000 to 219999, 220500 to 222099 and
            // 700000 to 824399, and BINs there fall to the not-found branch.
            List<EsquemaTarjeta> esquemaDetarjetas = new List<EsquemaTarjeta>()
            {
                new EsquemaTarjeta(){serieInicial=100000,serieFinal=199999,Producto="UATP",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=220000,serieFinal=220499,Producto="MIRD",Tipo="DEBITO"},
                new EsquemaTarjeta(){serieInicial=222100,serieFinal=272099,Producto="MASTERCARD",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=300000,serieFinal=305999,Producto="DINERS CLUB",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=309000,serieFinal=309999,Producto="DINERS CLUB",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=340000,serieFinal=349999,Producto="AMEX",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=360000,serieFinal=369999,Producto="DINERS CLUB",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=370000,serieFinal=379999,Producto="AMEX",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=380000,serieFinal=399999,Producto="DINERS CLUB",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=400000,serieFinal=402599,Producto="VISA",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=402600,serieFinal=402699,Producto="VISA ELECTRON",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=402700,serieFinal=417499,Producto="VISA",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=417500,serieFinal=417599,Producto="VISA ELECTRON",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=417600,serieFinal=422168,Producto="VISA",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=422169,serieFinal=422169,Producto="VISA ELECTRON",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=422170,serieFinal=440499,Producto="VISA",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=440500,serieFinal=440599,Producto="VISA ELECTRON",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=440600,serieFinal=450799,Producto="VISA",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=450800,serieFinal=450899,Producto="VISA ELECTRON",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=450900,serieFinal=484399,Producto="VISA",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=484400,serieFinal=484499,Producto="VISA ELECTRON",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=484500,serieFinal=491299,Producto="VISA",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=491300,serieFinal=491399,Producto="VISA ELECTRON",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=491400,serieFinal=491699,Producto="VISA",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=491700,serieFinal=491799,Producto="VISA ELECTRON",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=491800,serieFinal=499999,Producto="VISA",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=500000,serieFinal=509999,Producto="MAESTRO",Tipo="DEBITO"},
                new EsquemaTarjeta(){serieInicial=510000,serieFinal=559999,Producto="MASTERCARD",Tipo="CREDITO"},
                new EsquemaTarjeta(){serieInicial=560000,serieFinal=699999,Producto="MAESTRO",Tipo="DEBITO"},
                new EsquemaTarjeta(){serieInicial=824400,serieFinal=824499,Producto="PRIVADA",Tipo="CREDITO"}
            };

            // The first row with serieInicial <= BIN <= serieFinal wins. A BIN of 402650 lands in
            // 402600-402699 and gives VISA ELECTRON, and 422169 is a one-value range of its own. A
            // BIN outside every row, or a value with fewer than six digits such as 12345, finds
            // nothing.
            EsquemaTarjeta _Dato_rango = esquemaDetarjetas.Find(e => e.serieInicial <= __bin && e.serieFinal >= __bin);

            // A fresh instance therefore still reports Existe false after a successful range
            // match.
            if (_Dato_rango != null)
            {
                this.Producto = _Dato_rango.Producto;
                this.Tipo = _Dato_rango.Tipo;
            }
            else
            {
                // Unlike IdentificadorTarjeta, there is no default scheme here: callers see N/A
                // for both values.
                Producto = "N/A";
                Tipo = "N/A";
                Existe = false;
            }
        }

       /*OPCIONES PARA EL CAMPO(91)POS ENTRY MODE*/
        internal void AccionTerminal(string idAplicacion)
        {
            List<EsquemaTarjeta> opcionesTransaccion = new List<EsquemaTarjeta>()
            {
                new EsquemaTarjeta(){Producto = "VISA",VersionApl ="008C",Tdenial="0100000000",Tonline ="D84000F800",Tdefault ="D84000A800"},
                new EsquemaTarjeta(){Producto = "VISA ELECTRON",VersionApl ="008C",Tdenial="0100000000",Tonline ="D84000F800",Tdefault ="D84000A800"}, 
                new EsquemaTarjeta(){Producto = "VISA DEBITO",VersionApl ="008C",Tdenial="0010000000",Tonline ="D84004F800",Tdefault ="D84000A800"}, 
                new EsquemaTarjeta(){Producto = "MASTERCARD",VersionApl ="0002",Tdenial="0400000000",Tonline ="FC5080A000",Tdefault ="FC50ACF800"},
                new EsquemaTarjeta(){Producto = "MAESTRO",VersionApl ="0002",Tdenial="0400000000",Tonline ="FC50ACF800",Tdefault ="FC50ACA000"},
                new EsquemaTarjeta(){Producto = "AMEX",VersionApl ="0001",Tdenial="0100000000",Tonline ="D84000F800",Tdefault ="D84000A800"},
                new EsquemaTarjeta(){Producto = "BANRICOMPRAS",VersionApl ="0001",Tdenial="0100000000",Tonline ="D84000F800",Tdefault ="D84000A800"},
                new EsquemaTarjeta(){Producto = "MIRC",VersionApl ="0001",Tdenial="0100000000",Tonline ="D84000F800",Tdefault ="D84000A800"},
                new EsquemaTarjeta(){Producto = "MIRD",VersionApl ="0001",Tdenial="0100000000",Tonline ="D84000F800",Tdefault ="D84000A800"},
                new EsquemaTarjeta(){Producto = "INTERAC",VersionApl ="0001",Tdenial="0100000000",Tonline ="D84000F800",Tdefault ="D84000A800"}, // CAMBIO AL 11/03/2019
                new EsquemaTarjeta(){Producto = "DINERS CLUB",VersionApl ="0001",Tdenial="0100000000",Tonline ="D84000F800",Tdefault ="D84000A800"} // CAMBIO AL 11/03/2019
            };
            // The test runs the other way from IdentificadorTarjeta: the row's product name must
            // contain the argument, and the first such row wins. VISA selects the VISA row,
            // ELECTRON selects VISA ELECTRON, and DEBITO selects VISA DEBITO. An empty string
            // matches the VISA row, and a null argument makes Contains throw
            // ArgumentNullException.
            EsquemaTarjeta _Datos_transaccion = opcionesTransaccion.Find(r => r.Producto.Contains(idAplicacion));
            // With no matching row, the four action fields keep their previous values, which are
            // null on a fresh instance.
            if (_Datos_transaccion != null)
            {
                this.VersionApl = _Datos_transaccion.VersionApl;
                this.Tdefault = _Datos_transaccion.Tdefault;
                this.Tdenial = _Datos_transaccion.Tdenial;
                this.Tonline = _Datos_transaccion.Tonline;
            }

        }

    }
}
