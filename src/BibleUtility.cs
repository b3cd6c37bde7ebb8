using System;
using System.Collections.Generic;
using Xml;
using UnityEngine;
/// <summary>
/// Builds one book from the XML items; each chapter's verses must be contiguous.
/// </summary>
public static class BibleUtility
{
	public static BibleBookInfo ParseXMLAndBuildChapter(TextAsset link)
	{
		// A new book name starts a new object, so only the last book seen is returned.
		BibleBookInfo bbi = null;
		string bookName = null;
		string chapterNumber = null;
		string chapterContent = null;
		
		XMLNode xml = XMLNodeHandler.convert(link.text);
		
		//get all the items
		List<XMLNode> items = xml.GetNodesOfType("item");
		foreach(XMLNode item in items)
		{
			//grab a ready-to-store version of the pertinent information
			string itemBookName = item.GetTextNode("bookname");

			//check to see if this is a new book
			if(bookName != itemBookName)
			{
				//set the bookName
				bookName = itemBookName;

				//create a new BibleBookInfo
				bbi = new BibleBookInfo(bookName);
			}

			string itemChapter = item.GetTextNode("chapter");
			if (chapterNumber != itemChapter)
			{
				//store this Chapter's text content
				if (!string.IsNullOrEmpty(chapterNumber))
				{
					bbi.AddDictionaryEntry(chapterNumber, chapterContent.Trim());
				}

				//RESET chapterContent for new chapter
				chapterContent = string.Empty;

				//grab the new chapter number
				chapterNumber = itemChapter;
			}

			string verseContent = item.GetTextNode("text");
			string verseContentStripped = StripHtmlTags(verseContent);
			
			// A change in length means tags were removed; such a verse starts a new paragraph, and
			// others are joined with a space.
			bool hasApplicableHtmlTag = (verseContent.Length != verseContentStripped.Length);

			// Example: an untagged verse 2 reading "And..." appends " 2 And...".
			chapterContent += string.Format("{0}{1} {2}", hasApplicableHtmlTag ? "\n\n" : " ", item.GetTextNode("verse"), 
										verseContentStripped);
		}

		//needed to make sure that the LAST chapter is correctly added
		bbi.AddDictionaryEntry(chapterNumber, chapterContent.Trim());
		return bbi;
	}

	private static string StripHtmlTags(string source)
    {
        // The non-greedy match removes each tag on its own: "<p>Text</p>" becomes "Text".
        return System.Text.RegularExpressions.Regex.Replace(source, "<.*?>", string.Empty);
    }
    
}
