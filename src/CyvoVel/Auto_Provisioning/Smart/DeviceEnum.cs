/*
 * Lists four device kinds with implicit values, Light at 0 through Sensor at 3.
 */
namespace CyvoVel.Auto_Provisioning.Smart
{
    public enum DeviceEnum
    {
        Light,
        Thermostat,
        Blind,
        Sensor
    }
}
