/*
 * Defines the sensor kinds and, for each kind, the fixed set of description labels offered for it.
 * SensorMode gives every member a Description attribute with display text.
 * GetDescriptionsBySensorMode builds a new array of labels by switching on the mode. Several modes
 * share identical label lists written out separately in each case, so a change meant for a whole
 * group has to be repeated in every matching case. Every call returns a non-empty array, with
 * "Alarm" first for every mode except Fire.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CyvoVel.Auto_Provisioning
{
    /// <summary>
    /// Holds no state; it only groups the enum and the lookup method, so both are reached through
    /// the SensorEnums name, as in SensorEnums.SensorMode.
    /// </summary>
    public class SensorEnums
    {
        /// <summary>
        /// Members take implicit integer values from their position, BedMat as 0 through
        /// TEMPERATURE as 13. Inserting or reordering members changes the numbers of every member
        /// after the change. The Description text, not the member name, is the readable label.
        /// </summary>
        public enum SensorMode
        {
            //BedMat, CO2, Door, FCU, Fire, Gas, Leak, Panic, PIR, PullCord, Smoke, UFH, Window
            [Description("Bed Mat")]
            BedMat,
            [Description("CO2")]
            CO2,
            [Description("Door")]
            Door,
            [Description("FCU")]
            FCU,
            [Description("Fire")]
            Fire,
            [Description("Gas")]
            Gas,
            [Description("Leak")]
            Leak,
            [Description("Panic")]
            Panic,
            [Description("PIR")]
            PIR,
            [Description("Pull Cord")]
            PullCord,
            [Description("Smoke")]
            Smoke,
            [Description("UFH")]
            UFH,
            [Description("Window")]
            Window,
            /// <summary>
            /// This is the only member named in capitals; its readable label comes from
            /// Description. The switch below has no case for it, so it gets the single-label
            /// default.
            /// </summary>
            [Description("Temperature")]
            TEMPERATURE
        }

        /// <summary>
        /// Returns a fresh array on each call, so a caller may change it without affecting later
        /// calls. Modes without a case of their own, and integers cast to SensorMode that match no
        /// member, get the one-entry default.
        /// </summary>
        public static string[] GetDescriptionsBySensorMode(SensorMode mode)
        {
            // Descriptions
            List<string> Descriptions = new List<string>();
            switch (mode)
            {
                // Smoke lists 19 labels: Alarm, then room names, then Other last. PullCord below
                // repeats the same 19 in the same order.
                case SensorMode.Smoke:
                    Descriptions.Add("Alarm");
                    Descriptions.Add("Hallway");
                    Descriptions.Add("Hallway 2");
                    Descriptions.Add("Kitchen");
                    Descriptions.Add("Dining Room");
                    Descriptions.Add("Living Area");
                    Descriptions.Add("Open Area");
                    Descriptions.Add("Utility");
                    Descriptions.Add("Bathroom");
                    Descriptions.Add("Bathroom 2");
                    Descriptions.Add("Bathroom 3");
                    Descriptions.Add("Bathroom 4");
                    Descriptions.Add("Bedroom 1");
                    Descriptions.Add("Bedroom 2");
                    Descriptions.Add("Bedroom 3");
                    Descriptions.Add("Bedroom 4");
                    Descriptions.Add("Bedroom 5");
                    Descriptions.Add("Bedroom 6");
                    Descriptions.Add("Other");
                    break;
                // Gas and CO2 share these same four labels in the same order, written out twice.
                case SensorMode.Gas:
                    Descriptions.Add("Alarm");
                    Descriptions.Add("Air-Con");
                    Descriptions.Add("CO2");
                    Descriptions.Add("Natural");
                    break;
                case SensorMode.CO2:
                    Descriptions.Add("Alarm");
                    Descriptions.Add("Air-Con");
                    Descriptions.Add("CO2");
                    Descriptions.Add("Natural");
                    break;
                // Fire is the only list without Alarm, so index 0 here is Building rather than
                // Alarm, which matters wherever an entry is picked by position.
                case SensorMode.Fire:
                    Descriptions.Add("Building");
                    Descriptions.Add("Local");
                    Descriptions.Add("Site");
                    break;
                // Identical to the Smoke list; keep the two in step if both kinds should offer the
                // same rooms.
                case SensorMode.PullCord:
                    Descriptions.Add("Alarm");
                    Descriptions.Add("Hallway");
                    Descriptions.Add("Hallway 2");
                    Descriptions.Add("Kitchen");
                    Descriptions.Add("Dining Room");
                    Descriptions.Add("Living Area");
                    Descriptions.Add("Open Area");
                    Descriptions.Add("Utility");
                    Descriptions.Add("Bathroom");
                    Descriptions.Add("Bathroom 2");
                    Descriptions.Add("Bathroom 3");
                    Descriptions.Add("Bathroom 4");
                    Descriptions.Add("Bedroom 1");
                    Descriptions.Add("Bedroom 2");
                    Descriptions.Add("Bedroom 3");
                    Descriptions.Add("Bedroom 4");
                    Descriptions.Add("Bedroom 5");
                    Descriptions.Add("Bedroom 6");
                    Descriptions.Add("Other");
                    break;
                // Window, Panic and Door each give Alarm followed by Area 1 to Area 5, six entries
                // in all.
                case SensorMode.Window:
                    Descriptions.Add("Alarm");
                    Descriptions.Add("Area 1");
                    Descriptions.Add("Area 2");
                    Descriptions.Add("Area 3");
                    Descriptions.Add("Area 4");
                    Descriptions.Add("Area 5");
                    break;
                case SensorMode.Panic:
                    Descriptions.Add("Alarm");
                    Descriptions.Add("Area 1");
                    Descriptions.Add("Area 2");
                    Descriptions.Add("Area 3");
                    Descriptions.Add("Area 4");
                    Descriptions.Add("Area 5");
                    break;
                case SensorMode.Door:
                    Descriptions.Add("Alarm");
                    Descriptions.Add("Area 1");
                    Descriptions.Add("Area 2");
                    Descriptions.Add("Area 3");
                    Descriptions.Add("Area 4");
                    Descriptions.Add("Area 5");
                    break;
                // Leak has the longest list, 74 entries: Alarm, six fixtures for each of five
                // bathrooms and five ensuites, four entries each for kitchen and utility, then
                // five manifolds. For example, Bathroom 1 - Sink is at index 1 and Ensuite 1 -
                // Sink is at index 31.
                case SensorMode.Leak:
                    Descriptions.Add("Alarm");
                    // Each bathroom and ensuite block keeps the same fixture order: Sink, Toilet,
                    // Bath, Shower, Mixer Bath, Mixer Shower.
                    Descriptions.Add("Bathroom 1 - Sink");
                    Descriptions.Add("Bathroom 1 - Toilet");
                    Descriptions.Add("Bathroom 1 - Bath");
                    Descriptions.Add("Bathroom 1 - Shower");
                    Descriptions.Add("Bathroom 1 - Mixer Bath");
                    Descriptions.Add("Bathroom 1 - Mixer Shower");
                    Descriptions.Add("Bathroom 2 - Sink");
                    Descriptions.Add("Bathroom 2 - Toilet");
                    Descriptions.Add("Bathroom 2 - Bath");
                    Descriptions.Add("Bathroom 2 - Shower");
                    Descriptions.Add("Bathroom 2 - Mixer Bath");
                    Descriptions.Add("Bathroom 2 - Mixer Shower");
                    Descriptions.Add("Bathroom 3 - Sink");
                    Descriptions.Add("Bathroom 3 - Toilet");
                    Descriptions.Add("Bathroom 3 - Bath");
                    Descriptions.Add("Bathroom 3 - Shower");
                    Descriptions.Add("Bathroom 3 - Mixer Bath");
                    Descriptions.Add("Bathroom 3 - Mixer Shower");
                    Descriptions.Add("Bathroom 4 - Sink");
                    Descriptions.Add("Bathroom 4 - Toilet");
                    Descriptions.Add("Bathroom 4 - Bath");
                    Descriptions.Add("Bathroom 4 - Shower");
                    Descriptions.Add("Bathroom 4 - Mixer Bath");
                    Descriptions.Add("Bathroom 4 - Mixer Shower");
                    Descriptions.Add("Bathroom 5 - Sink");
                    Descriptions.Add("Bathroom 5 - Toilet");
                    Descriptions.Add("Bathroom 5 - Bath");
                    Descriptions.Add("Bathroom 5 - Shower");
                    Descriptions.Add("Bathroom 5 - Mixer Bath");
                    Descriptions.Add("Bathroom 5 - Mixer Shower");
                    Descriptions.Add("Ensuite 1 - Sink");
                    Descriptions.Add("Ensuite 1 - Toilet");
                    Descriptions.Add("Ensuite 1 - Bath");
                    Descriptions.Add("Ensuite 1 - Shower");
                    Descriptions.Add("Ensuite 1 - Mixer Bath");
                    Descriptions.Add("Ensuite 1 - Mixer Shower");
                    Descriptions.Add("Ensuite 2 - Sink");
                    Descriptions.Add("Ensuite 2 - Toilet");
                    Descriptions.Add("Ensuite 2 - Bath");
                    Descriptions.Add("Ensuite 2 - Shower");
                    Descriptions.Add("Ensuite 2 - Mixer Bath");
                    Descriptions.Add("Ensuite 2 - Mixer Shower");
                    Descriptions.Add("Ensuite 3 - Sink");
                    Descriptions.Add("Ensuite 3 - Toilet");
                    Descriptions.Add("Ensuite 3 - Bath");
                    Descriptions.Add("Ensuite 3 - Shower");
                    Descriptions.Add("Ensuite 3 - Mixer Bath");
                    Descriptions.Add("Ensuite 3 - Mixer Shower");
                    Descriptions.Add("Ensuite 4 - Sink");
                    Descriptions.Add("Ensuite 4 - Toilet");
                    Descriptions.Add("Ensuite 4 - Bath");
                    Descriptions.Add("Ensuite 4 - Shower");
                    Descriptions.Add("Ensuite 4 - Mixer Bath");
                    Descriptions.Add("Ensuite 4 - Mixer Shower");
                    Descriptions.Add("Ensuite 5 - Sink");
                    Descriptions.Add("Ensuite 5 - Toilet");
                    Descriptions.Add("Ensuite 5 - Bath");
                    Descriptions.Add("Ensuite 5 - Shower");
                    Descriptions.Add("Ensuite 5 - Mixer Bath");
                    Descriptions.Add("Ensuite 5 - Mixer Shower");
                    // Kitchen entries start at index 61 and Utility entries at 65. Each group has
                    // Sink, Washing Machine, Dishwasher and Other.
                    Descriptions.Add("Kitchen - Sink");
                    Descriptions.Add("Kitchen - Washing Machine");
                    Descriptions.Add("Kitchen - Dishwasher");
                    Descriptions.Add("Kitchen - Other");
                    Descriptions.Add("Utility - Sink");
                    Descriptions.Add("Utility - Washing Machine");
                    Descriptions.Add("Utility - Dishwasher");
                    Descriptions.Add("Utility - Other");
                    // Manifold 1 to Manifold 5 close the list at indices 69 to 73.
                    Descriptions.Add("Manifold 1");
                    Descriptions.Add("Manifold 2");
                    Descriptions.Add("Manifold 3");
                    Descriptions.Add("Manifold 4");
                    Descriptions.Add("Manifold 5");
                    break;
                // Reached for BedMat, FCU, PIR, UFH and TEMPERATURE, and for any value outside the
                // enum.
                default:
                    Descriptions.Add("Alarm");
                    break;
            }
            // ToArray copies the list's contents into a new array sized to the number of labels
            // added.
            return Descriptions.ToArray();
        }
    }
}
