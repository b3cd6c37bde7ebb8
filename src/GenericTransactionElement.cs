/// <summary>
/// A transaction element that simplifies the apply callback by making it return the element type we want
/// </summary>
public abstract class GenericTransactionElement<T> : TransactionElement
{
    private readonly OnApplyHandler<T> onApplyHandler;
    private readonly OnProcessHandler<T> onProcessHandler;

    /// <summary>
    /// The new item returned by the server when applying this change
    /// </summary>
    protected T Obj { get; private set; }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="onApplyHandler">The apply delegate.</param>
    /// <param name="onProcessHandler">The callback for processing the object before entire transaction is complete.</param>
    public GenericTransactionElement(OnApplyHandler<T> onApplyHandler, OnProcessHandler<T> onProcessHandler = null)
    {
        this.onApplyHandler = onApplyHandler;
        this.onProcessHandler = onProcessHandler;
    }

    /// <summary>
    /// Called when a server response comes in to apply changes to the internal states
    /// </summary>
    /// <param name="obj">new state to apply</param>
    /// <returns>Return true after changes have been applied, false otherwise</returns>
    public virtual bool Apply(T obj)
    {
        // A false flag is returned when the delegate method is not successful
        if (this.onApplyHandler == null)
        {
            // Without an apply handler, Obj is left unchanged and the process handler is not run.
            return false;
        }

        // This should be called first.
        if (this.onProcessHandler != null)
        {
            // The process handler's return value replaces obj, so both Obj and the apply handler
            // see the processed value.
            obj = this.onProcessHandler(obj);
        }

        // Otherwise- continue to assign object
        this.Obj = obj;

        // Return results of complete delegate
        return this.onApplyHandler(obj);
    }

    public override string ToString()
    {
        // For struct T, Obj is never null, so ToString is always called.
        return string.Format("[{0}: {1}]", ElementType, (this.Obj == null) ? "null" : this.Obj.ToString());
    }
}
