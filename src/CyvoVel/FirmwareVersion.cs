using System;

namespace CyvoVel
{
    /// <summary>
    /// What a firmware image's version.xml says of it.
    /// </summary>
    public class FirmwareVersion
    {
        public Version FileVersion { get; set; }

        public DateTime? BuildDate { get; set; }

        /// <summary>
        /// True for an image laid out under firmware/soltedex rather than firmware/dnake.
        /// </summary>
        public bool IsSoltedex { get; set; }
    }
}
