using CyvoVel.Auto_Provisioning;

namespace CyvoVel
{
    /// <summary>
    /// Program-wide values: the provisioning project being edited and the upgrade transfer settings.
    /// </summary>
    public static class GlobalVariables
    {
        /// <summary>
        /// The open provisioning project; never null, replaced when a file is opened.
        /// </summary>
        public static ProvisionList ProvisionListItems { get; set; } = new ProvisionList();

        public static int MaxPacketSize { get; set; } = 65535;

        public static int TimeDelayBetweenPackets { get; set; } = 2;

        public static int TimeDelayBetweenAck { get; set; } = 2000;
    }
}
