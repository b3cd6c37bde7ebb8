using System;

namespace BaseCode.Extensions
{
	public static class EnumExtensions
	{
		/// <summary>
		/// The value of the member of enumType named name (case-insensitive), or -1 when there is
		/// none.
		/// </summary>
		public static int GetEnumValueForName(string name, Type enumType)
		{
			if (string.IsNullOrEmpty(name))
			{
				return -1;
			}
			foreach (string member in Enum.GetNames(enumType))
			{
				if (string.Equals(member, name, StringComparison.OrdinalIgnoreCase))
				{
					return Convert.ToInt32(Enum.Parse(enumType, member));
				}
			}
			return -1;
		}
	}
}
