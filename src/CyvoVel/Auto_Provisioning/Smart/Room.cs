/*
 * Holds one zone's settings: a name, an index, a fixed random id, a room type and a default flag.
 * Every setter raises PropertyChanged with its property's name. Parse builds a Room from JSON and
 * copies only the keys whose JSON type matches. Any other field keeps its default, including the
 * UniqueID drawn when the Room was created.
 */
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
namespace CyvoVel.Auto_Provisioning.Smart {

	public class Room: INotifyPropertyChanged {
		/// <summary>
		/// Numeric values don't follow declaration order. Parse reads ZoneType as a number and
		/// casts it, so a stored room maps by value. Changing a value would silently change the
		/// type of saved rooms.
		/// </summary>
		public enum ZoneDescription {
			//This basically defines what each room is and what 'type' it is.

			[Description("Living Room")]
		    [EnumMember(Value = "living_room")]
		    LivingRoom = 0,

			[Description("Dining Room")]
            [EnumMember(Value = "dining_room")]
		    DiningRoom = 1,

			[Description("Lounge")]
            [EnumMember(Value = "lounge")]
		    Lounge = 7,

            [Description("Large Bedroom")]
            [EnumMember(Value = "large_bedroom")]
			LargeBedroom = 8,

	        [Description("Bedroom")]
            [EnumMember(Value = "bedroom")]
		    Bedroom = 2,

		    [Description("Bathroom")]
            [EnumMember(Value = "bathroom")]
		    Bathroom = 5,

		    [Description("En-Suite")]
            [EnumMember(Value = "en-suite")]
		    Ensuite = 9,

		    [Description("Study")]
            [EnumMember(Value = "study")]
		    Study = 3,

		    [Description("Kitchen")]
            [EnumMember(Value = "kitchen")]
		    Kitchen = 4,

		    [Description("Hallway")]
            [EnumMember(Value = "hallway")]
		    Hallway = 6,

			[Description("Exterior")]
            [EnumMember(Value = "exterior")]
		    Exterior = 10,

		    [Description("Garden")]
            [EnumMember(Value = "garden")]
			Garden = 11,

		    [Description("Utility")]
            [EnumMember(Value = "utility")]
		    Utility = 12,

		    [Description("Play Room")]
            [EnumMember(Value = "playroom")]
		    PlayRoom = 13,

		    [Description("Staircase")]
            [EnumMember(Value = "staircase")]
		    Staircase = 14
	    }

		private ZoneDescription _zoneType;
		private int _zoneID = 0;

		// Name of the room
		public string Description {
			get{ return _description; }
			set{ _description = value; OnChanged("Description"); }
		}

		// Index number of the zone
		public int ZoneID {
			get{ return _zoneID; }
			set{ _zoneID = value; OnChanged("ZoneID"); }
		}

		// Unique Identifier used to repair links between different entity types - never changes even if the ZoneID is moved.
		public int UniqueID {
			get{ return _uniqueID; }
			// The setter is private, so only code in this class, namely Parse, can replace the
			// generated id.
			private set{ _uniqueID = value; OnChanged("UniqueID"); }
		}

		// The type of room this is, given to the apps to customise icons
		public ZoneDescription ZoneType {
			get{ return _zoneType; }
			set{ _zoneType = value; OnChanged("ZoneType"); }
		}

		// If true, the devices in this zone receive the global 'all off' message. Lights, heating and camera zones.
		public bool DefaultZone {
			get { return _defaultZone; }
			set{ _defaultZone = value; OnChanged("DefaultZone"); }
		}

		#region Local Variables
		internal const int MAX_ROOMS = 32;

		private string _description = string.Empty;
		/// <summary>
		/// The initializer runs for each new Room, so every instance, including one made by Parse,
		/// starts with a fresh id.
		/// </summary>
		private int _uniqueID = GenerateUniqueId();
		private bool _defaultZone = false;
		#endregion Local Variables

		/// <summary>
		/// Keeps the first four of the GUID's sixteen bytes as an Int32, so the result may be
		/// negative or zero.
		/// </summary>
		private static Int32 GenerateUniqueId() {

			Guid id = Guid.NewGuid();
			byte[] bytes = id.ToByteArray();

			// get first 32 bits
			return BitConverter.ToInt32(bytes, 0);
		}

		#region Constructor Functions
		public static Room Parse(string json) {

			Room output = new Room();
			JObject obj = JObject.Parse(json);
			if (obj != null) {
				JToken token_Description = obj["Description"];
				// A key that is missing or has another JSON type, such as "ZoneID": "3", is
				// skipped without error and the default is kept.
				if (token_Description != null && token_Description.Type == JTokenType.String) {
					output.Description = (string)token_Description;
				}

				JToken token_ZoneID = obj["ZoneID"];
				if (token_ZoneID != null && token_ZoneID.Type == JTokenType.Integer) {
					output.ZoneID = (int)token_ZoneID;
				}

				JToken token_UniqueID = obj["UniqueID"];
				if (token_UniqueID != null && token_UniqueID.Type == JTokenType.Integer) {
					// Setting the property raises PropertyChanged, but output was just created
					// here, so it has no subscribers yet.
					output.UniqueID = (int)token_UniqueID;
				}

				JToken token_ZoneType = obj["ZoneType"];
				if (token_ZoneType != null && token_ZoneType.Type == JTokenType.Integer) {
					// The cast does no range check. For example, 15 becomes a ZoneDescription that
					// matches no named member.
					output.ZoneType = (ZoneDescription)(int)token_ZoneType;
				}

				JToken token_DefaultZone = obj["DefaultZone"];
				if (token_DefaultZone != null && token_DefaultZone.Type == JTokenType.Boolean) {
					output.DefaultZone = (bool)token_DefaultZone;
				}

			}

			return output;
		}
		#endregion Constructor Functions

		#region Property Changed Notifiers
		public event PropertyChangedEventHandler PropertyChanged;
		internal void OnChanged(string prop) {
			// Without subscribers this does nothing. The string passed in must match the
			// property's name for listeners to match it.
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(prop)); 
			}
		}
		#endregion Property Changed Notifiers
	}
}
