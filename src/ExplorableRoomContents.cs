/*
 * Serializable holder for one room's four scene roots, RoomInfo, LevelProps, Mobs and
 * PropManagerRules, each matched by a name built from the room's prefix. UpdateFromCurrentScene
 * handles them in that fixed order. A root found in the scene replaces the stored reference and is
 * moved to the scene root with a reset transform, while one not found keeps its previous
 * reference. Every held root is then renamed to prefix plus suffix and, when sorting, takes the
 * next value of the caller's shared index. The static Add and Find helpers create or look up roots
 * by the same names.
 */
using System;

using UnityEngine;

using ExeQ;
using Xml;
using QuestSystem;

[Serializable]
public class ExplorableRoomContents
{   
    const string LevelPropsGOName = "LevelProps";
    const string MobsGOName = "Mobs";
    const string PropManagerRulesGOName = "PropManagerRules";
    
    [SerializeField]
    private string prefix;
    [SerializeField]
    private RoomInfo roomInfo;
    [SerializeField]
    private GameObject levelPropRoot;
    [SerializeField]
    private GameObject propManagerRoot;
    [SerializeField]
    private GameObject mobRoot;

    public ExplorableRoomContents(string prefix)
    {
        this.prefix = prefix;
    }
    
    public bool IsEmpty
    {
        get
        {
            // Unity's overloaded bool test also treats a destroyed RoomInfo as missing.
            return !this.roomInfo;
        }
    }
    
    public string Prefix
    {
        get
        {
            return this.prefix;
        }
    }
    
    public RoomInfo RoomInfo
    {
        get
        {
            return this.roomInfo;
        }
    }

    public GameObject LevelPropRoot
    {
        get
        {
            return this.levelPropRoot;
        }
    }
    
    public GameObject PropManagerRoot
    {
        get
        {
            return this.propManagerRoot;
        }
    }

    public GameObject MobRoot
    {
        get
        {
            return this.mobRoot;
        }
    }


    /// <summary>
    /// index is shared across calls so several rooms' roots line up in order. For example, starting
    /// at 3 with all four roots present, they get sibling indices 3, 4, 5 and 6, and index ends at
    /// 7.
    /// </summary>
    public void UpdateFromCurrentScene(ref int index, bool sortRoots)
    {
        RoomInfo found;
        
        if ((found = RoomInfo.FindInCurrentScene(this.Prefix)))
		{
			this.roomInfo = found;
			this.roomInfo.transform.parent = null;     
			this.roomInfo.transform.Reset();
		}
		
        // Tests the stored field rather than found, so a reference kept from an earlier call is
        // still renamed and sorted.
        if (this.roomInfo)
        {
            this.roomInfo.name = this.Prefix + "RoomInfo";
            
            if (sortRoots)
                this.roomInfo.transform.SetSiblingIndex(index++);
        }
        
		GameObject go;

		if ((go = FindLevelPropsGO(this.Prefix)))
		{
			this.levelPropRoot = go;
            this.levelPropRoot.transform.parent = null;			
            this.levelPropRoot.transform.Reset();
		}
		
        if (this.levelPropRoot)
        {
            this.levelPropRoot.name = this.Prefix + LevelPropsGOName;
            
            if (sortRoots)
                this.levelPropRoot.transform.SetSiblingIndex(index++);
        }
        
		if ((go = FindMobsGO(this.Prefix)))
		{
			this.mobRoot = go;
            this.mobRoot.transform.parent = null;			
            this.mobRoot.transform.Reset();
		}

        if (this.mobRoot)
        {
            this.mobRoot.name = this.Prefix + MobsGOName;
            
            if (sortRoots)
                this.mobRoot.transform.SetSiblingIndex(index++);
        }
        
		if ((go = FindPropManagerGO(this.Prefix)))
		{
			this.propManagerRoot = go;
            this.propManagerRoot.transform.parent = null;			
            this.propManagerRoot.transform.Reset();
		}

        if (this.propManagerRoot)
        {
            this.propManagerRoot.name = this.Prefix + PropManagerRulesGOName;

            if (sortRoots)
                this.propManagerRoot.transform.SetSiblingIndex(index++);
        }
    }

    /// <summary>
    /// A null prefix concatenates as empty, giving just "LevelProps"; the same holds for the other
    /// helpers.
    /// </summary>
    public static GameObject AddLevelPropsGO(string prefix = null)
    {
        return new GameObject(prefix + LevelPropsGOName);
    }
    
    /// <summary>
    /// GameObject.Find returns an active object with that exact name, or null when there is none.
    /// </summary>
    public static GameObject FindLevelPropsGO(string prefix = null)
    {
        return GameObject.Find(prefix + LevelPropsGOName);
    }
    
    public static GameObject AddMobsGO(string prefix = null)
    {
        return new GameObject(prefix + MobsGOName);
    }
    
    /// <summary>
    /// Unlike the other finders, this returns null when the named object has a parent, so only a
    /// "Mobs" object at the scene root counts.
    /// </summary>
    public static GameObject FindMobsGO(string prefix = null)
    {
        var go = GameObject.Find(prefix + MobsGOName);

        if (!go)
			return null;
            
        if (go.transform.parent)
			return null;

        return go;
    }
    
    public static GameObject AddPropManagerGO(string prefix = null)
    {
        return new GameObject(prefix + PropManagerRulesGOName);
    }
    
    public static GameObject FindPropManagerGO(string prefix = null)
    {
        return GameObject.Find(prefix + PropManagerRulesGOName);
    }
}
