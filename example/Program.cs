using System;
using System.Data;
using System.IO;
using System.Linq;

namespace ZX.Data.View.Example
{
    /// <summary>
    /// Prints what SaveHelper reads from a .zxsav: the map, the entities and the events. It works
    /// on a temp copy, so the given file is never changed.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string copy = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".zxsav");
            // Expects the save path as the first argument; the random temp name keeps the copy
            // from clashing with an existing file.
            File.Copy(args[0], copy);
            try
            {
                SaveHelper save = new SaveHelper(copy);
                save.Read();
                MapInfo map = save.GetMapInfo();

                // Gives rows by columns for any 2-D layer, such as "4x4".
                Func<Array, string> size = layer => $"{layer.GetLength(0)}x{layer.GetLength(1)}";
                Console.WriteLine($"Map: {map.NCells} cells a side");
                Console.WriteLine($"Layers: terrain {size(map.LayerTerrain)}, objects {size(map.LayerObjects)}, roads {size(map.LayerRoads)}, " +
                    $"zombies {size(map.LayerZombies)}, resources {size(map.TerrainResourceType)}");
                Console.WriteLine($"Oil sources: {map.OilSource.Count}");
                foreach (var oil in map.OilSource)
                    Console.WriteLine($"  at {save.GetPropertyValue(oil, "Position")}");
                Console.WriteLine($"Command center cell: {map.CommandCenterCell}");

                Console.WriteLine($"Entities: {map.EntitySource.Count}");
                foreach (EntityInfo entity in map.EntitySource)
                    Console.WriteLine($"  {entity.Key} {entity.Name} {entity.Rect}");

                // Prints the column names first, then one line per event row.
                DataTable events = save.ConvertToEventData(map.EventList);
                Console.WriteLine($"Events: {events.Rows.Count}");
                Console.WriteLine(string.Join(" | ", events.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow row in events.Rows)
                    Console.WriteLine(string.Join(" | ", row.ItemArray));
            }
            finally
            {
                // Runs even when reading fails, so no temp copy is left behind.
                File.Delete(copy);
            }
        }
    }
}
