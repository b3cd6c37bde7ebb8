namespace QuestSystem
{
	/// <summary>
	/// All flags start false; ProcessEvent receives this result to report what changed.
	/// </summary>
	public class QuestEventResult
	{
		/// <summary>
		/// Признак того, что нужно пересохранить игровые данные в файл.
		/// </summary>
		public bool dirty;
		
		/// <summary>
		/// Признак того, что было выполнено одно или несколько условий.
		/// </summary>
		public bool conditionCompleted;
		
		/// <summary>
		/// Признак того, что был выполнен один или несколько тасков.
		/// </summary>
		public bool taskCompleted;
		
		/// <summary>
		/// Признак того, что был закончен хотя бы один квест.
		/// </summary>
		public bool questCompleted;
	}
}
