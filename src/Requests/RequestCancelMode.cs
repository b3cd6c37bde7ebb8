namespace Requests
{
    /// <summary>
    /// The mode that a request should behave in when it should be cancelled
    /// </summary>
    public enum RequestCancelMode
    {
        /// <summary>
        /// NeverCancel is 0, so an unset field of this type reads as NeverCancel.
        /// </summary>
        NeverCancel,                    // Cannot be cancelled
        CancelAndRestartWhenPriority,   // Cancel, but restart if something with higher priority appears
        CancelAndForget,                // Cancel and forget about without restarting ever
    }
}
