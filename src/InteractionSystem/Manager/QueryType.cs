namespace InteractionSystem.Manager
{
    /// <summary>
    /// All possible operations that we would want to ask the interaction manager about specifically.
    /// This is really only used for getting state for now, but in the future could be used to ask about
    /// the results of certain interactions... etc.
    /// </summary>
    public enum QueryType
    {
        /// <summary>
        /// As the only member, StateChange is 0 and the default value of QueryType.
        /// </summary>
        StateChange
    }
}
