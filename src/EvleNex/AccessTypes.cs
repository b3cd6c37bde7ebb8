/*
 * Enumerates the kinds of EvleNex activity and tool, with None marking no tool.
 */
namespace EvleNex
{
    public enum ActivityType
    {
		Workbook,
		ComparisonEngine,
		ActionLearning,
		FictionEngine,
		ThemeMachine
    }

    public enum ToolType
    {
        None,
        BibleReader,
        PostmansJournal,
        CallToAction
    }
}
