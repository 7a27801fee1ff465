/*
 * Defines five user levels with implicit values from NoUser (0) to Soltedex (4).
 */
namespace CyvoVel
{
    public enum AuthUser
    {
        NoUser,
        Installer,
        AdvInstaller,
        SoltedexEngineer,
        Soltedex
    }
}
