/*
 * An in-game developer console drawn with Unity's immediate-mode GUI: a command line plus pages of
 * rooms, items, recipes, map regions and side quests, where each click builds a command string
 * such as GiveItem("key",1). Every command goes through Execute, which opens a user transaction,
 * hands the text to CommandManager, and force-ends the transaction in the completion callback.
 * Room and item lists arrive through SetRoomDictionary and SetItemDictionary, and the pages that
 * show them draw nothing until those have run. The repel setting and the command filter are kept
 * in PlayerPrefs across sessions, and ToggleConsole locks the local player while the console is
 * open.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Item;
using System.Reflection;
using Requests;


public class DevelopersConsole : Singleton<DevelopersConsole>
{
    /// <summary>
    /// Room names mapped to strings, filled by SetRoomDictionary; only the keys are shown and sent
    /// to ChangeRoom.
    /// </summary>
    public Dictionary<string, string> levelDefinitions;
    /// <summary>
    /// Filled by SetItemDictionary; only the keys become buttons and GiveItem arguments.
    /// </summary>
    public Dictionary<string, ItemDefn> itemDefinitions;
    public List<GUIContent> availableSideQuestDefinitions = new List<GUIContent>();
    public List<GUIContent> activeSideQuestDefinitions = new List<GUIContent>();

    public Vector2 itemScrollbar = Vector2.zero;
    public Vector2 levelScrollbar = Vector2.zero;
    /// <summary>
    /// Scratch text for building commands, overwritten on every click. It usually holds a quoted
    /// key, and for two-argument commands it also has a trailing comma.
    /// </summary>
    public string parameter1 = string.Empty;
    public string parameter2 = String.Empty;
    /// <summary>
    /// Holds the last command text that a page built and passed to Execute.
    /// </summary>
    public string consoleWriteLine = string.Empty;
    public string itemWriteLine = string.Empty;
    /// <summary>
    /// Screen position of the command line in pixels. Every page is laid out relative to this
    /// point.
    /// </summary>
    public float xPos = 705;
    public float yPos = 50;
    /// <summary>
    /// Configured in SetupStyle: 10-point white text, centered at the top and word-wrapped.
    /// </summary>
    public GUIStyle arcDau = new GUIStyle();
    public bool CommandExecuted;
    public bool showLevels;
    public bool showMapSelector;

    public bool showLevelSelector = false;
    public bool showDevelopersConsole = false;
    bool showItemSelector = false;
    bool showSideQuestSelector;
    /// <summary>
    /// Sent as the second argument of every map command, and flipped by its button on the map page.
    /// </summary>
    private bool mapBoolState = true;
    private bool loadedRoomList = false;
    private bool repelActive;
    private bool mapInit = false;
    /// <summary>
    /// Height of each list row and the step between rows. A list of n rows gets a scroll content
    /// height of n × 30.
    /// </summary>
    private float distanceBetweenElements = 30;
    private int width, height;
    private string descriptor = string.Empty;
    private string developerCommand = String.Empty;
    private Vector2 methodsScrollbar;
    private OnGUIPopup comboBoxRoom;
    private OnGUIPopup comboBoxItem;
    private GameObject PlayerLink;
    private LocalPlayer localPlayer;
    private GUIContent[] comboBoxLevelDefinitions;
    private GUIContent[] comboBoxItemDefinition;

    private Color backgroundColor;
    private Color backgroundColorGreen = new Color(0.2f, 0.3f, 0.2f, 0.8f);
    private Color backgroundColorGrey = new Color(0.3f, 0.3f, 0.3f, 0.8f);
    /// <summary>
    /// Chooses which item page OnGUI draws: ItemIngredents gives the recipe page, and any other
    /// value gives the plain item page.
    /// </summary>
    private PageState pageState = PageState.Item;
    private MapSetState mapSetState = MapSetState.Map_SetExplorableState;
   
    private enum MapSetState
    {
        Map_SetExplorableState,
        Map_SetAetherSwirlingState,
        Map_SetEngineState,
        Map_SetKnownState
    }
    private enum PageState
    {
        Item,
        Level,
        Map,
        Sidequests,
        ItemIngredents
    }
    /// <summary>
    /// Results of checkForItemMatches. While non-empty, both item pages list these instead of the
    /// full item list.
    /// </summary>
    private GUIContent[] QuickSearchItems = new GUIContent[0];
    private int numberOfItemElements = 0;
    private const float ScrollViewOffsetY = 100f;
    private const float CommandButtonHeight = 40f;
    private const float CommandButtonPadding = 5f;
    private const int NATIVE_WIDTH = 1024;
    private const int NATIVE_HEIGHT = 768;
    private GUIStyle secondaryStyle = new GUIStyle();
    /// <summary>
    /// Region key mapped to the display label, loaded once by ShowMap.
    /// </summary>
    private Dictionary<string, string> Regions = new Dictionary<string, string>();

    /// <summary>
    /// Chooses which CommandManager methods ReturnAllCommands lists. Its member name is stored as
    /// text under the PlayerPrefs key "consoleFilter".
    /// </summary>
    private enum commandFilter
    {
        standard,
        all,
        artOnly,
        crafting,
        qa,
        record,
    }

    commandFilter filter = commandFilter.standard;

    private void Awake()
    {
        // The debug tools start with the console: the touch buttons that open it and the debug displays.
        TouchDebugUIController.Show();
        SetupStyle();
        backgroundColor = backgroundColorGreen;

        if (PlayerPrefs.HasKey("consoleFilter"))
        {
            string res = PlayerPrefs.GetString("consoleFilter");
            // Enum.Parse with no ignore-case flag needs the exact member name and throws if the
            // saved text matches none.
            filter = (commandFilter)Enum.Parse(typeof(commandFilter), res);
        }
    }


    public void Init()
    {
        // The rooms page stays empty until SetRoomDictionary fills comboBoxLevelDefinitions.
        RequestRoomList();
        string toggle = "F";

        if (PlayerPrefs.HasKey("Repel"))
        {
            toggle = PlayerPrefs.GetString("Repel");
        }
        // Only "T" turns repel on, and any other saved value counts as off. RepelOn is invoked by
        // name after five seconds, so renaming that method stops it from being called, while the
        // grey tint shows at once.
        if (toggle == "T")
        {
            Invoke("RepelOn", 5);
            backgroundColor = backgroundColorGrey;
        }
    }

    /// <summary>
    /// The open console: the command line with its Execute button, and the pages its show flags turn on.
    /// </summary>
    private void OnGUI()
    {
        if (!showDevelopersConsole)
        {
            return;
        }

        // The tint shows repel state: grey while repel is on, green while it is off.
        GUI.backgroundColor = backgroundColor;
        // The text field returns the edited text each frame, so it must be assigned back or typing
        // is lost.
        developerCommand = GUI.TextField(new Rect(xPos, yPos, 500, CommandButtonHeight), developerCommand);
        if (GUI.Button(new Rect(xPos + 500 + CommandButtonPadding, yPos, 100, CommandButtonHeight), "Execute"))
        {
            Execute(developerCommand);
        }

        // Every page draws from the same xPos, so pages that are enabled together are drawn over
        // one another.
        if (showLevels || showLevelSelector)
        {
            ShowLevels();
        }
        if (showItemSelector)
        {
            if (pageState == PageState.ItemIngredents)
            {
                ShowRecipeItems();
            }
            else
            {
                ShowItems();
            }
        }
        if (showMapSelector)
        {
            ShowMap();
        }
        if (showSideQuestSelector)
        {
            ShowSidequests();
        }
    }

    public void RequestRoomList()
    {
        GameCore.Instance.DebugGetRoomList();
    }

    /// <summary>
    /// Sorts methods by name using string.CompareTo, which compares with the current culture.
    /// </summary>
    static Comparison<MethodInfo> method = (MethodInfo methodInfo1, MethodInfo methodInfo2) =>
    {
        return methodInfo1.Name.CompareTo(methodInfo2.Name);
    };


    private static List<string> ReturnAllCommands(commandFilter f)
    {
        // Public instance methods declared on CommandManager itself; inherited ones such as
        // ToString are excluded by DeclaredOnly.
        MethodInfo[] methodInfoArray = typeof(CommandManager).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
        Array.Sort(methodInfoArray, method);
        List<string> result = new List<string>();

        // The filter values are mutually exclusive, so exactly one of the branches below adds
        // names. "all" hides only DevConsoleIgnore methods. "standard" also hides art and
        // non-essential ones. The art, crafting, qa and record filters list only methods carrying
        // their own attribute. Attributes are read with inherit set to false.
        if (f == commandFilter.all)
        {                // Loop through each method
            foreach (var methodInfo in methodInfoArray)
            {
                //Do not show commands that have the DevConsoleIgnore attribute. 
                var customAttributes = methodInfo.GetCustomAttributes(typeof(DevConsoleIgnoreAttribute), false);
                if (customAttributes != null && customAttributes.Length > 0)
                {
                    continue;
                }

                result.Add(methodInfo.Name);
            }
        }

        if (f == commandFilter.artOnly)
        {
            // Loop through each method
            foreach (var methodInfo in methodInfoArray)
            {
                var customAttributes = methodInfo.GetCustomAttributes(typeof(DevConsoleArtAttribute), false);

                if (customAttributes != null && customAttributes.Length > 0)
                {
                    result.Add(methodInfo.Name);
                }
            }
        }

        if (f == commandFilter.standard)
        {
            // Loop through each method
            foreach (var methodInfo in methodInfoArray)
            {
                //Do not show commands that have the DevConsoleIgnore attribute. 
                var customAttributes = methodInfo.GetCustomAttributes(typeof(DevConsoleArtAttribute), false);
                if (customAttributes != null && customAttributes.Length > 0)
                {
                    continue;
                }
                customAttributes = methodInfo.GetCustomAttributes(typeof(DevConsoleIgnoreAttribute), false);
                if (customAttributes != null && customAttributes.Length > 0)
                {
                    continue;
                }

                customAttributes = methodInfo.GetCustomAttributes(typeof(DevConsoleNonEssential), false);
                if (customAttributes != null && customAttributes.Length > 0)
                {
                    continue;
                }

                result.Add(methodInfo.Name);
            }
        }

        if (f == commandFilter.crafting)
        {
            // Loop through each method
            foreach (var methodInfo in methodInfoArray)
            {

                var customAttributes = methodInfo.GetCustomAttributes(typeof(DevConsoleCraftingRelated), false);

                if (customAttributes != null && customAttributes.Length > 0)
                {
                    result.Add(methodInfo.Name);
                }
            }
        }
        if (f == commandFilter.qa)
        {
            // Loop through each method
            foreach (var methodInfo in methodInfoArray)
            {

                var customAttributes = methodInfo.GetCustomAttributes(typeof(DevConsoleQA), false);

                if (customAttributes != null && customAttributes.Length > 0)
                {
                    result.Add(methodInfo.Name);
                }
            }
        }

        if (f == commandFilter.record)
        {
            foreach (var methodInfo in methodInfoArray)
            {

                var customAttributes = methodInfo.GetCustomAttributes(typeof(DevConsoleRecordingAttribute), false);

                if (customAttributes != null && customAttributes.Length > 0)
                {
                    result.Add(methodInfo.Name);
                }
            }
        }
        return result;
    }


    public void ToggleConsole()
    {
        showDevelopersConsole = !showDevelopersConsole;

        // The scene is searched by the name "LocalPlayer" only while no component is cached; once
        // found, the component is reused.
        if (localPlayer == null)
        {
            PlayerLink = GameObject.Find("LocalPlayer");
        }
        if (PlayerLink != null)
        {
            localPlayer = PlayerLink.GetComponent<LocalPlayer>();
        }
        
        if (localPlayer != null)
        {
            if (showDevelopersConsole)
            {
                localPlayer.Lock();
            }
            else
            {
                // Closing unlocks the player and force-ends any transaction still open from
                // Execute.
                localPlayer.ForceUnlock();
                RequestManager.Instance.UserTransactionStack.Debug_ForceEnd();
            }   
        }
    }

    public void SetRoomDictionary(Dictionary<string, string> d)
    {
        // Buttons follow the dictionary's enumeration order, so the list is not sorted.
        loadedRoomList = true;
        levelDefinitions = d;
        comboBoxLevelDefinitions = new GUIContent[levelDefinitions.Count];
        int i = 0;
        foreach (KeyValuePair<string, string> entry in levelDefinitions)
        {
            comboBoxLevelDefinitions[i] = new GUIContent(entry.Key);
            i++;
        }
    }

    public void SetItemDictionary(Dictionary<string, ItemDefn> d)
    {
        itemDefinitions = d;
        // The array is rebuilt from scratch, so quick-search results in QuickSearchItems still
        // refer to the old entries until checkForItemMatches runs again.
        comboBoxItemDefinition = new GUIContent[itemDefinitions.Count];
        int i = 0;
        foreach (KeyValuePair<string, ItemDefn> entry in itemDefinitions)
        {
           comboBoxItemDefinition[i] = new GUIContent(entry.Key.ToString());
            i++;
        }
    }

    private void SetAvailableSideQuestList()
    {
        availableSideQuestDefinitions.Clear();
        foreach (QuestSystem.Quest q in QuestSystem.QuestManager.Instance.allQuests)
        {
            // Filters by quest type only, so a side quest that is already active or handed in is
            // still listed here.
            if (q.QuestType == QuestSystem.QuestType.SIDE)
            {
                string name = q.key;

                GUIContent itemContent = (new GUIContent(name));
                availableSideQuestDefinitions.Add(itemContent);
                Debug.Log("adding as sidequest" + name);
            }
        }
    }

    private void SetActiveSideQuestList()
    {
        activeSideQuestDefinitions.Clear();
        foreach (QuestSystem.Quest q in QuestSystem.QuestManager.Instance.activeQuests)
        {
            // Handed-in side quests are excluded, leaving only those that can still be completed.
            if (q.QuestType == QuestSystem.QuestType.SIDE && q.IsHandedIn == false)
            {

                string name = q.key;
                GUIContent itemContent = (new GUIContent(name));
                activeSideQuestDefinitions.Add(itemContent);
                Debug.Log("showing Active sidequest" + name);
            }
        }
    }

    private void SetupStyle()
    {
        // Assets are loaded by path from a Resources folder. If an asset is missing, the as cast
        // yields null.
        secondaryStyle.normal.background = Resources.Load("GUI/BlankTex") as Texture2D;
        secondaryStyle.normal.textColor = Color.white;
        secondaryStyle.fontSize = 30;
        arcDau.fontSize = 10;
        arcDau.font = Resources.Load("GUI/ArchitectsDaughter") as Font;
        arcDau.fontSize = 10;
        arcDau.normal.textColor = Color.white;
        arcDau.alignment = TextAnchor.UpperCenter;
        arcDau.wordWrap = true;
    }

    private void RepelOn()
    {
        SetRepel(true);
    }
    private void SetRepel(bool b)
    {
        // Sends ApplyRepel() or RemoveRepel() and saves "T" or "F", so Init can restore the
        // setting next session.
        repelActive = b;
        if (repelActive)
        {
            backgroundColor = backgroundColorGrey;
            Execute("ApplyRepel()" );
        }
        else
        {
            backgroundColor = backgroundColorGreen;
            Execute("RemoveRepel()");
        }

        if (b == true)
        {
            PlayerPrefs.SetString("Repel", "T");
        }
        else
        {
            PlayerPrefs.SetString("Repel", "F");
        }
    }

    private void ShowLevels()
    {
        if (comboBoxLevelDefinitions != null)
        {
            GUILayout.BeginArea(new Rect(xPos, yPos + 25, 500, 1000));

                // A list of 20 rooms gives 600 px of content inside the 550 px view, so a
                // scrollbar appears.
                levelScrollbar = GUI.BeginScrollView(new Rect(0, 70, 220, 550), levelScrollbar, new Rect(0, 0, 200, comboBoxLevelDefinitions.Length * distanceBetweenElements));

            for (int i = 0; i < comboBoxLevelDefinitions.Length; i++)
            {
                if (GUI.Button(new Rect(0, i * distanceBetweenElements, 200, distanceBetweenElements), comboBoxLevelDefinitions[i].text, "Box"))
                {
                    descriptor = comboBoxLevelDefinitions[i].text;
                    // The key is wrapped in quotes so the command text carries it as a string
                    // literal, for example ChangeRoom("key").
                    parameter1 = "\"" + descriptor + "\"";
                    consoleWriteLine = "ChangeRoom(" + parameter1 + ")";
                    Execute(consoleWriteLine);
                    // Every room change through this page also turns repel off and saves that
                    // setting.
                    SetRepel(false);
                }
            }
            GUI.EndScrollView();
            GUILayout.EndArea();
        }
    }

    private void ShowItems()
    {
        // Returns before BeginArea so that no GUI area is left open.
        if (comboBoxItemDefinition == null) { return; }
        numberOfItemElements = comboBoxItemDefinition.Length;
        GUILayout.BeginArea(new Rect(xPos, yPos + ScrollViewOffsetY, 700, 1000));
        itemWriteLine =  GUILayout.TextArea(itemWriteLine, GUILayout.MaxWidth(200), GUILayout.Height(30));
        // Shows the most recently chosen item; clicking it does nothing.
        if (GUI.Button(new Rect(0, 60, 200, 20), descriptor))
        {
        }

        if (QuickSearchItems.Length > 0)
        {
            //This prints the quick search list of items
            itemScrollbar = GUI.BeginScrollView(new Rect(0, 95, 220, 450), itemScrollbar, new Rect(0, 0, 200, QuickSearchItems.Length * distanceBetweenElements));

            for (int i = 0; i < QuickSearchItems.Length; i++)
            {
                if (GUI.Button(new Rect(0, i * distanceBetweenElements, 200, distanceBetweenElements), QuickSearchItems[i].text, "Box"))
                {
                    descriptor = QuickSearchItems[i].text;
                    parameter1 = "\"" + descriptor + "\",";
                    parameter2 = "1" ;
                    // parameter1 already ends in a comma, so this yields GiveItem("key",1).
                    consoleWriteLine = "GiveItem(" + parameter1 + parameter2 + ")";
                    Execute(consoleWriteLine);
                }
            }
            GUI.EndScrollView();

        }
        else
        {
            //This prints the full item return command
            itemScrollbar = GUI.BeginScrollView(new Rect(0, 95, 220, 500), itemScrollbar, new Rect(0, 0, 200, numberOfItemElements * distanceBetweenElements));

            for (int i = 0; i < comboBoxItemDefinition.Length; i++)
            {
                if (GUI.Button(new Rect(0, i * distanceBetweenElements, 200, distanceBetweenElements), comboBoxItemDefinition[i].text, "Box"))
                {
                    descriptor = comboBoxItemDefinition[i].text;
                    parameter1 = "\"" + descriptor + "\",";
                    parameter2 = "1";
                    consoleWriteLine = "GiveItem(" + parameter1 + parameter2 + ")";
                    Execute(consoleWriteLine);
                }
            }
            GUI.EndScrollView();
        }
        GUILayout.EndArea();
    }

    private void ShowRecipeItems()
    {
        if (comboBoxItemDefinition == null) { return; }
        numberOfItemElements = comboBoxItemDefinition.Length;
        GUILayout.BeginArea(new Rect(xPos, yPos + ScrollViewOffsetY, 500, 1000));
        itemWriteLine = GUILayout.TextArea(itemWriteLine, GUILayout.MaxWidth(200), GUILayout.Height(50));

        if (GUI.Button(new Rect(0, 60, 200, 20), descriptor))
        {
        }

        if (QuickSearchItems.Length > 0)
        {

            itemScrollbar = GUI.BeginScrollView(new Rect(0, 95, 220, 500), itemScrollbar, new Rect(0, 0, 200, QuickSearchItems.Length * distanceBetweenElements));


            for (int i = 0; i < QuickSearchItems.Length; i++)
            {

                if (GUI.Button(new Rect(0, i * distanceBetweenElements, 200, distanceBetweenElements), QuickSearchItems[i].text, "Box"))
                {
                    // A recipe click gives each ingredient in its recipe count, then the clicked
                    // item, then the same key after RemoveRecipeSuffix.
                    List<Ingredient> ingredientList = new List<Ingredient>();
                    descriptor = QuickSearchItems[i].text;
                    Item.UserItem requestedItem = new UserItem(descriptor, 1);

                    if (requestedItem == null || requestedItem.defn == null)
                    {
                        Debug.Log("Item is null. ");
                        return;
                    }

                    // If a first "recipe" node exists, its "ing" children are the ingredients;
                    // otherwise every "recipe" node under details is used.
                    XMLNode node = requestedItem.defn.details.GetFirstNodeOfType("recipe");

                    List<XMLNode> nodes;

                    if (node == null)
                    {
                        nodes = requestedItem.defn.details.GetNodesOfType("recipe");
                    }
                    else
                    {
                        nodes = node.GetNodesOfType("ing");
                    }

                    foreach (var XMLingredient in nodes)
                    {
                        Ingredient ingredient = Ingredient.CreateFromXML(XMLingredient);

                        // Item-type ingredients are only logged and are not given; all other kinds
                        // are kept.
                        if (ingredient is IngredientItemType)
                        {
                            Debug.Log("Weapon");
                        }
                        else
                        {
                            ingredientList.Add(ingredient);
                        }
                    }

                    for (int k = 0; k < ingredientList.Count; k++)
                    {
                        IngredientItem item = ingredientList[k] as IngredientItem;
                        // Each kept ingredient is read as IngredientItem, and its key and count
                        // fill a GiveItem command.
                        consoleWriteLine = "GiveItem(\"" + item.item.ItemKey + "\", " + item.item.Count + ")";
                        Execute(consoleWriteLine);
                    }
                    parameter1 = "\"" + descriptor + "\",";
                    parameter2 = "1";
                    consoleWriteLine = "GiveItem(" + parameter1 + parameter2 + ")";
                    Execute(consoleWriteLine);

                    // parameter1 still carries its quotes and trailing comma when it is passed to
                    // RemoveRecipeSuffix.
                    consoleWriteLine = "GiveItem(" + Item.ItemDefn.RemoveRecipeSuffix(parameter1) + parameter2 + ")";
                    Execute(consoleWriteLine);
                }
            }
            GUI.EndScrollView();

        }
        else
        {
            // This view is wider (550 px) than the one on the plain item page.
            itemScrollbar = GUI.BeginScrollView(new Rect(0, 95, 550, 500), itemScrollbar, new Rect(0, 0, 500, numberOfItemElements * distanceBetweenElements));

            for (int i = 0; i < comboBoxItemDefinition.Length; i++)
            {
                if (GUI.Button(new Rect(0, i * distanceBetweenElements, 200, distanceBetweenElements), comboBoxItemDefinition[i].text, "Box"))
                {
                    descriptor = comboBoxItemDefinition[i].text;
                    parameter1 = "\"" + descriptor + "\",";
                    parameter2 = "1";
                    consoleWriteLine = "GiveItem(" + parameter1 + parameter2 + ")";
                    Execute(consoleWriteLine);
                }
            }
            GUI.EndScrollView();
        }
        GUILayout.EndArea();
    }

    private void ShowSidequests()
    {
        // The available list is placed at yPos+100 and the active list at yPos+200, and buttons in
        // each area start a further 100 px down.
        GUILayout.BeginArea(new Rect(xPos, yPos + ScrollViewOffsetY, 500, 1000));
        GUILayout.Label(" Available Sidequests: ");
        for (int i = 0; i < availableSideQuestDefinitions.Count; i++)
        {
            if (GUI.Button(new Rect(0, ScrollViewOffsetY + i * distanceBetweenElements, 200, distanceBetweenElements), availableSideQuestDefinitions[i].text, "Box"))
            {
                descriptor = availableSideQuestDefinitions[i].text;
                parameter1 = "\"" + descriptor + "\"";
                consoleWriteLine = "StartQuest(" + parameter1 + ")";
                Execute(consoleWriteLine);
                // Both lists are rebuilt after the command is sent, so the next frame reflects the
                // quest that was started.
                SetAvailableSideQuestList();
                SetActiveSideQuestList();
            }
        }
        GUILayout.EndArea();
        GUILayout.BeginArea(new Rect(xPos, yPos + 200, 500, 1000));
        GUILayout.Label(" Active Sidequests: ");
        for (int i = 0; i < activeSideQuestDefinitions.Count; i++)
        {
            if (GUI.Button(new Rect(0, ScrollViewOffsetY + i * distanceBetweenElements, 200, distanceBetweenElements), activeSideQuestDefinitions[i].text, "Box"))
            {
                descriptor = activeSideQuestDefinitions[i].text;
                parameter1 = "\"" + descriptor + "\"";
                // The command sends the row's position in the active list, not the quest key.
                consoleWriteLine = "CompleteCertainSideQuest(" + i + ")";

                Execute(consoleWriteLine);
                SetAvailableSideQuestList();
                SetActiveSideQuestList();
            }
        }
        GUILayout.EndArea();
    }

    private void ShowMap()
    {
        // Runs only on the first draw: regions are loaded once and never refreshed, and one
        // ITM_Map item is granted.
        if (mapInit == false)
        {
            Regions = GameCore.Instance.RegionController.ReturnRegions();
            mapInit = true;
            ItemManager.Instance.UpdateItem("ITM_Map", 1);
        }

        if (Regions.Count > 0)
        {
            GUILayout.BeginArea(new Rect(xPos, yPos + ScrollViewOffsetY, 450, 1000));
            if (GUI.Button(new Rect(0, 0, 170, distanceBetweenElements), mapSetState.ToString(), "Box"))
            {
            
                // Steps through the states by enum arithmetic. From Map_SetKnownState (3), adding
                // 1 gives 4, which is above 3 and wraps back to Map_SetExplorableState.
                mapSetState = mapSetState + 1;
                int stateCount = (int)mapSetState;
                if (stateCount > 3)
                {
                    mapSetState = MapSetState.Map_SetExplorableState;
                }
            }
            if (GUI.Button(new Rect(172, 0, 70, distanceBetweenElements), mapBoolState.ToString(), "Box"))
            {
                mapBoolState = !mapBoolState;
            }
            itemScrollbar = GUI.BeginScrollView(new Rect(0, ScrollViewOffsetY, 220, 500), itemScrollbar, new Rect(0, 0, 200, Regions.Count * distanceBetweenElements));

            int z = 0;
            foreach (KeyValuePair<string, string> r in Regions)
            {
                if (GUI.Button(new Rect(0, z * distanceBetweenElements, 200, distanceBetweenElements), r.Value, "Box"))
                {
                    parameter1 = "\"" + r.Key + "\",";
                    parameter2 = mapBoolState.ToString();
                    // The command name is the enum member's name, and bool.ToString gives "True"
                    // or "False", for example Map_SetEngineState("key",False).
                    consoleWriteLine = mapSetState.ToString() + "(" + parameter1 + parameter2 + ")";
                    Execute(consoleWriteLine);
                }
                z++;
            }
            GUI.EndScrollView();
            GUILayout.EndArea();
        }
    }
    /// <summary>
    /// When set, quick search keeps only names that also contain "recipe".
    /// </summary>
    bool SearchItemsOnlyRecipe = false;

    private void checkForItemMatches(string itemWriteLine)
    {
        List<GUIContent> guiList = new List<GUIContent>();
        for (int i = 0; i < comboBoxItemDefinition.Length; i++)
        { 
           // Matching is a case-insensitive substring test against each item key.
           bool contains = Utils.Contains(comboBoxItemDefinition[i].text, itemWriteLine, StringComparison.OrdinalIgnoreCase) ;
            if (SearchItemsOnlyRecipe)
            {
                if (Utils.Contains(comboBoxItemDefinition[i].text, "recipe", StringComparison.OrdinalIgnoreCase) && contains)
                {
                    guiList.Add(comboBoxItemDefinition[i]);
                }
            }
            else if (contains)
            {
                guiList.Add(comboBoxItemDefinition[i]);
            }
           
        }
        // The whole result replaces QuickSearchItems. An empty result makes the item pages fall
        // back to the full list.
        QuickSearchItems = guiList.ToArray();
    }

    private  void Execute(string commands)
    {
        // A transaction named "DeveloperConsole" is opened before the commands run, and the
        // completion callback force-ends it.
        RequestManager.Instance.UserTransactionStack.Start(GameCore.Instance.SmartFox, "DeveloperConsole", null);
        CommandManager.Instance.ExecuteCommands(commands, () =>
        {
            RequestManager.Instance.UserTransactionStack.Debug_ForceEnd();
        });
    }
}
