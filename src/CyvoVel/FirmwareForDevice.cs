/*
 * Names two firmware targets: Screen, the default at 0, and Door at 1.
 */
namespace CyvoVel
{
    public enum FirmwareForDevice
    {
        Screen,
        Door
    }
}
