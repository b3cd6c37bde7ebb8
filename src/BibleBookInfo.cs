/*
 * Holds one book's name and chapter texts keyed by integer chapter; non-numeric chapter strings
 * are logged and skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class BibleBookInfo
{
	public string bookName;
	public Dictionary<int, string> chapters;

	public BibleBookInfo(string BookName)
	{
		bookName = BookName;
		chapters = new Dictionary<int, string>();
	}

	public void AddDictionaryEntry(string chapter, string content)
	{
		int chapterIndex;
		if (int.TryParse(chapter, out chapterIndex))
		{
			// A chapter number already present makes Dictionary.Add throw ArgumentException.
			chapters.Add(chapterIndex, content);
		}
		else
		{
			Debug.LogError("Chapter parameter \"" + chapter + "\" is not a number - check XML");
		}
	}
}
