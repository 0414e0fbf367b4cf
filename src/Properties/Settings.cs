/*
 * Typed access to the per-user application settings. Each property reads and writes the base
 * class's indexer under its own name, and its attribute gives the default as text, which is
 * converted to the property's type. Values set at runtime stay in memory until Save is called, and
 * saved values go to the user's configuration file.
 */
namespace garvafen.Properties
{
    using System.Configuration;

    /// <summary>
    /// The user's settings, saved per user; OtaServer is the update server's address,
    /// downloadVCUri the BYOM driver's.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialized. Default returns this one instance every time.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The default empty string means no name until the user sets one.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string displayedname
        {
            // The indexer returns object, so each getter casts it to the property's declared type.
            get { return (string)this["displayedname"]; }
            set { this["displayedname"] = value; }
        }

        /// <summary>
        /// Defaults written as "False" are converted to the bool false.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool autoproject
        {
            get { return (bool)this["autoproject"]; }
            set { this["autoproject"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool muteaudio
        {
            get { return (bool)this["muteaudio"]; }
            set { this["muteaudio"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool closetotray
        {
            get { return (bool)this["closetotray"]; }
            set { this["closetotray"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool startup_audio_status
        {
            get { return (bool)this["startup_audio_status"]; }
            set { this["startup_audio_status"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool enableVirtualSpeaker
        {
            get { return (bool)this["enableVirtualSpeaker"]; }
            set { this["enableVirtualSpeaker"] = value; }
        }

        /// <summary>
        /// OTAManager resolves "version" against this value, so a trailing slash decides whether
        /// the last path segment is kept. Tests overwrite it in memory to point at a local
        /// listener.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("https://download.product.example/ota/")]
        public string OtaServer
        {
            get { return (string)this["OtaServer"]; }
            set { this["OtaServer"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("https://download.product.example/APPandDriver/Windows+BYOM+Driver.exe")]
        public string downloadVCUri
        {
            get { return (string)this["downloadVCUri"]; }
            set { this["downloadVCUri"] = value; }
        }
    }
}
