/*
 * Loads the public and working keys into the PinPad through DetalleDispositivos.Intercambio, using
 * the iPP320 commands when Modelo is 'I' and the Vx820 commands otherwise. The parsed status is
 * stored in the static DetalleDispositivos.estadoCapk or estadoLlaveTrabajo, which Capk and
 * LlaveTrabajo then return. Each load uses its own DetalleDispositivos, whose port is opened by
 * the first Intercambio and closed in finally. Exceptions become a port code from CodigoPuerto.
 */
using System;
using GarviZa.Ingenico.iPP320;
using GarviZa.Trazas;
using GarviZa.Verifone.Vx820;

namespace GarviZa.Generalidades_PinPad
{
    /// <summary>
    /// Carga de llaves en el PinPad. El estatus que responde el PinPad queda para
    /// DetalleDispositivos.Capk y LlaveTrabajo ("00" aceptada).
    /// </summary>
    public class LlavesPinPad
    {
        /* HAY UNA LLAVE DE TRABAJO CARGADA EN EL PINPAD */
        private static bool llaveCargada;

        #region Carga de llaves
        /// <summary>
        /// Llave pública: Vx820 E06 y cierre de la carga con E07; iPP320 KEY.
        /// </summary>
        public static void PublicKey(string __llave)
        {
            DetalleDispositivos d = new DetalleDispositivos();
            try
            {
                string[] r;
                if (DetalleDispositivos.Modelo() == 'I')
                {
                    // p names the command whose answer OtrasRespuestas parses.
                    string p = "KEY";
                    r = d.Intercambio("KEY", Texto(__llave), DetalleDispositivos.TiempoRespuesta);
                    DetalleDispositivos.estadoCapk = new DesgloseMensajeIngenico(r[1], r[0]).OtrasRespuestas(ref p);
                    return;
                }
                r = d.Intercambio("E06", Texto(__llave), DetalleDispositivos.TiempoRespuesta);
                string rsp = r[0];
                DetalleDispositivos.estadoCapk = new DesgloseMensajeVerifone(r[1], 0, false).LlavesPublicas(r[1], ref rsp);
                // E07 is sent only when E06 parsed to "00" and LlavesPublicas set rsp to "E07";
                // the E07 status then overwrites the E06 status.
                if (DetalleDispositivos.estadoCapk == "00" && rsp == "E07")
                {
                    r = d.Intercambio("E07", null, DetalleDispositivos.TiempoRespuesta);
                    DetalleDispositivos.estadoCapk = new DesgloseMensajeVerifone(r[1], 0, false).LlavesPublicas(r[1], ref rsp);
                }
            }
            catch (Exception ex) { DetalleDispositivos.estadoCapk = DetalleDispositivos.CodigoPuerto(ex); }
            finally { d.Cerrar(); }
        }

        /// <summary>
        /// Llave de trabajo: Vx820 E08; iPP320 LWK.
        /// </summary>
        public static void WorkingKey(string __llave)
        {
            DetalleDispositivos d = new DetalleDispositivos();
            try
            {
                string[] r;
                if (DetalleDispositivos.Modelo() == 'I')
                {
                    string p = "LWK";
                    // The iPP320 key does not go as raw text: it travels in DE056 of a MensajeISO
                    // that the LWK builder formats.
                    r = d.Intercambio("LWK", new ConstruirMensajeIngenico().LWK(new MensajeISO() { DE056 = __llave }), DetalleDispositivos.TiempoRespuesta);
                    DetalleDispositivos.estadoLlaveTrabajo = new DesgloseMensajeIngenico(r[1], r[0]).OtrasRespuestas(ref p);
                }
                else
                {
                    r = d.Intercambio("E08", Texto(__llave), DetalleDispositivos.TiempoRespuesta);
                    string rsp = r[0];
                    DetalleDispositivos.estadoLlaveTrabajo = new DesgloseMensajeVerifone(r[1], 0, false).LlavesPublicas(r[1], ref rsp);
                }
            }
            catch (FormatException) { DetalleDispositivos.estadoLlaveTrabajo = "70"; }
            catch (Exception ex) { DetalleDispositivos.estadoLlaveTrabajo = DetalleDispositivos.CodigoPuerto(ex); }
            finally { d.Cerrar(); }
            // This runs after finally, so a failed load also clears the flag: "70" and every
            // CodigoPuerto result ("C7", "C4", "C0", "C8") differ from "00".
            llaveCargada = DetalleDispositivos.estadoLlaveTrabajo == "00";
        }

        /// <summary>
        /// Indica si el PinPad tiene una llave de trabajo cargada.
        /// </summary>
        public static bool Encripcion()
        {
            // Shared by all callers; false until a WorkingKey call gets "00".
            return llaveCargada;
        }
        #endregion

        private static byte[] Texto(string __llave)
        {
            // A null key is sent as an empty string instead of throwing.
            return Utilidades.HexToByteArray(Utilidades.StringToHexa(__llave ?? ""));
        }
    }
}
