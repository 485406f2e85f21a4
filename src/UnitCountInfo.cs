namespace ZX.Data.View
{
    /// <summary>
    /// A unit group of an event, stored as "Name (a,b)": a unit name and two counts.
    /// </summary>
    public class UnitCountInfo
    {
        public string Name = "";
        public int Count1;
        public int Count2;

        /// <summary>
        /// Reads "Name (a,b)"; an empty text gives an empty group.
        /// </summary>
        public static UnitCountInfo Parse(string text)
        {
            UnitCountInfo info = new UnitCountInfo();
            if (string.IsNullOrEmpty(text))
                return info;
            int open = text.LastIndexOf('(');
            string[] counts = text.Substring(open + 1).TrimEnd(')').Split(',');
            info.Name = text.Substring(0, open).Trim();
            info.Count1 = int.Parse(counts[0]);
            info.Count2 = int.Parse(counts[1]);
            return info;
        }

        public override string ToString()
        {
            return Name == "" ? "" : $"{Name} ({Count1},{Count2})";
        }
    }
}
