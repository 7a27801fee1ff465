/*
 * Holds local settings for two device kinds. Screens get elevator, SIP and intercom groups plus a
 * provision ID and profile number, and doors get panel SIP and intercom groups. Constructors
 * create every group, so none starts null.
 */
namespace CyvoVel.Auto_Provisioning
{
	public class ScreenLocalSettings : LocalSettings
	{

		string _provisionID = "";
		int _configurationProfileId = 0;
		public ElevatorSettings Elevator { get; set; }
		public SipSettings SIP { get; set; }
		public ScreenIntercomSettings Intercom { get; set; }

		public ScreenLocalSettings()
		{
			Intercom = new ScreenIntercomSettings();
			Elevator = new ElevatorSettings();
			SIP = new SipSettings();
		}
		/// <summary>
		/// Uppercased on both set and get, so "ab12" reads back as "AB12"; each set then calls
		/// OnChanged with the property name.
		/// </summary>
		public string ProvisionID
		{
			get
			{
				return _provisionID.ToUpper();

			}
			set
			{
				_provisionID = value.ToUpper();
				OnChanged(nameof(ProvisionID));
			}
		}
		public int ConfigurationProfileID
		{
			get
			{
				return _configurationProfileId;

			}
			set
			{
				_configurationProfileId = value;
				OnChanged(nameof(ConfigurationProfileID));
			}
		}
	}

	public class DoorLocalSettings : LocalSettings
	{
		public PanelSipSettings SIP { get; set; }
		public PanelIntercomSettings Intercom { get; set; }

		public DoorLocalSettings()
		{
			Intercom = new PanelIntercomSettings();
			SIP = new PanelSipSettings();
		}
	}
}
