namespace watchdog2.Properties
{
    /// <summary>
    /// Application settings, read from PriveNia.exe.config; the defaults below apply where the file
    /// names no value. The URLs are placeholders on a reserved example domain.
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [System.Configuration.ApplicationScopedSetting]
        [System.Configuration.DefaultSettingValue("https://update.example.com/version.json")]
        public string NETDataUpdateURLVersion
        {
            get { return (string)this["NETDataUpdateURLVersion"]; }
        }

        [System.Configuration.ApplicationScopedSetting]
        [System.Configuration.DefaultSettingValue("https://update2.example.com/version.json")]
        public string NETDataUpdateURLVersion2
        {
            get { return (string)this["NETDataUpdateURLVersion2"]; }
        }

        [System.Configuration.ApplicationScopedSetting]
        [System.Configuration.DefaultSettingValue("https://update.example.com/packages/")]
        public string NETDataUpdateURLPackage
        {
            get { return (string)this["NETDataUpdateURLPackage"]; }
        }

        [System.Configuration.ApplicationScopedSetting]
        [System.Configuration.DefaultSettingValue("https://update2.example.com/packages/")]
        public string NETDataUpdateURLPackage2
        {
            get { return (string)this["NETDataUpdateURLPackage2"]; }
        }

        [System.Configuration.ApplicationScopedSetting]
        [System.Configuration.DefaultSettingValue("privenia_")]
        public string NETDataUpdateURLPartPackage
        {
            get { return (string)this["NETDataUpdateURLPartPackage"]; }
        }

        [System.Configuration.ApplicationScopedSetting]
        [System.Configuration.DefaultSettingValue(".pkg")]
        public string NETDataUpdateURLPackageExt
        {
            get { return (string)this["NETDataUpdateURLPackageExt"]; }
        }

        /// <summary>
        /// RSA public key (XML form) that signs update packages; empty means nothing verifies.
        /// </summary>
        [System.Configuration.ApplicationScopedSetting]
        [System.Configuration.DefaultSettingValue("")]
        public string NETDataUpdatePublicKey
        {
            get { return (string)this["NETDataUpdatePublicKey"]; }
        }

        /// <summary>
        /// The language server's list; language files lie beside it, in a folder per group.
        /// </summary>
        [System.Configuration.ApplicationScopedSetting]
        [System.Configuration.DefaultSettingValue("https://lang.example.com/languages.json")]
        public string NETDataLanguageURL
        {
            get { return (string)this["NETDataLanguageURL"]; }
        }

        [System.Configuration.ApplicationScopedSetting]
        [System.Configuration.DefaultSettingValue("lang")]
        public string MultiLanguageFolder
        {
            get { return (string)this["MultiLanguageFolder"]; }
        }
    }
}
