namespace Velnefen.Search
{
    /// <summary>
    /// Kinds of product code a record holds.
    /// </summary>
    public enum Code
    {
        ASIN,
        ISBN,
        EAN,
        UPC,
        OTHER
    }

    /// <summary>
    /// Nations of the shop sites.
    /// </summary>
    public enum Nation
    {
        Argentina,
        Australia,
        Austria,
        Belgium,
        Brazil,
        Canada,
        China,
        CzechRepublic,
        Denmark,
        Finland,
        France,
        Germany,
        Greece,
        HongKong,
        Hungary,
        India,
        Ireland,
        Italy,
        Japan,
        Korea,
        Malaysia,
        Mexico,
        Netherlands,
        NewZealand,
        Norway,
        Philippines,
        Poland,
        Portugal,
        Russia,
        Singapore,
        Spain,
        Sweden,
        Switzerland,
        Taiwan,
        Thailand,
        Turkey,
        UnitedKingdom,
        UnitedStates,
        Vietnam
    }

    /// <summary>
    /// How fast an engine calls a site, slowest first.
    /// </summary>
    public enum Speed
    {
        Tortoise,
        Rabbit,
        Horse,
        Panther,
        Car,
        Plan,
        Rocket,
        SpaceShip,
        Light
    }

    /// <summary>
    /// Whether an engine is at work.
    /// </summary>
    public enum SearchStats
    {
        Idle,
        Busy
    }

    /// <summary>
    /// What a condition searches by.
    /// </summary>
    public enum CondStatus
    {
        CondCategory,
        CondKeys
    }

    /// <summary>
    /// States of the worker's thread.
    /// </summary>
    public enum State
    {
        wait,
        ready,
        running,
        aborted
    }
}
