/// <summary>
/// What should the EventMessenger do
/// if no listeners are registered for an event?
/// </summary>
public enum MessengerMode
{
    /// <summary>
    /// DONT_REQUIRE_LISTENER is 0 and therefore the default when unset.
    /// </summary>
    DONT_REQUIRE_LISTENER,
    REQUIRE_LISTENER
}
