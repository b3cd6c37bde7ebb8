using System;

namespace QuestSystem
{
	/// <summary>
	/// The kind of a quest: MAIN, SIDE or NONE. Used like an enum; the server's TYPE string
	/// converts with an explicit cast, case-insensitively ("side" is SIDE), and an unknown or
	/// empty string is NONE. ToString gives the name.
	/// </summary>
	[Serializable]
	public struct QuestType : IEquatable<QuestType>
	{
		// NONE is 0, so a QuestType nobody has set is NONE.
		public static readonly QuestType NONE = new QuestType(0);
		public static readonly QuestType MAIN = new QuestType(1);
		public static readonly QuestType SIDE = new QuestType(2);

		private static readonly string[] Names = { "NONE", "MAIN", "SIDE" };

		private readonly int value;

		private QuestType(int value)
		{
			this.value = value;
		}

		public static explicit operator QuestType(string name)
		{
			if (name != null)
			{
				string trimmed = name.Trim();
				for (int i = 0; i < Names.Length; i++)
				{
					if (string.Equals(Names[i], trimmed, StringComparison.OrdinalIgnoreCase))
					{
						return new QuestType(i);
					}
				}
			}
			return NONE;
		}

		public static bool operator ==(QuestType a, QuestType b)
		{
			return a.value == b.value;
		}

		public static bool operator !=(QuestType a, QuestType b)
		{
			return a.value != b.value;
		}

		public bool Equals(QuestType other)
		{
			return value == other.value;
		}

		public override bool Equals(object obj)
		{
			return obj is QuestType && Equals((QuestType)obj);
		}

		public override int GetHashCode()
		{
			return value;
		}

		public override string ToString()
		{
			return Names[value];
		}
	}
}
