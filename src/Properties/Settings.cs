/*
 * Keeps the library's runtime configuration in a .NET ApplicationSettingsBase object that all
 * callers reach through one shared instance. Each property reads and writes the base indexer under
 * its own name. The attribute text is converted to the property's type the first time the property
 * is read, so "False" gives false, "60" gives 60 and "V" gives the char 'V'. Every setting is
 * application-scoped, so an assignment changes only the value held in memory by this process, and
 * Save does not write it back to the config file.
 */
using System.Configuration;

namespace GarviZa.Properties
{
    /// <summary>
    /// Configuración de la librería: lectura EMV, parámetros del PinPad iPP320, puerto serial,
    /// modelo del PinPad y dirección de la pasarela. Cada valor puede cambiarse en tiempo de
    /// ejecución (Settings.Default.Puerto = "COM3").
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized makes the base indexer lock on each read and write, so several threads can
        /// use Default at once. The static initializer runs once, so every caller shares this
        /// object and sees any value another caller assigns.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        #region Conexion
        /* PUERTO SERIAL DEL PINPAD */
        [ApplicationScopedSetting, DefaultSettingValue("/tmp/pinpad")]
        public string Puerto { get { return (string)this["Puerto"]; } set { this["Puerto"] = value; } }

        /* MODELO DEL PINPAD: 'V' VX820, 'I' IPP320 */
        [ApplicationScopedSetting, DefaultSettingValue("V")]
        public char Modelo { get { return (char)this["Modelo"]; } set { this["Modelo"] = value; } }

        /* DIRECCION DE LA PASARELA DE PAGO */
        [ApplicationScopedSetting, DefaultSettingValue("https://api.solvatia.com/pos")]
        public string Pasarela { get { return (string)this["Pasarela"]; } set { this["Pasarela"] = value; } }
        #endregion

        #region Lectura
        /// <summary>
        /// The indexer key must match the property name exactly, because the base class registers
        /// each setting under its property name. A key that matches no setting makes the indexer
        /// throw SettingsPropertyNotFoundException, and this applies to every property here.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool ActivarTrazas { get { return (bool)this["ActivarTrazas"]; } set { this["ActivarTrazas"] = value; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool Fallback { get { return (bool)this["Fallback"]; } set { this["Fallback"] = value; } }

        /// <summary>
        /// Of the four flags in this region, this is the only one whose default is true.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("True")]
        public bool flagDetalle { get { return (bool)this["flagDetalle"]; } set { this["flagDetalle"] = value; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool Solicitud_CargaPk { get { return (bool)this["Solicitud_CargaPk"]; } set { this["Solicitud_CargaPk"] = value; } }

        /// <summary>
        /// The value is held as text rather than as a number. The caller gets back exactly the
        /// string "0" or whatever string was assigned later, and nothing here parses it.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public string ModoLecura { get { return (string)this["ModoLecura"]; } set { this["ModoLecura"] = value; } }

        [ApplicationScopedSetting, DefaultSettingValue("1")]
        public string DispositivoLectura { get { return (string)this["DispositivoLectura"]; } set { this["DispositivoLectura"] = value; } }

        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public string TipoTransaccionEMV { get { return (string)this["TipoTransaccionEMV"]; } set { this["TipoTransaccionEMV"] = value; } }
        #endregion

        #region Configuracion iPP320
        /// <summary>
        /// The value is kept as the two-character text "00" rather than an int, so its leading zero
        /// is preserved when read.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("00")]
        public string DebugControl { get { return (string)this["DebugControl"]; } set { this["DebugControl"] = value; } }

        [ApplicationScopedSetting, DefaultSettingValue("00")]
        public string ForzarEnLinea { get { return (string)this["ForzarEnLinea"]; } set { this["ForzarEnLinea"] = value; } }

        /* SEGUNDOS */
        [ApplicationScopedSetting, DefaultSettingValue("30")]
        public int TimeoutFallback { get { return (int)this["TimeoutFallback"]; } set { this["TimeoutFallback"] = value; } }

        [ApplicationScopedSetting, DefaultSettingValue("60")]
        public int TimeoutWaitInsertCard { get { return (int)this["TimeoutWaitInsertCard"]; } set { this["TimeoutWaitInsertCard"] = value; } }

        [ApplicationScopedSetting, DefaultSettingValue("60")]
        public int TimeoutToCapture { get { return (int)this["TimeoutToCapture"]; } set { this["TimeoutToCapture"] = value; } }

        /// <summary>
        /// Target defaults to 20 and MaxTarget to 80, but nothing here ties the two together.
        /// Assigning one leaves the other unchanged.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("20")]
        public int Target { get { return (int)this["Target"]; } set { this["Target"] = value; } }

        [ApplicationScopedSetting, DefaultSettingValue("80")]
        public int MaxTarget { get { return (int)this["MaxTarget"]; } set { this["MaxTarget"] = value; } }

        /* BITS DE OPCIONES: "0" O "1" */
        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public string Op1b0 { get { return (string)this["Op1b0"]; } set { this["Op1b0"] = value; } }
        /// <summary>
        /// Each bit is a separate string property, so assigning one never changes another. By
        /// default only Op1b5, Op2b1 and OpVb1 are "1", and all the other bits are "0".
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public string Op1b1 { get { return (string)this["Op1b1"]; } set { this["Op1b1"] = value; } }
        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public string Op1b2 { get { return (string)this["Op1b2"]; } set { this["Op1b2"] = value; } }
        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public string Op1b3 { get { return (string)this["Op1b3"]; } set { this["Op1b3"] = value; } }
        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public string Op1b4 { get { return (string)this["Op1b4"]; } set { this["Op1b4"] = value; } }
        [ApplicationScopedSetting, DefaultSettingValue("1")]
        public string Op1b5 { get { return (string)this["Op1b5"]; } set { this["Op1b5"] = value; } }
        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public string Op1b6 { get { return (string)this["Op1b6"]; } set { this["Op1b6"] = value; } }
        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public string Op1b7 { get { return (string)this["Op1b7"]; } set { this["Op1b7"] = value; } }
        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public string Op2b0 { get { return (string)this["Op2b0"]; } set { this["Op2b0"] = value; } }
        [ApplicationScopedSetting, DefaultSettingValue("1")]
        public string Op2b1 { get { return (string)this["Op2b1"]; } set { this["Op2b1"] = value; } }
        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public string OpVb0 { get { return (string)this["OpVb0"]; } set { this["OpVb0"] = value; } }
        [ApplicationScopedSetting, DefaultSettingValue("1")]
        public string OpVb1 { get { return (string)this["OpVb1"]; } set { this["OpVb1"] = value; } }
        #endregion
    }
}
