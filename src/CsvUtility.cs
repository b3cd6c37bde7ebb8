using System.Collections.Generic;
using System.Text;

public static class CsvUtility
{
	/// <summary>
	/// Splits one CSV line into its fields. A field in double quotes may hold commas, and "" in it
	/// stands for one quote. A trailing carriage return is ignored.
	/// </summary>
	public static string[] SplitCsvLine(string line)
	{
		List<string> fields = new List<string>();
		StringBuilder field = new StringBuilder();
		bool inQuotes = false;
		line = line.TrimEnd('\r', '\n');
		for (int i = 0; i < line.Length; i++)
		{
			char c = line[i];
			if (inQuotes)
			{
				if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
				{
					field.Append('"');
					i++;
				}
				else if (c == '"')
				{
					inQuotes = false;
				}
				else
				{
					field.Append(c);
				}
			}
			else if (c == '"')
			{
				inQuotes = true;
			}
			else if (c == ',')
			{
				fields.Add(field.ToString());
				field.Length = 0;
			}
			else
			{
				field.Append(c);
			}
		}
		fields.Add(field.ToString());
		return fields.ToArray();
	}
}
