using System;

namespace TemplateObjet
{
    /// <summary>
    /// Nom lisible d'un système d'exploitation.
    /// </summary>
    public static class VersionOs
    {
        /// <summary>
        /// Windows versions by their number ("Windows 10" for 10.0 and later builds below 22000,
        /// "Windows 11" from build 22000); other systems by their platform and version string.
        /// </summary>
        public static string NameOs(OperatingSystem os)
        {
            if (os.Platform != PlatformID.Win32NT)
                return os.VersionString;
            var v = os.Version;
            switch (v.Major * 10 + v.Minor)
            {
                case 50: return "Windows 2000";
                case 51:
                case 52: return "Windows XP";
                case 60: return "Windows Vista";
                case 61: return "Windows 7";
                case 62: return "Windows 8";
                case 63: return "Windows 8.1";
                case 100: return v.Build >= 22000 ? "Windows 11" : "Windows 10";
                default: return os.VersionString;
            }
        }
    }
}
