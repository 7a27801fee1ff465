/*
 * Defines three enums whose members carry Description attributes holding display text, read
 * through System.ComponentModel.
 */
using System.ComponentModel;

namespace CyvoVel.Auto_Provisioning
{
    /// <summary>
    /// Each value equals the seconds in its description, so casting _45 to int gives 45; the
    /// underscore is there because identifiers cannot start with a digit.
    /// </summary>
    public enum RingTimeOut
    {
        [Description("35 Seconds")] _35 = 35,
        [Description("45 Seconds")] _45 = 45,
        [Description("60 Seconds")] _60 = 60,
        [Description("90 Seconds")] _90 = 90,
        [Description("120 Seconds")] _120 = 120
    }

    /// <summary>
    /// Values are also seconds, from 120 to 1800; the enum's default, 0, matches no member.
    /// </summary>
    public enum CallTimeOut
    {
        [Description("120 Seconds")] _120 = 120,
        [Description("300 Seconds")] _300 = 300,
        [Description("600 Seconds")] _600 = 600,
        [Description("1200 Seconds")] _1200 = 1200,
        [Description("1800 Seconds")] _1800 = 1800
    }

    /// <summary>
    /// Values are implicit, so Master is 0 and each SlaveN equals N, which also makes Master the
    /// default.
    /// </summary>
    public enum DeviceNumber
    {
        [Description("Main Device")] Master,
        [Description("Auxiliary Device 1")] Slave1,
        [Description("Auxiliary Device 2")] Slave2,
        [Description("Auxiliary Device 3")] Slave3,
        [Description("Auxiliary Device 4")] Slave4,
        [Description("Auxiliary Device 5")] Slave5,
        [Description("Auxiliary Device 6")] Slave6,
        [Description("Auxiliary Device 7")] Slave7,
        [Description("Auxiliary Device 8")] Slave8,
        [Description("Auxiliary Device 9")] Slave9
    }
}
