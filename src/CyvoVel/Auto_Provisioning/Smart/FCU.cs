/*
 * Gathers the FCU settings for one screen into an object that ConvertToJson turns into nested
 * JSON. The second constructor starts from the global provisioning settings and lets a matching
 * deployment profile replace them. It then takes the profile name and gateway from the
 * configuration and the provision ID from the screen. Only thermostats that carry an FCU ID are
 * listed.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace CyvoVel.Auto_Provisioning.Smart
{
    public class FCU
    {
        public bool Enabled { get; set; }
        public string DeploymentProfile { get; set; }
        public string ServerIP { get; set; }
        public string ControllerIP { get; set; }
        public string SmartProfile { get; set; }
        public string ProvisionID { get; set; }
        public string GatewayIP { get; set; }

        public List<ThermostatFcu> Thermostats { get; set; }

        public FCU()
        {
            Thermostats = new List<ThermostatFcu>();
        }

        /// <summary>
        /// Reads GlobalVariables.ProvisionListItems and its GlobalSettings, so both must be filled
        /// before this is called.
        /// </summary>
        public FCU(ScreenLocalSettings screen, ConfigurationSettings config)
        {
            Enabled = GlobalVariables.ProvisionListItems.GlobalSettings.EnableFcuControl;
            DeploymentProfile = GlobalVariables.ProvisionListItems.GlobalSettings.Description;
            ServerIP = GlobalVariables.ProvisionListItems.GlobalSettings.FcuServerIP;
            ControllerIP = GlobalVariables.ProvisionListItems.GlobalSettings.FcuControllerIP;

            // A DeploymentProfileID of 0, or one that no profile in the list has, keeps the global
            // values. Otherwise all four values come from the matching profile.
            if (screen.DeploymentProfileID != 0 && GlobalVariables.ProvisionListItems.DeploymentProfile.Exists(x => x.DeploymentProfileID == screen.DeploymentProfileID))
            {
                // If several profiles share the ID, Find returns the first of them.
                var settings = GlobalVariables.ProvisionListItems.DeploymentProfile.Find(x => x.DeploymentProfileID == screen.DeploymentProfileID);
                DeploymentProfile = settings.Description;
                ServerIP = settings.FcuServerIP;
                ControllerIP = settings.FcuControllerIP;
                Enabled = settings.EnableFcuControl;
            }

            SmartProfile = config.Description;
            ProvisionID = screen.ProvisionID;
            GatewayIP = config.FcuGatewayIP;

            Thermostats = new List<ThermostatFcu>();
            foreach (var thermostat in config.Thermostats)
            {
                // A thermostat whose FcuId is null is left out, so this list can be shorter than
                // config.Thermostats, or empty.
                if (thermostat.FcuId != null)
                {
                    Thermostats.Add(new ThermostatFcu()
                    {
                        FcuID = thermostat.FcuId,
                        ThermostatDeviceID = thermostat.DeviceID
                    });
                }
            }
        }

        public static string ConvertToJson(FCU fcu)
        {
            // Enabled is not written. The three deployment values sit at the top level, and the
            // screen-specific values sit under Value.
            var obj = new
            {
                DeploymentProfile = fcu.DeploymentProfile,
                ServerIP = fcu.ServerIP,
                ControllerIP = fcu.ControllerIP,
                Value = new
                {
                    SmartProfile = fcu.SmartProfile,
                    ProvisionID = fcu.ProvisionID,
                    GatewayIP = fcu.GatewayIP,
                    Thermostats = from thermostat in fcu.Thermostats
                                  select new
                                  {
                                      // Each thermostat becomes an object in a JSON array. A null
                                      // FcuID is written as null, because the default serializer
                                      // settings keep nulls.
                                      ThermostatDeviceID = thermostat.ThermostatDeviceID,
                                      FcuID = thermostat.FcuID
                                  }
                }
            };

            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Pairs a thermostat's device ID with its FCU ID. FcuID is nullable like Thermostat.FcuId,
        /// but the configuration constructor only adds entries that have a value.
        /// </summary>
        public class ThermostatFcu
        {
            public int ThermostatDeviceID { get; set; }
            public int? FcuID { get; set; }
        }
    }
}
