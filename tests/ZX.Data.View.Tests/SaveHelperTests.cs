using DXVision.Serialization.Core;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace ZX.Data.View.Tests
{
    /// <summary>
    /// SaveHelper's jobs, each on a temp copy of sample/Sample.zxsav.
    /// </summary>
    public class SaveHelperTests : IDisposable
    {
        private const string MapDrawer = @"\LevelState\CurrentGeneratedLevel\Data\Extension\MapDrawer";
        /// <summary>
        /// Every copy made by Open, deleted with its .zxcheck in Dispose.
        /// </summary>
        private readonly List<string> _copies = new List<string>();

        private SaveHelper Open()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".zxsav");
            // The sample is read from the test output folder, so it must be copied there on build.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Sample.zxsav"), path);
            _copies.Add(path);
            SaveHelper save = new SaveHelper(path);
            save.Read();
            return save;
        }

        /// <summary>
        /// A fresh helper reads the saved file back, so the checks see what was written rather than
        /// the state held in memory.
        /// </summary>
        private static SaveHelper SaveAndReopen(SaveHelper save)
        {
            save.Save();
            SaveHelper again = new SaveHelper(save.FilePath);
            again.Read();
            return again;
        }

        public void Dispose()
        {
            foreach (string path in _copies)
            {
                File.Delete(path);
                // Save writes a .zxcheck next to the save. File.Delete does not throw for a
                // missing file, so tests that never save still clean up.
                File.Delete(Path.ChangeExtension(path, ".zxcheck"));
            }
        }

        [Fact]
        public void Read_FillsTheRootAndReachesValuesByPath()
        {
            SaveHelper save = Open();

            Assert.Equal("Root", save.RootProperty.Name);
            Assert.Equal(4, save.GetPropertyValue(MapDrawer + @"\NCells"));
        }

        [Fact]
        public void Save_KeepsTheChangeAndTheInfoEntryAndWritesTheChecksum()
        {
            SaveHelper save = Open();
            save.SetPropertyValue((ComplexProperty)save.GetProperty(MapDrawer), "NCells", 6);

            SaveHelper again = SaveAndReopen(save);

            Assert.Equal(6, again.GetPropertyValue(MapDrawer + @"\NCells"));
            using (ZipFile zip = new ZipFile(save.FilePath))
                Assert.Contains(zip.Entries, entry => entry.FileName == "Info");
            // The checksum is the sum of every byte of the .zxsav, times 158, wrapping at 32 bits
            // and written as decimal text. Bytes summing to 1000 give "158000".
            uint sum = 0U;
            foreach (byte value in File.ReadAllBytes(save.FilePath))
                sum += value;
            Assert.Equal(unchecked(sum * 158U).ToString(), File.ReadAllText(Path.ChangeExtension(save.FilePath, ".zxcheck")));
        }

        [Fact]
        public void GetProperty_WalksDictionariesCollectionsAndNames()
        {
            SaveHelper save = Open();

            Assert.Equal(new SizeF(2, 1), save.GetPropertyValue(@"\LevelState\LevelEntities\1\Size"));
            // There is no leading backslash here, and the path still resolves from the root.
            Assert.Equal("The infected are coming", save.GetPropertyValue(@"LevelState\LevelEvents\0\Message"));
            Assert.Null(save.GetProperty(@"\LevelState\Missing\Cells"));
            // A container has no value of its own, so this gives null.
            Assert.Null(save.GetPropertyValue(@"\LevelState\LevelEvents"));
            Assert.Equal("DictionaryProperty", save.GetPropertyType(save.GetProperty(@"\LevelState\LevelEntities")));
            Assert.Equal("CollectionProperty", save.GetPropertyType(save.GetProperty(@"\LevelState\LevelEvents")));
            Assert.Equal("ComplexProperty", save.GetPropertyType(save.GetProperty(@"\LevelState")));
            // A field saved as null stays a NullProperty, not a SimpleProperty holding null.
            Assert.Equal("NullProperty", save.GetPropertyType(save.GetProperty(@"\LevelState\LevelEvents\0\EntityType3")));
            Assert.Equal("SimpleProperty", save.GetPropertyType(save.GetProperty(@"\LevelState\CurrentCommandCenterCell")));
        }

        [Fact]
        public void GetChildDataTable_ListsChildrenAndLeavesContainersOutWhenEditing()
        {
            SaveHelper save = Open();
            Property levelState = save.GetProperty(@"\LevelState");

            DataTable view = save.GetChildDataTable(levelState);
            DataTable edit = save.GetChildDataTable(levelState, true);

            Assert.Equal(new[] { "LevelEntities", "SerTerrainResourceCells", "CurrentCommandCenterCell", "LevelEvents", "CurrentGeneratedLevel" },
                view.Rows.Cast<DataRow>().Select(row => (string)row["Name"]));
            // The LevelEvents row shows its item count as text.
            Assert.Equal("2", view.Rows[3]["Value"]);
            // With editing on, the dictionary, the collection and the complex child are left out.
            Assert.Equal(new[] { "SerTerrainResourceCells", "CurrentCommandCenterCell" }, edit.Rows.Cast<DataRow>().Select(row => (string)row["Name"]));
            Assert.Null(save.GetChildDataTable(save.GetProperty(MapDrawer + @"\NCells")));
        }

        [Fact]
        public void GetMapInfo_ReadsLayersOilCommandCenterEventsAndEntities()
        {
            MapInfo map = Open().GetMapInfo();

            Assert.Equal(4, map.NCells);
            // [1,2] and [2,1] hold different values, so swapping the indices fails these checks.
            Assert.Equal(3U, (uint)map.LayerTerrain[1, 2]);
            Assert.Equal(1U, (uint)map.LayerTerrain[2, 1]);
            Assert.Equal(2U, (uint)map.LayerObjects[0, 3]);
            Assert.Equal(1U, (uint)map.LayerRoads[2, 1]);
            Assert.Equal(4U, (uint)map.LayerZombies[3, 3]);
            Assert.Equal(0U, (uint)map.LayerZombies[2, 1]);
            Assert.Equal(1, map.TerrainResourceType[2, 2]);
            Assert.Equal(501, map.OilSource.Single().Properties.OfType<SimpleProperty>().Single(p => p.Name == "ID").Value);
            Assert.Equal(new Point(2, 2), map.CommandCenterCell);
            Assert.Equal(2, map.EventList.Count);
            Assert.Equal(2, map.EntitySource.Count);
        }

        [Fact]
        public void GetEventList_ReadsEventsAndConvertToEventDataShowsUnitGroupsAsText()
        {
            SaveHelper save = Open();

            DataTable data = save.ConvertToEventData(save.GetEventList());

            DataRow first = data.Rows[0];
            // A null unit group shows as an empty string. Only the first 14 columns are compared.
            Assert.Equal(new object[] { 0, 48, 24, 3, 8, "The infected are coming", false, false, 1.5f, 3f, "N & E", "ZombieWeakA (10,20)", "ZombieWorkerA (2,4)", "" },
                first.ItemArray.Take(14));
            Assert.Equal(1, data.Rows[1]["Index"]);
        }

        [Fact]
        public void Update_WritesCellsAndEventsBackByItsRules()
        {
            SaveHelper save = Open();
            MapInfo map = save.GetMapInfo();
            // A raw value that no test reads before; Update has to write it back into the layer.
            map.LayerTerrain[0, 1] = (ZXMapLayerTerrainType)7U;
            EventInfo single = map.EventList[0];
            single.MaxRepetitions = 1;
            single.StartTimeH = 50;
            single.TimeToNotifyInAdvanceH = 10;

            save.Update(map);
            SaveHelper again = SaveAndReopen(save);
            MapInfo saved = again.GetMapInfo();

            Assert.Equal(7U, (uint)saved.LayerTerrain[0, 1]);
            Assert.Equal(3U, (uint)saved.LayerTerrain[1, 2]);
            Assert.Equal(0, again.GetPropertyValue(@"\LevelState\LevelEvents\0\RepeatTimeH"));
            Assert.Equal(false, again.GetPropertyValue(@"\LevelState\LevelEvents\0\Repeteable"));
            Assert.Equal(40, again.GetPropertyValue(@"\LevelState\LevelEvents\0\StartNotifyTimeH"));
            // IDs are rewritten from 1, in list order.
            Assert.Equal(new object[] { 1, 2 }, new[] { 0, 1 }.Select(i => again.GetPropertyValue($@"\LevelState\LevelEvents\{i}\ID")));
            Assert.Equal("ZombieWeakA (10,20)", saved.EventList[0].EntityType1.ToString());
            Assert.Equal("N & S & E & W", saved.EventList[1].Generators);
        }

        [Fact]
        public void Entities_AreListedAndSnappedToTheGridWhenMoved()
        {
            SaveHelper save = Open();
            List<EntityInfo> entities = save.GetLevelEntitiesList();

            Assert.Equal(new[] { "CommandCenter", "Tent" }, entities.Select(e => e.Name));
            Assert.Equal(new RectangleF(1, 1, 3, 3), entities[0].Rect);
            Assert.Equal(new RectangleF(0, 0, 2, 1), entities[1].Rect);

            // Positions are centres: each coordinate is floored, then a half is added where that
            // side of the size is odd. For 7.8 and 6.2, the 3x3 centre gives 7.5 and 6.5, and the
            // 2x1 tent gives 7 and 6.5.
            save.SetComplexPropertyPoint(entities[0].Property, new PointF(7.8f, 6.2f));
            save.SetComplexPropertyPoint(entities[1].Property, new PointF(7.8f, 6.2f));
            SaveHelper again = SaveAndReopen(save);

            Assert.Equal(new PointF(7.5f, 6.5f), again.GetPropertyValue(@"\LevelState\LevelEntities\0\Position"));
            Assert.Equal(new PointF(7f, 6.5f), again.GetPropertyValue(@"\LevelState\LevelEntities\1\Position"));
        }

        [Fact]
        public void Edits_FillNullPropertiesAndCloneWithANewId()
        {
            SaveHelper save = Open();
            ComplexProperty evt = (ComplexProperty)save.GetProperty(@"\LevelState\LevelEvents\0");

            // EntityType3 starts as a NullProperty; setting it by name gives it a value.
            save.SetPropertyValue(evt, "EntityType3", "ZombieVenomA (1,2)");
            ComplexProperty clone = save.ComplexPropertyClone(evt);

            Assert.Equal("ZombieVenomA (1,2)", save.GetPropertyValue(@"\LevelState\LevelEvents\0\EntityType3"));
            // The clone must not keep the source's ID.
            Assert.NotEqual(7001, save.GetPropertyValue(clone, "ID"));
            Assert.Equal("The infected are coming", save.GetPropertyValue(clone, "Message"));
            // The clone shares unchanged child properties with the source, so an edit to one shows
            // in the other.
            Assert.Same(evt.Properties.Single(p => p.Name == "EntityType4"), clone.Properties.Single(p => p.Name == "EntityType4"));
        }
    }
}
