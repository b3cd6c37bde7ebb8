using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuestSystem
{
	/// <summary>
	/// Данные квестов хранятся в отдельном ассете (ScriptableObject).
	/// </summary>
	[Serializable]
	public class QuestData : ScriptableObject
	{
		/// <summary>
		/// These public lists are the asset's serialized content and start empty.
		/// </summary>
		public List<ExeQ.ExecutionGraph> graphs = new List<ExeQ.ExecutionGraph>(0);
		
		public List<Quest> quests = new List<Quest>(0);

		public List<QuestVariable> vars = new List<QuestVariable>(0);
	}
}
