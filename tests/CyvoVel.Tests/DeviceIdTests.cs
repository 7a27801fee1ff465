using ObviFen;
using Xunit;
using static ObviFen.DnakeHeartbeat;

namespace CyvoVel.Tests
{
    public class DeviceIdTests
    {
        [Fact]
        public void IdDigitsGiveKindAndPlacement()
        {
            Device global = new Device { ID = 12345 };
            // Five digits make a global panel: 12345 gives site 1 and index 2345.
            Assert.Equal((DeviceType.EntryPanel, PanelType.Global, 1, 2345), (global.Type, global.PanelMode.Value, global.Site.Value, global.DeviceIndex.Value));

            Device screen = new Device { ID = 1020304 };
            // Seven digits make a smart screen: 1020304 gives site 1, building 02, floor 03, room
            // 04.
            Assert.Equal((DeviceType.SmartScreen, 1, 2, 3, 4), (screen.Type, screen.Site.Value, screen.Building.Value, screen.Floor.Value, screen.Room.Value));
            Assert.Null(screen.PanelMode);

            Device building = new Device { ID = 1029905 };
            // 1029905 has 99 where the floor would be. It gives a building panel with index 5 and
            // no floor or room.
            Assert.Equal((DeviceType.EntryPanel, PanelType.Building, 1, 2, 5), (building.Type, building.PanelMode.Value, building.Site.Value, building.Building.Value, building.DeviceIndex.Value));
            Assert.Null(building.Floor);
            Assert.Null(building.Room);

            Device local = new Device { ID = 11234010203 };
            // Eleven digits give 1 | 1234 | 01 | 02 | 03, that is index 1, site 1234, building 1,
            // floor 2, room 3.
            Assert.Equal((DeviceType.EntryPanel, PanelType.Local, 1, 1234, 1, 2, 3), (local.Type, local.PanelMode.Value, local.DeviceIndex.Value, local.Site.Value, local.Building.Value, local.Floor.Value, local.Room.Value));

            // Ten digits: a local panel with no index digits before the site.
            Device noIndex = new Device { ID = 1234010203 };
            Assert.Equal((DeviceType.EntryPanel, PanelType.Local, 1234, 1, 2, 3), (noIndex.Type, noIndex.PanelMode.Value, noIndex.Site.Value, noIndex.Building.Value, noIndex.Floor.Value, noIndex.Room.Value));
            Assert.Null(noIndex.DeviceIndex);

            Device unknown = new Device { ID = 123456 };
            // Six digits fit no layout, so the type is Unknown and no field is set.
            Assert.Equal(DeviceType.Unknown, unknown.Type);
            Assert.Null(unknown.Site);
        }
    }
}
