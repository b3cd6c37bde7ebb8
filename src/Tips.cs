/*
 * Persistent singleton that downloads an XML file of tips, groups the tips by category and returns
 * a random one. Initialise starts a coroutine that fetches and parses the file, and that coroutine
 * sets IsInitialised when it finishes. Get uses the first four characters of the main quest key as
 * the category. It falls back to the NA category when there is no quest or no such category, and
 * returns an empty string when no tip is available.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using Xml;
using QuestSystem;

public class Tips : Singleton<Tips>
{
    /// <summary>
    /// Maps a category name, the N attribute of each M node, to its tips in file order; duplicate
    /// tips are kept.
    /// </summary>
    Dictionary<string, List<string>> tipsDictionary = new Dictionary<string, List<string>>();

    public bool IsInitialised { get; private set; }

    private void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
    }

    public void Initialise()
    {
        StartCoroutine(FetchTipsXML());
    }

    public string Get()
    {
        // An empty dictionary is only logged here; the lookups below then find no category and
        // return an empty string.
        if(tipsDictionary.Count <= 0)
        {
            Log.TrackInfo("Core", "Could not retrieve tips, showing no tip");
        }

        var currentQuest = QuestManager.Instance.MainQuest;
        if(currentQuest != null)
        {
            // A key of "ABCD12" gives category "ABCD"; quest keys must have at least four
            // characters or Substring throws.
            string subStringQuestKey = currentQuest.key.Substring(0, 4);
            return GetRandomTip(subStringQuestKey);
        }
        else
        {
            Log.TrackInfo("Core", "Not currently on a quest, trying default tip category");
            return GetRandomDefaultTip();
        }
    }

    private string GetRandomTip(string category)
    {
        List<string> tempTipsChoices;
        if(!tipsDictionary.TryGetValue(category, out tempTipsChoices))
        {
            Log.TrackInfo("Core", "No tip category " + category + ", trying default tip category");
            return GetRandomDefaultTip();
        }

        if (tempTipsChoices.Count <= 0)
        {
            Log.TrackInfo("Core", "No tip category " + category + ", showing no tip");
            return string.Empty;
        }

        // Random.Range with integer bounds excludes the upper bound, so the index is always in
        // range.
        return tempTipsChoices[UnityEngine.Random.Range(0, tempTipsChoices.Count)];
    }

    private string GetRandomDefaultTip()
    {
        List<string> tempTipsChoices;
        if (!tipsDictionary.TryGetValue("NA", out tempTipsChoices))
        {
            Log.TrackInfo("Core", "No default tip category, showing no tip");
            return string.Empty;
        }

        return tempTipsChoices[UnityEngine.Random.Range(0, tempTipsChoices.Count)];
    }

    private IEnumerator FetchTipsXML()
    {
        IsInitialised = false;

        WWW link = new WWW("https://tips.example/static/TipsXML.xml");
        yield return link;

        if (!string.IsNullOrEmpty(link.error))
        {
            Debug.LogError("[CORE] Failed to download xml tips from url=" + link.url);
        }
        else
        {
            ParseTipsXML(link.text);
        }

        // Also set after a failed download, so it marks that the fetch finished, not that tips
        // were loaded.
        IsInitialised = true;
    }

    private void ParseTipsXML(string TipsXML)
    {
        XMLNode tipsNode = XMLNodeHandler.convert(TipsXML);

        List<XMLNode> categories = tipsNode.GetNodesOfType("M");
        foreach (XMLNode category in categories)
        {
            string catType = category.GetAttribute("N");

            List<XMLNode> contentBlocks = category.GetNodesOfType("T");
            foreach (XMLNode block in contentBlocks)
            {
                string touchContent = null;
                // On touch devices the Touch text is preferred; otherwise, or when that text is
                // empty, the C text is used.
                if(Utils.IsTouch)
                {
                    touchContent = block.GetTextNode("Touch");
                }

                if (string.IsNullOrEmpty(touchContent))
                {
                    touchContent = block.GetTextNode("C");
                }

                AddTipToDictionary(catType, touchContent);
            }
        }
    }

    private void AddTipToDictionary(string type, string content)
    {
        if (tipsDictionary.ContainsKey(type))
        {
            List<string> tempContent = tipsDictionary[type];
            tempContent.Add(content);
        }
        else
        {
            List<string> tempContent = new List<string>();
            tempContent.Add(content);
            tipsDictionary.Add(type, tempContent);
        }
    }
}
