using System;
using System.Collections.Generic;

namespace QuestSystem
{
	public class QuestEvent
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="type">Тип события.</param>
		/// <param name="key">Ключ события.</param>
		public QuestEvent(string type, string key = null)
		{
			this.type = type;
			this.key = key;
		}
		
		string type;
		string key;
		/// <summary>
		/// The constructor leaves path unset, so it stays null until assigned.
		/// </summary>
		string path;

		/// <summary>
		/// Словарь с различный парамерами, таким образом, мы можем добавлять любую дополнительную информацию в любое событие.
		/// </summary>
		public Dictionary<string, object> parameters = new Dictionary<string, object>();
		
		/// <summary>
		/// Квест, которы обработал это событие.
		/// </summary>
		public Quest Quest;

		/// <summary>
		/// Task квеста, который обработал этот event.
		/// </summary>
		public QuestTask Task;

		public string Type {
			get { return type; }
			set { type = value; }
		}
		
		public string Key {
			get { return key; }
			set { key = value; }
		}

		public string Path {
			get { return path; }
			set { path = value; }
		}

		public override string ToString()
		{
			// For example, type "kill", key "wolf" and one parameter count=3 give
			// "kill\nkey=wolf\n\n\ncount=3". Key and path lines appear only when non-empty.
			string res = Type;
			if (!string.IsNullOrEmpty(Key))
			{
				res += "\nkey=" + Key;
			}
			if (!string.IsNullOrEmpty(Path))
			{
				res += "\npath=" + Path;
			}
			res += "\n";
			foreach(KeyValuePair<string, object> param in parameters)
			{
				res += string.Format("\n{0}={1}", param.Key, param.Value); 
			} 
			return res;
		}
	}
}
