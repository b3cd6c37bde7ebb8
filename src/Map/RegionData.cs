namespace Map
{
    /// <summary>
    /// How one region shows on the map.
    /// </summary>
    public class RegionData
    {
        public string key;
        public string name;
        public bool isKnown;
        public bool isExplorable;
        public bool engineVisible;
        public bool hasAetherSwirling;
    }
}
