/*
 * Serializable record of a scene's top-level objects, rebuilt by UpdateFromCurrentScene. That pass
 * finds each well-known root by name (Level, Pathfinder, SpawnPoints, MobSpawnPoints) and detaches
 * it to the scene root. When no match is found it reuses the stored reference or creates one. It
 * then syncs the per-prefix room contents and the quest room contents, drops empty ones, rebuilds
 * the scene and config root lists, and grows the junk list with leftover orphaned objects. When
 * sorting is on, each root placed here takes the next sibling index from a counter shared with the
 * caller and with each room's own update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Requests;
using QuestSystem;

[Serializable]
public class ExplorableSceneContents
{
    public const string TutorialPrefix = "Tutorial";

    [SerializeField]
    string key;

    [SerializeField]
    GameObject levelRoot;
    [SerializeField]
    AstarPath pathfinder;
    [SerializeField]
    RoomInfo defaultRoomInfo;
    [SerializeField]
    GameObject spawnPoints;
    [SerializeField]
    GameObject mobSpawnPoints;
    [SerializeField]
    List<ExplorableRoomContents> rooms = new List<ExplorableRoomContents>();
    [SerializeField]
    List<ExplorableQuestRoomContents> questRooms = new List<ExplorableQuestRoomContents>();

    [SerializeField]
    List<GameObject> sceneRoots = new List<GameObject>();
    [SerializeField]
    List<GameObject> configRoots = new List<GameObject>();
    [SerializeField]
    List<GameObject> junkRoots = new List<GameObject>();

    public string Key
    {
        get { return key; }
    }

    public GameObject LevelRoot
    {
        get { return levelRoot; }
    }
    public AstarPath Pathfinder
    {
        get { return pathfinder; }
    }
    public RoomInfo DefaultRoomInfo
    {
        get { return defaultRoomInfo; }
    }
    public GameObject SpawnPoints
    {
        get { return spawnPoints; }
    }
    public GameObject MobSpawnPoints
    {
        get { return mobSpawnPoints; }
    }

    public IEnumerable<GameObject> SceneRoots
    {
        get { return sceneRoots; }
    }
    public IEnumerable<GameObject> ConfigRoots
    {
        get { return configRoots; }
    }
    public IEnumerable<GameObject> JunkRoots
    {
        get { return junkRoots; }
    }

    public IEnumerable<ExplorableRoomContents> Rooms
    {
        get { return rooms; }
    }
    public IEnumerable<ExplorableQuestRoomContents> QuestRooms
    {
        get { return questRooms; }
    }

    /// <summary>
    /// Refreshes without reordering the hierarchy; the local counter is thrown away.
    /// </summary>
    public void UpdateFromCurrentScene()
    {
        int index = 0;
        UpdateFromCurrentScene(ref index, false);
    }
    /// <summary>
    /// Reorders roots as it goes: index enters as the next free sibling slot and leaves just past
    /// the last object placed.
    /// </summary>
    public void UpdateFromCurrentScene(ref int index)
    {
        UpdateFromCurrentScene(ref index, true);
    }
    /// <summary>
    /// A null prefix matches the room with the empty prefix, so GetRoom() returns the default room;
    /// returns null when no room matches.
    /// </summary>
    public ExplorableRoomContents GetRoom(string prefix = null)
    {
        return rooms.Find((p) => p.Prefix == (prefix ?? string.Empty));
    }
    public ExplorableQuestRoomContents GetQuestRoom(string questKey)
    {
        // Returns null when no quest room has this key.
        return questRooms.Find((k) => k.QuestKey == questKey);
    }
    /// <summary>
    /// Returns a new list with scene roots first, so callers can change it without touching the
    /// stored lists.
    /// </summary>
    public List<GameObject> ConcatenateSceneAndJunkRoots()
    {
        var objs = new List<GameObject>(sceneRoots);
        objs.AddRange(junkRoots);
        return objs;
    }
    public bool IsSceneOrJunkRoot(GameObject go)
    {
        return sceneRoots.Contains(go) || junkRoots.Contains(go);
    }
    public bool IsConfigRoot(GameObject go)
    {
        return configRoots.Contains(go);
    }
    //返回[空字符串,"Tutorial"]
    public static string[] GetAllRoomConfigPrefixes()
    {
        return new string[] { string.Empty, TutorialPrefix };
    }
    public static bool CheckInAnExplorableRoom()
    {
        // True only when at least one RoomInfo is found.
        var d = RoomInfo.FindAllInCurrentScene();
        return d != null && d.Count > 0;
    }

    void UpdateFromCurrentScene(ref int index, bool sortRoots)
    {
        GameObject go;
        // GameObject.Find sees only active objects, so an inactive Level is not picked up here;
        // the stored reference, if any, is kept instead and renamed below.
        if ((go = GameObject.Find("Level")))
        {
            levelRoot = go;
            // Detached to the hierarchy root so that SetSiblingIndex below orders it among the
            // scene's top-level objects.
            levelRoot.transform.parent = null;
            levelRoot.transform.Reset();
        }
        if (!levelRoot)
        {
            levelRoot = new GameObject();
        }
        // GetComponentInChildren also checks levelRoot itself; the controller is added to the root
        // only when none exists anywhere beneath it.
        var fogController = levelRoot.GetComponentInChildren<RoomFogController>();
        if(!fogController)
        {
            fogController = levelRoot.AddComponent<RoomFogController>();
        }
        
        levelRoot.name = "Level";
        if (sortRoots) { levelRoot.transform.SetSiblingIndex(index++); }
        // An object named Pathfinder is adopted only if it carries an AstarPath; otherwise the
        // stored component stays, or a new one is created.
        if ((go = GameObject.Find("Pathfinder")))
        {
            AstarPath pf;
            if ((pf = go.GetComponent<AstarPath>()))
            {
                pathfinder = pf;
                pathfinder.transform.parent = null;
                pathfinder.transform.Reset();
            }
        }
        if (!pathfinder)
        {
            go = new GameObject();
            pathfinder = go.AddComponent<AstarPath>();
        }

        pathfinder.name = "Pathfinder";
        if (sortRoots) { pathfinder.transform.SetSiblingIndex(index++); }
        if ((go = GameObject.Find("SpawnPoints")))
        {
            spawnPoints = go;
            spawnPoints.transform.parent = null;
            spawnPoints.transform.Reset();
        }
        if (!spawnPoints)
        {
            spawnPoints = new GameObject();
        }

        spawnPoints.name = "SpawnPoints";
        if (sortRoots) { spawnPoints.transform.SetSiblingIndex(index++); }
        if ((go = GameObject.Find("MobSpawnPoints")))
        {
            mobSpawnPoints = go;
            mobSpawnPoints.transform.parent = null;
            mobSpawnPoints.transform.Reset();
        }
        // MobSpawnPoints is optional and never created, so when it is absent it takes no sibling
        // index.
        if (mobSpawnPoints)
        {
            mobSpawnPoints.name = "MobSpawnPoints";
            if (sortRoots) { mobSpawnPoints.transform.SetSiblingIndex(index++); }
        }

        RoomInfo info;
        // The key is taken only from a found RoomInfo; when one has to be added, key keeps its
        // earlier value.
        if ((info = RoomInfo.FindInCurrentScene(null)))
        {
            key = info.roomID;
            defaultRoomInfo = info;
            defaultRoomInfo.transform.parent = null;
            defaultRoomInfo.transform.Reset();
        }
        if (!defaultRoomInfo)
        {
            defaultRoomInfo = RoomInfo.AddToScene(null);
        }

        // Rooms are updated in prefix order, empty prefix then Tutorial, and each continues the
        // shared sibling counter.
        foreach (var prefix in GetAllRoomConfigPrefixes())
        {
            var r = GetRoom(prefix);
            if (r == null)
            {
                r = new ExplorableRoomContents(prefix);
                rooms.Add(r);
            }
            r.UpdateFromCurrentScene(ref index, sortRoots);
        }
        // Decrementing i after RemoveAt re-checks the element that slid into slot i. For example,
        // with [empty A, B], A is removed, i goes to -1 then 0, and B is checked.
        for (int i = 0; i < rooms.Count; ++i)
        {
            if (rooms[i].IsEmpty)
            {
                rooms.RemoveAt(i--);
            }
        }

        var foundQuestRoomsInCurrentScene = QuestRoom.FindAllInCurrentScene();
        // Keys are sorted so quest rooms take sibling indices in key order rather than dictionary
        // order; any found key without an entry gets one created.
        foreach (var foundQuestRoomKeyInCurrentScene in foundQuestRoomsInCurrentScene.Keys.OrderBy(k => k))
        {
            var qr = GetQuestRoom(foundQuestRoomKeyInCurrentScene);
            if (qr == null)
            {
                qr = new ExplorableQuestRoomContents(foundQuestRoomKeyInCurrentScene);
                questRooms.Add(qr);
            }
            qr.UpdateFromCurrentScene(foundQuestRoomsInCurrentScene[foundQuestRoomKeyInCurrentScene], ref index, sortRoots);
        }
        for (int i = 0; i < questRooms.Count; ++i)
        {
            if (questRooms[i].IsEmpty)
            {
                questRooms.RemoveAt(i--);
            }
        }

        // The scene and config lists are rebuilt on each pass, while the junk list below is only
        // added to.
        sceneRoots.Clear();
        foreach (var g in GetSceneRoots())
        {
            if (!sceneRoots.Contains(g))
            {
                sceneRoots.Add(g);
            }
        }
        Utils.RemoveDefault(ref sceneRoots);

        configRoots.Clear();
        foreach (var g in GetConfigRoots())
        {
            if (!configRoots.Contains(g))
            {
                configRoots.Add(g);
            }
        }
        Utils.RemoveDefault(ref configRoots);

        foreach (var g in GetJunkRoots())
        {
            if (!junkRoots.Contains(g))
            {
                junkRoots.Add(g);
            }
        }
        // Anything now classed as a scene or config root is dropped from junk, so no object sits
        // in junk as well as in one of those lists.
        junkRoots.RemoveAll((g) => sceneRoots.Contains(g) || configRoots.Contains(g));
        Utils.RemoveDefault(ref junkRoots);
    }

    IEnumerable<GameObject> GetSceneRoots()
    {
        var gos = new List<GameObject>();

        GameObject go;
        if ((go = GameObject.Find(ExplorableScene.Name)))
        {
            gos.Add(go);
        }

        // LevelRoot, SpawnPoints and MobSpawnPoints are added without a check, so a missing
        // MobSpawnPoints adds a null entry. Pathfinder and DefaultRoomInfo are checked because
        // reading .gameObject needs a live component.
        gos.Add(LevelRoot);
        if (Pathfinder)
        {
            gos.Add(Pathfinder.gameObject);
        }
        if (DefaultRoomInfo)
        {
            gos.Add(DefaultRoomInfo.gameObject);
        }
        gos.Add(SpawnPoints);
        gos.Add(MobSpawnPoints);

        return gos;
    }
    /// <summary>
    /// Collects each room's RoomInfo object along with its prop, prop manager and mob roots, plus
    /// the object of every quest room that has one.
    /// </summary>
    List<GameObject> GetConfigRoots()
    {
        var gos = new List<GameObject>();

        foreach (var r in rooms)
        {
            if (r.RoomInfo)
            {
                gos.Add(r.RoomInfo.gameObject);
            }
            gos.Add(r.LevelPropRoot);
            gos.Add(r.PropManagerRoot);
            gos.Add(r.MobRoot);
        }
        foreach (var r in questRooms)
        {
            if (r.QuestRoom)
            {
                gos.Add(r.QuestRoom.gameObject);
            }
        }

        return gos;
    }
    IEnumerable<GameObject> GetJunkRoots()
    {
        // Junk is every object FindAllOrphanedGameObjects returns that is neither a config root
        // nor a scene root.
        var objs = GetConfigRoots();
        objs.AddRange(GetSceneRoots());
        return GameObjectUtil.FindAllOrphanedGameObjects().Where((go) => !objs.Contains(go));
    }
}
