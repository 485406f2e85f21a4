namespace ZX.Data.View
{
    /// <summary>
    /// One event of LevelState\LevelEvents.
    /// </summary>
    public class EventInfo
    {
        /// <summary>
        /// The 0-based position in LevelEvents.
        /// </summary>
        public int id;
        public int StartTimeH;
        public int RepeatTimeH;
        /// <summary>
        /// When this is 1, Update saves RepeatTimeH as 0 and Repeteable as false, as the tests
        /// check.
        /// </summary>
        public int MaxRepetitions;
        /// <summary>
        /// Update saves StartNotifyTimeH as StartTimeH minus this value: 50 and 10 give 40.
        /// </summary>
        public int TimeToNotifyInAdvanceH;
        public string Message;
        public bool FinalSwarm;
        public bool GameWon;
        public float FactorUnitsNumberPerRepetition;
        public float MaxFactorUnitsNumberPerRepetition;
        public string Generators;
        public UnitCountInfo EntityType1;
        public UnitCountInfo EntityType2;
        public UnitCountInfo EntityType3;
        public UnitCountInfo EntityType4;
        public UnitCountInfo EntityType5;
        public UnitCountInfo EntityType6;
        public UnitCountInfo EntityType7;
        public UnitCountInfo EntityType8;
        public UnitCountInfo EntityType9;
        public UnitCountInfo EntityType10;
    }
}
