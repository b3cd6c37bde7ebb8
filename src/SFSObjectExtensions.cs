using System;
using UnityEngine;
using Sfs2X.Entities.Data;

/// <summary>
/// Extensions to SFSObject so that you can pass extra long strings
/// </summary>
public static class SFSObjectExtensions
{        
    /// <summary>
    /// Null or empty values are never written, so the key is then absent. Values over 30000
    /// characters go under the same key as a string array built by StringUtil.Chunk with 30000 as
    /// the chunk size.
    /// </summary>
    public static void PutUtfStringOrArray(this ISFSObject obj, string key, string val)
    {
        if (string.IsNullOrEmpty(val))
        {
            return;
        }
        // check if we need to chunk up the string
        if (val.Length > 30000)
        {
            Debug.LogWarning("Trying to add a string with key " + key + " to an " + obj.GetType().Name + " that is greater than the max. length, it will be split into an aray ("+val.Length +"/"+ 30000 +")");
            obj.PutUtfStringArray(key, StringUtil.Chunk(val, 30000));
        }
        else
        {
            obj.PutUtfString(key, val);
        }
    }

    /// <summary>
    /// Reads back a value written by PutUtfStringOrArray. Any exception from the single-string read
    /// is taken to mean the value was stored as a string array.
    /// </summary>
    public static string GetUtfStringOrArray(this ISFSObject obj, string key)
    {
        try
        {
            return obj.GetUtfString(key);
        }
        catch(Exception)
        {   
            // assume we have an array
            string[] array = obj.GetUtfStringArray(key);
            // Joining the chunks in array order rebuilds the original string.
            string temp = string.Empty;
            foreach(string chunk in array)
            {
                temp += chunk;
            }

            return temp;
        }
    }

    /// <summary>
    /// Logs an error for every string (here or in a nested object) longer than the 32767
    /// characters the server accepts in one string, naming tag and key. The object is sent
    /// unchanged.
    /// </summary>
    public static void DoSendLimitCheck(this ISFSObject obj, string tag)
    {
        if (obj == null)
        {
            return;
        }
        foreach (string key in obj.GetKeys())
        {
            object data = obj.GetData(key).Data;
            string text = data as string;
            if (text != null && text.Length > 32767)
            {
                Debug.LogError(tag + ": \"" + key + "\" is " + text.Length + " characters, over the send limit of 32767");
            }
            ISFSObject nested = data as ISFSObject;
            if (nested != null)
            {
                nested.DoSendLimitCheck(tag + "." + key);
            }
        }
    }
}
