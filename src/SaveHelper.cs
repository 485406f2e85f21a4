using DXVision;
using DXVision.Serialization;
using DXVision.Serialization.Advanced;
using DXVision.Serialization.Advanced.Serializing;
using DXVision.Serialization.Advanced.Xml;
using DXVision.Serialization.Core;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace ZX.Data.View
{
    public class SaveHelper
    {
        internal static DefaultXmlReader reader;
        internal static DefaultXmlWriter writer;
        private static ISimpleValueConverter valueConverter;

        public string FilePath;

        private XmlPropertySerializer _serializer;
        private XmlPropertyDeserializer _deserializer;

        public ComplexProperty RootProperty;

        /// <summary>
        /// Builds one reader and writer shared by all instances. When the settings leave a
        /// converter null, the library default is created in its place.
        /// </summary>
        static SaveHelper()
        {
            SharpSerializerXmlSettings settings = new SharpSerializerXmlSettings();
            // Init writer
            ISimpleValueConverter simpleValueConverter = settings.AdvancedSettings.SimpleValueConverter;
            if (simpleValueConverter == null)
                simpleValueConverter = new SimpleValueConverter(settings.Culture);
            valueConverter = simpleValueConverter;
            // The output is indented and has no XML declaration.
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings()
            {
                Encoding = settings.Encoding,
                Indent = true,
                OmitXmlDeclaration = true
            };
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings()
            {
                IgnoreComments = true,
                IgnoreWhitespace = true
            };
            ITypeNameConverter typeNameConverter = settings.AdvancedSettings.TypeNameConverter;
            if (typeNameConverter == null)
                typeNameConverter = new TypeNameConverter(settings.IncludeAssemblyVersionInTypeName, settings.IncludeCultureInTypeName, settings.IncludePublicKeyTokenInTypeName);
            reader = new DefaultXmlReader(typeNameConverter, valueConverter, xmlReaderSettings);
            writer = new DefaultXmlWriter(typeNameConverter, valueConverter, xmlWriterSettings);
        }

        public SaveHelper(string filePath)
        {
            FilePath = filePath;

            _serializer = new XmlPropertySerializer(writer);
            _deserializer = new XmlPropertyDeserializer(reader);
        }

        public void Read()
        {
            using (MemoryStream ms = new MemoryStream())
            using (ZipFile zip = new ZipFile(FilePath))
            {
                // Throws NullReferenceException when the archive has no "Data" entry.
                zip.Entries.FirstOrDefault(ent => ent.FileName == "Data").Extract(ms);
                // Extract leaves the position at the end, so rewind the stream before
                // deserializing.
                ms.Seek(0, SeekOrigin.Begin);
                RootProperty =  (ComplexProperty)Deserializer(ms);
            }
        }

        public void Save()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                Serializer(ms, RootProperty);

                // Rewind the stream after serializing so the new entry is read from the first byte
                // rather than from the end.
                ms.Seek(0, SeekOrigin.Begin);

                using (ZipFile zip = new ZipFile(FilePath))
                {
                    ZipEntry zipEntry = zip.Entries.FirstOrDefault(ent => ent.FileName == "Data");
                    // The old "Data" entry is removed before the new one is added, because an
                    // archive cannot hold two entries with the same name.
                    zip.RemoveEntry(zipEntry);
                    // DotNetZip reads the stream when zip.Save runs, not here. That is why ms
                    // stays open until the zip is saved.
                    zip.AddEntry("Data", ms);
                    zip.Save();
                }

                // The checksum is taken over the archive as it is on disk, so it must run after
                // zip.Save. Writing the archive again after this point would make the checksum
                // file stale.
                uint sum = 0U;
                foreach (byte value in File.ReadAllBytes(FilePath))
                    sum += value;
                // The factor 157 plus one more sum makes this sum * 158, and uint arithmetic wraps
                // modulo 2^32. For example, bytes summing to 10 give 1580.
                uint number = (sum * 157U) + sum;

                File.WriteAllText(Path.ChangeExtension(FilePath, ".zxcheck"), number.ToString());
            }
        }

        public object Deserializer(Stream stm)
        {
            TestCore testCore = new TestCore();
            // A new deserializer is opened for each call and closed after the tree is read.
            testCore._deserializer.Open(stm);
            ComplexProperty result = (ComplexProperty)testCore.Deserialize();
            testCore._deserializer.Close();
            return result;
        }

        public void Serializer(Stream stm, Property p)
        {
            TestCore testCore = new TestCore();
            testCore._serializer.Open(stm);
            testCore.Serialize(p);
            testCore._serializer.Close();
        }

        /// <summary>
        /// 获取属性类型名
        /// </summary>
        public string GetPropertyType(Property property)
        {
            if (property is SimpleProperty)
            {
                return nameof(SimpleProperty);
            }
            else if (property is CollectionProperty)
            {
                return nameof(CollectionProperty);
            }
            else if (property is SingleDimensionalArrayProperty)
            {
                return nameof(SingleDimensionalArrayProperty);
            }
            else if (property is NullProperty)
            {
                return nameof(NullProperty);
            }
            else if (property is DictionaryProperty)
            {
                return nameof(DictionaryProperty);
            }
            else if (property is MultiDimensionalArrayProperty)
            {
                return nameof(MultiDimensionalArrayProperty);
            }
            else if (property is ComplexProperty)
            {
                return nameof(ComplexProperty);
            }

            return "Unknow";
        }

        /// <summary>
        /// 通过路径字符串查询对应的属性
        /// </summary>
        public Property GetProperty(string propertyPath = "")
        {
            Property rp = RootProperty;

            if (string.IsNullOrWhiteSpace(propertyPath))
                return rp;

            // Empty segments are dropped, so a leading backslash is allowed. For example,
            // "\LevelState\LevelEvents\0" reaches the first event.
            var ts = propertyPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < ts.Length; i++)
            {
                var item = ts[i];
                // Dictionary and collection segments are positional indices. A segment that does
                // not parse as an int leaves the current node unchanged, and an index out of range
                // throws.
                if (rp is DictionaryProperty)
                {
                    if (int.TryParse(item, out int index))
                    {
                        rp = ((DictionaryProperty)rp).Items[index].Value;
                    }
                }
                else if (rp is CollectionProperty)
                {
                    if (int.TryParse(item, out int index))
                    {
                        rp = ((CollectionProperty)rp).Items[index];
                    }
                }
                else if (rp is ComplexProperty)
                {
                    // Yields null when no child has this name. On the next segment null matches no
                    // branch, so the walk stops and returns null.
                    rp = ((ComplexProperty)rp).Properties.FirstOrDefault(a => a.Name == item);
                }
                else
                {
                    // A leaf or array node ends the walk, and any remaining segments are ignored.
                    break;
                }
            }

            return rp;
        }

        /// <summary>
        /// 通过路径字符串获取属性值
        /// </summary>
        public object GetPropertyValue(string propertyPath)
        {
            var p = GetProperty(propertyPath);
            if (p != null)
            {
                // Only simple values are returned; containers and missing paths give null.
                if (p is SimpleProperty)
                {
                    return ((SimpleProperty)p).Value;
                }
            }

            return null;
        }

        /// <summary>
        /// 获取一个集合属性内的子节点
        /// </summary>
        /// <param name="property">集合属性</param>
        public DataTable GetChildDataTable(Property property, bool isCanEdit = false)
        {
            DataTable dt = new DataTable();
            dt.TableName = property.Name;
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Property", typeof(string));
            dt.Columns.Add("Type", typeof(string));
            dt.Columns.Add("Value", typeof(string));

            Action<DataTable, string, Property, string> AddNewRow = new Action<DataTable, string, Property, string>((_dt, _name, _property, _value) =>
              {
                  if (_property is SimpleProperty)
                  {
                      dt.Rows.Add(_name, GetPropertyType(_property), _property.Type, ((SimpleProperty)_property).Value);
                      return;
                  }

                  if (_property is NullProperty)
                  {
                      dt.Rows.Add(_name, GetPropertyType(_property), _property.Type, _value);
                      return;
                  }

                  // In edit mode only simple and null children produce rows; containers are left
                  // out.
                  if (_property is DictionaryProperty && !isCanEdit)
                  {
                      dt.Rows.Add(_name, GetPropertyType(_property), _property.Type, ((DictionaryProperty)_property).Items.Count);
                  }
                  else if (_property is CollectionProperty && !isCanEdit)
                  {
                      dt.Rows.Add(_name, GetPropertyType(_property), _property.Type, ((CollectionProperty)_property).Items.Count);
                  }
                  else if (!isCanEdit)
                  {
                      dt.Rows.Add(_name, GetPropertyType(_property), _property.Type, _value);
                  }
              });

            if (property is DictionaryProperty)
            {
                int i = 0;
                foreach (var item in ((DictionaryProperty)property).Items)
                {
                    // Dictionary rows are named by position, and the key is passed as the value
                    // shown for null entries.
                    AddNewRow(dt, $"{i++}", item.Value, $"{item.Key}");
                }

                return dt;
            }
            if (property is CollectionProperty)
            {
                int i = 0;
                foreach (var item in ((CollectionProperty)property).Items)
                {
                    AddNewRow(dt, $"{i++}", item, "");
                }
                return dt;
            }
            if (property is SingleDimensionalArrayProperty)
            {
                int i = 0;
                foreach (var item in ((SingleDimensionalArrayProperty)property).Items)
                {
                    AddNewRow(dt, $"{i++}", item, "");
                }
                return dt;
            }
            if (property is ComplexProperty)
            {
                var p = (ComplexProperty)property;
                foreach (var item in p.Properties)
                {
                    AddNewRow(dt, item.Name, item, "");
                }
                return dt;
            }

            // Returned for any property that has no child list, such as a simple value.
            return null;
        }

        /// <summary>
        /// 生成地图数据对象
        /// </summary>
        public MapInfo GetMapInfo()
        {
            int w, h;
            byte[] bytes;

            MapInfo map = new MapInfo();
            // int.Parse throws if NCells is missing, because the interpolated string is then
            // empty.
            map.NCells = int.Parse($"{GetPropertyValue("\\LevelState\\CurrentGeneratedLevel\\Data\\Extension\\MapDrawer\\NCells")}");

            // A cell string has the form "width|height|base64". The limit of 3 keeps everything
            // after the second bar as the payload. If width or height fails to parse, it stays 0
            // and the layer becomes empty.
            string[] ts = (GetPropertyValue("\\LevelState\\CurrentGeneratedLevel\\Data\\Extension\\MapDrawer\\LayerTerrain\\Cells") as string).Split(new[] { '|' }, 3);
            int.TryParse(ts[0], out w);
            int.TryParse(ts[1], out h);
            bytes = Convert.FromBase64String(ts[2]);
            map.LayerTerrain = new ZXMapLayerTerrainType[w, h];
            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    // Each cell is 4 bytes read in platform byte order, h cells to a row. With h = 3,
                    // cell [1,2] starts at byte 1*12 + 8 = 20.
                    map.LayerTerrain[i, j] = (ZXMapLayerTerrainType)BitConverter.ToUInt32(bytes, i * 4 * h + j * 4);
                }
            }

            ts = (GetPropertyValue("\\LevelState\\CurrentGeneratedLevel\\Data\\Extension\\MapDrawer\\LayerObjects\\Cells") as string).Split(new[] { '|' }, 3);
            int.TryParse(ts[0], out w);
            int.TryParse(ts[1], out h);
            bytes = Convert.FromBase64String(ts[2]);
            map.LayerObjects = new ZXMapLayerObjectType[w, h];
            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    map.LayerObjects[i, j] = (ZXMapLayerObjectType)BitConverter.ToUInt32(bytes, i * 4 * h + j * 4);
                }
            }

            ts = (GetPropertyValue("\\LevelState\\CurrentGeneratedLevel\\Data\\Extension\\MapDrawer\\LayerRoads\\Cells") as string).Split(new[] { '|' }, 3);
            int.TryParse(ts[0], out w);
            int.TryParse(ts[1], out h);
            bytes = Convert.FromBase64String(ts[2]);
            map.LayerRoads = new ZXMapLayerRoad[w, h];
            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    map.LayerRoads[i, j] = (ZXMapLayerRoad)BitConverter.ToUInt32(bytes, i * 4 * h + j * 4);
                }
            }

            ts = (GetPropertyValue("\\LevelState\\CurrentGeneratedLevel\\Data\\Extension\\MapDrawer\\LayerZombies\\Cells") as string).Split(new[] { '|' }, 3);
            int.TryParse(ts[0], out w);
            int.TryParse(ts[1], out h);
            bytes = Convert.FromBase64String(ts[2]);
            map.LayerZombies = new ZXMapLayerZombies[w, h];
            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    map.LayerZombies[i, j] = (ZXMapLayerZombies)BitConverter.ToUInt32(bytes, i * 4 * h + j * 4);
                }
            }

            ts = (GetPropertyValue("\\LevelState\\SerTerrainResourceCells") as string).Split(new[] { '|' }, 3);
            int.TryParse(ts[0], out w);
            int.TryParse(ts[1], out h);
            bytes = Convert.FromBase64String(ts[2]);
            map.TerrainResourceType = new int[w, h];
            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    map.TerrainResourceType[i, j] = (int)BitConverter.ToUInt32(bytes, i * 4 * h + j * 4);
                }
            }

            CollectionProperty ExtraEntities = GetProperty("\\LevelState\\CurrentGeneratedLevel\\Data\\Extension\\MapDrawer\\ExtraEntities") as CollectionProperty;
            map.OilSource = new List<ComplexProperty>();
            foreach (Property item in ExtraEntities.Items)
            {
                // The type is matched by the "oType" value, including the assembly part of the
                // name.
                if (item is ComplexProperty && GetOriginalType(item as ComplexProperty) == "ZX.Entities.OilSource, TheyAreBillions")
                {
                    map.OilSource.Add(item as ComplexProperty);
                }
            }
            // At least one oil source must exist, or indexing [0] throws.
            map.OilSourceTemplete = ComplexPropertyClone(map.OilSource[0]);

            map.EntitySource = GetLevelEntitiesList();
            // Unboxing requires the stored value to be a Point.
            map.CommandCenterCell = (Point)GetPropertyValue("\\LevelState\\CurrentCommandCenterCell");
            map.EventList = GetEventList();

            return map;
        }

        private string GetOriginalType(ComplexProperty p)
        {
            // A stored "oType" value takes precedence over the property's own CLR type.
            if ((p.Properties.FirstOrDefault(a => a.Name == "oType")) is SimpleProperty sp)
            {
                return string.Format("{0}", sp.Value);
            }
            return p.Type.FullName;
        }

        /// <summary>
        /// Builds a shallow copy: each simple child becomes a new SimpleProperty, and "ID" gets a
        /// random value instead of the copied one.
        /// </summary>
        public ComplexProperty ComplexPropertyClone(ComplexProperty p)
        {
            ComplexProperty rp = new ComplexProperty(p.Name, p.Type);
            foreach (var item in p.Properties)
            {
                if (item is SimpleProperty)
                {
                    if (item.Name != "ID")
                        rp.Properties.Add(new SimpleProperty(item.Name, item.Type) { Value = ((SimpleProperty)item).Value });
                    else//Id特殊处理
                        rp.Properties.Add(new SimpleProperty(item.Name, item.Type) { Value = new Random().Next() });
                }
                else
                {
                    // Non-simple children are added by reference, not copied, so edits below this
                    // level also change the source property.
                    rp.Properties.Add(item);
                }
            }

            return rp;
        }

        public RectangleF GetComplexPropertyRectangle(ComplexProperty p)
        {
            if ((p.Properties.FirstOrDefault(a => a.Name == "Position")) is SimpleProperty sp1
                && (p.Properties.FirstOrDefault(a => a.Name == "Size")) is SimpleProperty sp2)
            {
                // Position is the center, so shifting by half the size gives the top-left. For
                // example, center (10,10) with size (3,2) gives a rectangle at (8.5,9).
                RectangleF rectangle = new RectangleF((PointF)sp1.Value, (SizeF)sp2.Value);
                rectangle.Offset(-rectangle.Width / 2, -rectangle.Height / 2);
                return rectangle;
            }

            // Returned when either Position or Size is missing or is not a simple property.
            return RectangleF.Empty;
        }

        public void SetComplexPropertyPoint(ComplexProperty p, PointF point)
        {
            SimpleProperty sp1 = (p.Properties.FirstOrDefault(a => a.Name == "Position")) as SimpleProperty;
            // Requires a "Size" simple property; without one this throws before anything is set.
            SizeF size = (SizeF)((p.Properties.FirstOrDefault(a => a.Name == "Size")) as SimpleProperty).Value;

            // Only whole-number sizes are snapped to the grid; other sizes keep the point
            // unchanged. An odd size centers on .5 so the edges land on integers. For example,
            // with size 3, an x of 7.8 becomes 7.5; with size 2 it becomes 7.
            if ((int)size.Width == size.Width && (int)size.Height == size.Height)
            {
                if (size.Width % 2 == 1)
                {
                    point.X = (int)point.X + 0.5f;
                }
                else
                {
                    point.X = (int)point.X;
                }

                if (size.Height % 2 == 1)
                {
                    point.Y = (int)point.Y + 0.5f;
                }
                else
                {
                    point.Y = (int)point.Y;
                }
            }

            if (sp1 != null)
            {
                sp1.Value = point;
            }
        }

        public void SetPropertyValue(ComplexProperty p, string name, object value)
        {
            if (p != null)
            {
                // Every child with a matching name is updated, not just the first. A null p does
                // nothing.
                for (int i = 0; i < p.Properties.Count; i++)
                {
                    var item = p.Properties[i];
                    if (item.Name == name)
                    {
                        if (item is SimpleProperty)
                        {
                            ((SimpleProperty)item).Value = value;
                        }
                        else if (item is NullProperty)
                        {
                            // A NullProperty cannot hold a value, so it is replaced in place by a
                            // SimpleProperty with no type. Children of any other kind are left as
                            // they are.
                            p.Properties[i] = new SimpleProperty(name, null);
                            item = p.Properties[i];
                            ((SimpleProperty)item).Value = value;
                        }
                    }
                }
            }
        }

        public object GetPropertyValue(ComplexProperty p, string name)
        {
            foreach (var item in p.Properties)
            {
                // A non-simple child with the same name is skipped, and the search continues to a
                // later match.
                if (item.Name == name)
                {
                    if (item is SimpleProperty)
                    {
                        return ((SimpleProperty)item).Value;
                    }
                }
            }

            return null;
        }

        public DataTable ConvertToEventData(List<EventInfo> list)
        {
            DataTable data = new DataTable();
            data.Columns.Add("Index", typeof(int));
            data.Columns.Add(nameof(EventInfo.StartTimeH), typeof(int));
            data.Columns.Add(nameof(EventInfo.RepeatTimeH), typeof(int));
            data.Columns.Add(nameof(EventInfo.MaxRepetitions), typeof(int));
            data.Columns.Add(nameof(EventInfo.TimeToNotifyInAdvanceH), typeof(int));
            data.Columns.Add(nameof(EventInfo.Message), typeof(string));
            data.Columns.Add(nameof(EventInfo.FinalSwarm), typeof(bool));
            data.Columns.Add(nameof(EventInfo.GameWon), typeof(bool));
            data.Columns.Add(nameof(EventInfo.FactorUnitsNumberPerRepetition), typeof(float));
            data.Columns.Add(nameof(EventInfo.MaxFactorUnitsNumberPerRepetition), typeof(float));
            data.Columns.Add(nameof(EventInfo.Generators), typeof(string));
            data.Columns.Add(nameof(EventInfo.EntityType1), typeof(string));
            data.Columns.Add(nameof(EventInfo.EntityType2), typeof(string));
            data.Columns.Add(nameof(EventInfo.EntityType3), typeof(string));
            data.Columns.Add(nameof(EventInfo.EntityType4), typeof(string));
            data.Columns.Add(nameof(EventInfo.EntityType5), typeof(string));
            data.Columns.Add(nameof(EventInfo.EntityType6), typeof(string));
            data.Columns.Add(nameof(EventInfo.EntityType7), typeof(string));
            data.Columns.Add(nameof(EventInfo.EntityType8), typeof(string));
            data.Columns.Add(nameof(EventInfo.EntityType9), typeof(string));
            data.Columns.Add(nameof(EventInfo.EntityType10), typeof(string));
            foreach (var item in list)
            {
                // Arguments must follow the column order declared above, with id going into the
                // Index column.
                data.Rows.Add(item.id, item.StartTimeH,item.RepeatTimeH,item.MaxRepetitions,item.TimeToNotifyInAdvanceH,item.Message,item.FinalSwarm,
                    item.GameWon,item.FactorUnitsNumberPerRepetition,item.MaxFactorUnitsNumberPerRepetition,item.Generators,item.EntityType1.ToString(), 
                    item.EntityType2.ToString(), item.EntityType3.ToString(), item.EntityType4.ToString(), item.EntityType5.ToString(),
                    item.EntityType6.ToString(), item.EntityType7.ToString(), item.EntityType8.ToString(), item.EntityType9.ToString(),
                    item.EntityType10.ToString());
            }

            return data;
        }

        public List<EventInfo> GetEventList()
        {
            var eventList = GetProperty(@"\LevelState\LevelEvents") as CollectionProperty;
            List<EventInfo> events = new List<EventInfo>();
            int count = 0;
            // The foreach casts every item, so a non-complex event throws InvalidCastException.
            foreach (ComplexProperty item in eventList.Items)
            {
                EventInfo e = new EventInfo();
                // The id is the 0-based position in LevelEvents.
                e.id = count++;
                // A failed parse leaves 0 or false. A missing string value becomes "" because
                // interpolating null yields an empty string.
                int.TryParse($"{GetPropertyValue(item, "StartTimeH")}", out e.StartTimeH);
                int.TryParse($"{GetPropertyValue(item, "RepeatTimeH")}", out e.RepeatTimeH);
                int.TryParse($"{GetPropertyValue(item, "MaxRepetitions")}", out e.MaxRepetitions);
                int.TryParse($"{GetPropertyValue(item, "TimeToNotifyInAdvanceH")}", out e.TimeToNotifyInAdvanceH);
                e.Message = $"{GetPropertyValue(item, "Message")}";
                bool.TryParse($"{GetPropertyValue(item, "FinalSwarm")}", out e.FinalSwarm);
                bool.TryParse($"{GetPropertyValue(item, "GameWon")}", out e.GameWon);
                float.TryParse($"{GetPropertyValue(item, "FactorUnitsNumberPerRepetition")}", out e.FactorUnitsNumberPerRepetition);
                float.TryParse($"{GetPropertyValue(item, "MaxFactorUnitsNumberPerRepetition")}", out e.MaxFactorUnitsNumberPerRepetition);
                e.Generators = $"{GetPropertyValue(item, "Generators")}";
                e.EntityType1 =UnitCountInfo.Parse( $"{GetPropertyValue(item, "EntityType1")}");
                e.EntityType2 = UnitCountInfo.Parse($"{GetPropertyValue(item, "EntityType2")}");
                e.EntityType3 =UnitCountInfo.Parse($"{GetPropertyValue(item, "EntityType3")}");
                e.EntityType4 = UnitCountInfo.Parse($"{GetPropertyValue(item, "EntityType4")}");
                e.EntityType5 = UnitCountInfo.Parse($"{GetPropertyValue(item, "EntityType5")}");
                e.EntityType6 = UnitCountInfo.Parse($"{GetPropertyValue(item, "EntityType6")}");
                e.EntityType7 = UnitCountInfo.Parse($"{GetPropertyValue(item, "EntityType7")}");
                e.EntityType8 = UnitCountInfo.Parse($"{GetPropertyValue(item, "EntityType8")}");
                e.EntityType9 = UnitCountInfo.Parse($"{GetPropertyValue(item, "EntityType9")}");
                e.EntityType10 = UnitCountInfo.Parse($"{GetPropertyValue(item, "EntityType10")}");
                events.Add(e);
            }

            return events;
        }

        /// <summary>
        /// 将地图信息写回属性
        /// </summary>
        /// <param name="map">地图信息</param>
        public void Update(MapInfo map)
        {
            ComplexProperty p;
            StringBuilder sb = new StringBuilder();
            int maxW = map.LayerTerrain.GetLength(0);
            int maxH = map.LayerTerrain.GetLength(1);
            sb.Append($"{maxW}|{maxH}|");
            // Written in the same "width|height|base64" form and byte layout that GetMapInfo
            // reads.
            byte[] bytes = new byte[maxW * maxH * 4];
            for (int i = 0; i < maxW; i++)
            {
                for (int j = 0; j < maxH; j++)
                {
                    BitConverter.GetBytes((uint)map.LayerTerrain[i, j]).CopyTo(bytes, i * 4 * maxH + j * 4);
                }
            }
            sb.Append(Convert.ToBase64String(bytes));
            p = GetProperty("\\LevelState\\CurrentGeneratedLevel\\Data\\Extension\\MapDrawer\\LayerTerrain") as ComplexProperty;
            SetPropertyValue(p, "Cells", sb.ToString());

            sb.Clear();
            maxW = map.LayerObjects.GetLength(0);
            maxH = map.LayerObjects.GetLength(1);
            sb.Append($"{maxW}|{maxH}|");
            bytes = new byte[maxW * maxH * 4];
            for (int i = 0; i < maxW; i++)
            {
                for (int j = 0; j < maxH; j++)
                {
                    BitConverter.GetBytes((uint)map.LayerObjects[i, j]).CopyTo(bytes, i * 4 * maxH + j * 4);
                }
            }
            sb.Append(Convert.ToBase64String(bytes));
            p = GetProperty("\\LevelState\\CurrentGeneratedLevel\\Data\\Extension\\MapDrawer\\LayerObjects") as ComplexProperty;
            SetPropertyValue(p, "Cells", sb.ToString());

            sb.Clear();
            maxW = map.TerrainResourceType.GetLength(0);
            maxH = map.TerrainResourceType.GetLength(1);
            sb.Append($"{maxW}|{maxH}|");
            bytes = new byte[maxW * maxH * 4];
            for (int i = 0; i < maxW; i++)
            {
                for (int j = 0; j < maxH; j++)
                {
                    BitConverter.GetBytes((uint)map.TerrainResourceType[i, j]).CopyTo(bytes, i * 4 * maxH + j * 4);
                }
            }
            sb.Append(Convert.ToBase64String(bytes));
            p = GetProperty("\\LevelState") as ComplexProperty;
            SetPropertyValue(p, "SerTerrainResourceCells", sb.ToString());

            List<EventInfo> events = map.EventList;
            CollectionProperty list = (CollectionProperty)GetProperty(@"\LevelState\LevelEvents");
            // Clone the template before Clear, because the first existing event is the only source
            // for it. LevelEvents must hold at least one event, or Items[0] throws.
            ComplexProperty template = ComplexPropertyClone(list.Items[0] as ComplexProperty);
            list.Items.Clear();
            int eventId = 1;
            foreach (EventInfo e in events)
            {
                // Every rebuilt event comes from the same template. Non-simple children are shared
                // by reference, so all these events share the template's nested properties.
                p = ComplexPropertyClone(template);
                DXRandom random = new DXRandom();
                SetPropertyValue(p, "Created", true);
                // Each event gets its own new DXRandom, and its Mt value is stored.
                SetPropertyValue(p, "Random", random.Mt);
                SetPropertyValue(p, "NTimesTriggered", 0);
                SetPropertyValue(p, "StartTimeH", e.StartTimeH);
                SetPropertyValue(p, "GameTimeH", e.StartTimeH);
                // A single repetition is stored as non-repeatable with a repeat time of 0,
                // whatever RepeatTimeH says.
                SetPropertyValue(p, "RepeatTimeH", e.MaxRepetitions == 1 ? 0 : e.RepeatTimeH);
                SetPropertyValue(p, "GameTimeRandomOffsetH", 0);
                // The notify time counts back from the start. For example, a start of 48 with an
                // advance of 8 gives 40. An advance of 0 turns notification off, and the three
                // notify flags below follow the same test.
                SetPropertyValue(p, "StartNotifyTimeH", e.TimeToNotifyInAdvanceH == 0 ? 0 : e.StartTimeH - e.TimeToNotifyInAdvanceH);
                SetPropertyValue(p, "TimeToNotifyInAdvanceH", e.TimeToNotifyInAdvanceH);
                SetPropertyValue(p, "NTimesNotified", 0);
                SetPropertyValue(p, "Repeteable", !(e.MaxRepetitions == 1));
                // This overwrites the random ID from the clone with a 1-based sequence, while
                // EventInfo.id is 0-based.
                SetPropertyValue(p, "ID", eventId++);
                SetPropertyValue(p, "MaxRepetitions", e.MaxRepetitions);
                SetPropertyValue(p, "Message", e.Message);
                SetPropertyValue(p, "FinalSwarm", e.FinalSwarm);
                SetPropertyValue(p, "FactorUnitsNumberPerRepetition", e.FactorUnitsNumberPerRepetition);
                SetPropertyValue(p, "MaxFactorUnitsNumberPerRepetition", e.MaxFactorUnitsNumberPerRepetition);
                SetPropertyValue(p, "AutoNotifyPlayer", e.TimeToNotifyInAdvanceH != 0);
                SetPropertyValue(p, "ShowCountdown", e.TimeToNotifyInAdvanceH != 0);
                SetPropertyValue(p, "ShowMiniMapIndicator", e.TimeToNotifyInAdvanceH != 0);
                SetPropertyValue(p, "GameWon", e.GameWon);
                // A won-game event has no generators. A final swarm always uses all four
                // directions. Only other events keep the edited value.
                SetPropertyValue(p, "Generators", e.GameWon ? "" : e.FinalSwarm ? "N & S & E & W" : e.Generators);
                SetPropertyValue(p, "AttackCommandCenter", !e.GameWon);
                SetPropertyValue(p, "AllInfectedToCommandCenter", e.FinalSwarm);
                SetPropertyValue(p, "MaxCellDispersionGeneration", 0);
                SetPropertyValue(p, "EntityType1", e.EntityType1.ToString());
                SetPropertyValue(p, "EntityType2", e.EntityType2.ToString());
                SetPropertyValue(p, "EntityType3", e.EntityType3.ToString());
                SetPropertyValue(p, "EntityType4", e.EntityType4.ToString());
                SetPropertyValue(p, "EntityType5", e.EntityType5.ToString());
                SetPropertyValue(p, "EntityType6", e.EntityType6.ToString());
                SetPropertyValue(p, "EntityType7", e.EntityType7.ToString());
                SetPropertyValue(p, "EntityType8", e.EntityType8.ToString());
                SetPropertyValue(p, "EntityType9", e.EntityType9.ToString());
                SetPropertyValue(p, "EntityType10", e.EntityType10.ToString());
                list.Items.Add(p);
            }
        }

        public List<EntityInfo> GetLevelEntitiesList()
        {
            var entities = GetProperty(@"\LevelState\LevelEntities") as DictionaryProperty;
            List<EntityInfo> list = new List<EntityInfo>();
            int count = 0;
            foreach (var item in entities.Items)
            {
                var p = item.Value as ComplexProperty;
                // Every entity must have a Position simple property, or this throws.
                PointF point = (PointF)((p.Properties.FirstOrDefault(a => a.Name == "Position")) as SimpleProperty).Value;

                list.Add(new EntityInfo()
                {
                    Name = p.Type.Name,
                    Key = $"{count++}",
                    Visible = true,
                    Rect = GetComplexPropertyRectangle(p),
                    Property = p
                });
            }

            return list;
        }
    }
}
