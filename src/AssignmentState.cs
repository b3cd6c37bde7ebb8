/// <summary>
/// Lists three assignment states: correct, incorrect, or not yet tested.
/// </summary>
public enum AssignmentState
{
    CorrectlyAssigned,
    UntestedAssignment,
    IncorrectlyAssigned,
}
