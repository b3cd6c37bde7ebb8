/// <summary>
/// Generic delegates: one returns a value of the same type, the other a bool.
/// </summary>
public delegate T OnProcessHandler<T>(T obj);
public delegate bool OnApplyHandler<T>(T obj);
