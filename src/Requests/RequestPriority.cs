namespace Requests
{
    /// <summary>
    /// The priority of a request
    /// </summary>
    public enum RequestPriority
    {
        /// <summary>
        /// Higher numbers rank higher. MusicStream at 120 sits below Default at 130.
        /// </summary>
        Highest     = 150,
        High        = 140,
        Default     = 130,
        MusicStream = 120, // So it gets cancelled by future in-dialog requests
        
        /// <summary>
        /// The gap between Background and MusicStream leaves room for new levels.
        /// </summary>
        Background = 100,
    }
}
