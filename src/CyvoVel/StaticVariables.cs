using System.ComponentModel;

namespace CyvoVel
{
    /// <summary>
    /// Values fixed for the program's run.
    /// </summary>
    public static class StaticVariables
    {
        /// <summary>
        /// The signed-in role; NoUser until the sign-in answers.
        /// </summary>
        public static AuthUser UserLogin { get; set; }

        /// <summary>
        /// True inside the designer, where no window or network search may start.
        /// </summary>
        public static bool DesignTime
        {
            get
            {
                return (LicenseManager.UsageMode == LicenseUsageMode.Designtime);
            }
        }
    }
}
