using System.Collections.Generic;

/// <summary>
/// Named properties of a tracked event.
/// </summary>
public class Plist : Dictionary<string, object>
{
}
