/*
 * Owns the game's UI panels. It instantiates panel prefabs by full type name from a serialized
 * list of resource paths and caches the loaded prefabs. It tracks what is on screen as one modal
 * panel, a list of non-modal panels, and a stack of hidden panels waiting their turn. Show and the
 * AddToShowStack methods each create a fresh instance under the UI camera. OnPanelHide takes
 * panels out of tracking, fires the hide and empty events, and after the hiding panel's time to
 * hide plus 0.4 seconds pops the next stacked panel if no modal panel is up.
 */
using UnityEngine;
using System;
using ExeQ;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security;

public class UIGamePanelManager : MonoBehaviour {
    [Serializable]
    public class PanelData {

        /// <summary>
        /// Full type name of the panel class, as returned by GetTypeName; lookups compare it by
        /// exact string equality.
        /// </summary>
        public string Type;
        public string Path;
        /// <summary>
        /// Decides whether PreCachePanelsCoroutine loads this prefab up front; Normal entries are
        /// only loaded on first use.
        /// </summary>
        public PanelLoadMode LoadMode;

        public PanelData(string type, string path, PanelLoadMode loadMode = PanelLoadMode.Normal) {
            Type = type;
            Path = path;
            LoadMode = loadMode;
        }
    }

    public enum PanelLoadMode {
        Normal,
        BattleAlwaysLoaded,
        ExplorableAlwaysLoaded,
        AlwaysLoaded,
    }

    [SerializeField, HideInInspector]
    List<PanelData> panelPaths;

    /// <summary>
    /// Loaded prefabs keyed by full type name, not live instances; every Show still instantiates a
    /// new copy from here.
    /// </summary>
    Dictionary<String, UIGamePanel> cachedPanels;

    GameEvent<UIGamePanel> onShow = new GameEvent<UIGamePanel>();

    public UIHUDPanel TheHUD { get; private set; }
    /// <summary>
    /// While true, ShowHUD and HideHUD do nothing; only ShowHUDOverride clears it.
    /// </summary>
    bool hudOverride;

    /// <summary>
    /// Panels created hidden by AddToShowStack; TryToShowNextInStack pops them last-in first-out.
    /// </summary>
    Stack<UIGamePanel> showStack = new Stack<UIGamePanel>();

    /// <summary>
    /// The one modal panel, or null. Panels popped from the show stack are also placed here.
    /// </summary>
    UIGamePanel currentPanel;
    List<UIGamePanel> nonModalPanels;

    // Single panel for highlighting all player chat bubbles, separate from all the npc stuff
    UIGamePanel currentPlayerChatPanel;

    // Dictionary of npc dialog panels
    Dictionary<string, UIBanterPanel> npcDialogPanels = new Dictionary<string, UIBanterPanel>();

    public UICamera theUICamera {
        get { return uiCamera;  }
    }

    UICamera uiCamera;

    static UnityEngine.Object uiPrefab;

    public ISubscribableGameEvent<UIGamePanel> OnShow {
        get { return onShow; }
    }

    GameEvent<UIGamePanel> onHide = new GameEvent<UIGamePanel>();
    public ISubscribableGameEvent<UIGamePanel> OnHide {
        get { return onHide; }
    }

    GameEvent<UIGamePanelManager> onEmpty = new GameEvent<UIGamePanelManager>();
    public ISubscribableGameEvent<UIGamePanelManager> OnEmpty {
        get { return onEmpty; }
    }

    public static UIGamePanelManager Instance { get; private set; }

    private static GameEvent<UIGamePanelManager> onCreate = new GameEvent<UIGamePanelManager>();
    public static ISubscribableGameEvent<UIGamePanelManager> OnCreate {
        get { return onCreate; }
    }

    /// <summary>
    /// Loads and instantiates the UI prefab, whose Awake registers it as Instance and builds the
    /// HUD. It then waits for precaching to finish before calling onComplete, so the callback runs
    /// at least three frames later.
    /// </summary>
    public static IEnumerator InstantiateUICoroutine(bool explorable, Action onComplete = null) {
        GameObject go = Instantiate(Resources.Load("Prefabs/UI")) as GameObject;
        var ui = go.GetComponent<UIGamePanelManager>();
        yield return ui.StartCoroutine(ui.PreCachePanelsCoroutine(explorable));

        if (onComplete != null) {
            onComplete();
        }
    }

    void Awake() {
        // Subscribers to onCreate run here, before the camera lookup, the caches and the HUD below
        // exist.
        Instance = this;
        onCreate.Fire(this);

        if (!uiCamera) {
            uiCamera = GetComponentInChildren<UICamera>();
        }

        // The caches must exist and uiCamera must be set before InitHUD, since InstantiatePanel
        // reads both.
        cachedPanels = new Dictionary<string, UIGamePanel>();
        nonModalPanels = new List<UIGamePanel>();
        InitHUD();

        StatsManager.Instance.LevelUpEvent.Subscribe(OnLevelUp);
    }

    /// <summary>
    /// Destroys every instance the manager still tracks: the modal panel, each live non-modal panel
    /// and all stacked panels.
    /// </summary>
    void OnDestroy() {
        Instance = null;

        // Checks Exists first so the unsubscribe is skipped when StatsManager is already gone.
        if (StatsManager.Exists) {
            StatsManager.Instance.LevelUpEvent.Unsubscribe(OnLevelUp);
        }

        if (currentPanel) {
            Destroy(currentPanel.gameObject);
        }

        foreach (UIGamePanel panel in nonModalPanels) {
            if (!panel) {
                continue;
            }

            Destroy(panel.gameObject);
        }

        while (showStack.Count > 0) {
            Destroy(showStack.Pop().gameObject);
        }
    }

    public List<PanelData> GetPanelPaths() {
        // Returns a copy of the list, but the PanelData objects themselves are shared, so editing
        // an entry changes the stored one.
        return new List<PanelData>(panelPaths);
    }

    public void UpdatePanelPaths(List<PanelData> data) {
        panelPaths = new List<PanelData>(data);
    }

    /// <summary>
    /// Keys use the full name including namespace, so panelPaths Type strings must be written the
    /// same way. A null type gives a null key.
    /// </summary>
    static string GetTypeName(Type t) {
        return t == null ? null : t.FullName;
    }

    T InstantiatePanel<T>() 
        where T : UIGamePanel {

        return InstantiatePanel(GetTypeName(typeof(T))) as T;
    }

    /// <summary>
    /// Checks the cache first. On a miss it finds the panelPaths entry with the same type name,
    /// loads it from Resources and stores it. It throws NullReferenceException when no entry or
    /// path exists, or when the loaded component's exact type differs from the entry, so a prefab
    /// carrying a subclass or a different panel is rejected.
    /// </summary>
    UIGamePanel LoadPanelPrefab(string typeName) {
        UIGamePanel prefab;
        if (cachedPanels.TryGetValue(typeName, out prefab)) {
            return prefab;
        }

        PanelData data = panelPaths.Find(p => { return p.Type == typeName; });
        if (data == null || string.IsNullOrEmpty(data.Path)) {
            throw new NullReferenceException("[UI] Could not instantiate " + typeName + " prefab, needs to be set in " + GetType().Name + " inspector");
        }

        prefab = Resources.Load<UIGamePanel>(data.Path);
        if (!prefab || GetTypeName(prefab.GetType()) != data.Type) {
            throw new NullReferenceException("[UI] Could not load " + typeName + " prefab from resources path \"" + data.Path + "\", either doesn't exist or is wrong panel type");
        }

        cachedPanels[typeName] = prefab;
        return prefab;
    }

    UIGamePanel InstantiatePanel(string typeName) {
        UIGamePanel prefab = LoadPanelPrefab(typeName);

        UIGamePanel instance = Instantiate(prefab) as UIGamePanel;
        if (!instance) {
            throw new NullReferenceException("[UI] Could not instantiate " + typeName + " instance, prefab might not be a game panel");
        }

        // Parents each instance under the UI camera; DismissAllDialogueBubbles later searches this
        // hierarchy.
        uiCamera.transform.AddChild(instance.transform, true);
        return instance;
    }

    /// <summary>
    /// Loads every prefab whose LoadMode matches the scene: BattleAlwaysLoaded when explorable is
    /// false, ExplorableAlwaysLoaded when true, AlwaysLoaded always, and Normal never. The prefabs
    /// stay cached; the instances made along the way live three frames and are then destroyed.
    /// </summary>
    IEnumerator PreCachePanelsCoroutine(bool explorable) {
        List<UIGamePanel> instantiated = new List<UIGamePanel>();

        foreach (PanelData p in panelPaths) {
            bool shouldCache = false;
            switch (p.LoadMode) {
                case PanelLoadMode.BattleAlwaysLoaded:
                    shouldCache = !explorable;
                    break;
                case PanelLoadMode.ExplorableAlwaysLoaded:
                    shouldCache = explorable;
                    break;
                case PanelLoadMode.AlwaysLoaded:
                    shouldCache = true;
                    break;
            }

            // The ContainsKey check means a type that is already cached, or listed twice, is
            // instantiated at most once. For example, with two AlwaysLoaded entries for the same
            // type, the first caches it and the second is skipped.
            if (shouldCache && !cachedPanels.ContainsKey(p.Type)) {
                instantiated.Add(InstantiatePanel(p.Type));
            }
        }

        yield return null;
        yield return null;
        yield return null;

        foreach (UIGamePanel p in instantiated) {
            Destroy(p.gameObject);
        }
    }

    /// <summary>
    /// Destroys whichever manager Instance points at, not necessarily this one.
    /// </summary>
    public void Cleanup() {
        if (Instance) {
            Destroy(Instance.gameObject);
            Instance = null;
        }
    }

    /// <summary>
    /// The modal lookup returns the current panel only if it is a T, else null. The non-modal
    /// search uses 'is', so subclasses of T match and the first one shown wins.
    /// </summary>
    public T GetPanel<T>(bool modal = false)
        where T : UIGamePanel {

        if (modal) {
            return currentPanel as T;
        }

        return nonModalPanels.Find(p => p is T) as T;
    }

    public UIGamePanel GetPanel(Type type, bool modal = false) {
        if (modal) {
            return currentPanel;
        }

        // Unlike GetPanel<T>, this needs the exact runtime type; subclasses don't match.
        return nonModalPanels.Find(p => p.GetType() == type);
    }

    public void Toggle(Type type, bool modal = false) {
        if (IsPanelShowing(type)) {
            Hide(type);
        } else {
            Show(type, modal);
        }
    }

    public T Show<T>(bool modal = false) where T : UIGamePanel {
        return Show(typeof(T), modal) as T;
    }

    /// <summary>
    /// Each call instantiates a new panel, so showing the same non-modal type twice tracks two
    /// instances. A null type returns null without doing anything.
    /// </summary>
    public UIGamePanel Show(Type type, bool modal = false) {
        if (type == null) {
            return null;
        }

        string typeName = GetTypeName(type);
        Debug.Log("[UI] Showing panel of type " + typeName + " modal=" + modal);
        UIGamePanel panel = InstantiatePanel(typeName);

        if (modal) {
            // Only one modal panel is kept: the one already up is hidden before the new one
            // replaces it.
            if (IsModalShowing()) {
                HideModal();
            }

            currentPanel = panel;
            panel.IsNonModal = false;
        }
        else {
            nonModalPanels.Add(panel);
            panel.IsNonModal = true;
        }

        // onShow subscribers see the panel after its own Show has run.
        panel.Show();
        onShow.Fire(panel);
        return panel;
    }

    public bool IsModalShowing() {
        return currentPanel != null; 
    }

    public bool IsPanelShowing() {
        // Panels waiting in the show stack are not counted.
        return IsModalShowing() || nonModalPanels.Count > 0;
    }

    public bool IsNotificationOrConfirmationPanelShowing() {
        return IsPanelShowing<GenericNotificationPanel>() || IsPanelShowing<GenericConfirmationPanel>();
    }

    public bool IsPanelShowing<T>() {
        return IsPanelShowing(typeof(T));
    }

    public bool IsPanelShowing(Type type) {
        if (IsModalShowing() && currentPanel.GetType() == type) {
            return true;
        }

        if (nonModalPanels.Exists(p => p.GetType() == type)) {
            return true;
        }

        return false;
    }

    public void HideAll(Type exclusionType = null)
    {
        // The modal panel is hidden even if it matches exclusionType. The exclusion applies only
        // to non-modal panels, and a null exclusionType excludes nothing.
        HideModal();

        // Iterates a copy, since OnPanelHide removes entries from nonModalPanels and would break a
        // live enumeration if a panel's Hide reaches it.
        List<UIGamePanel> nonModalPanel = new List<UIGamePanel>(nonModalPanels);

        foreach (UIGamePanel panel in nonModalPanel)
        {

            if (!panel || panel.GetType() == exclusionType)
            {
                continue;
            }

            panel.Hide();
        }
    }

    /// <summary>
    /// Checks the modal panel first, so when both a modal and a non-modal T are up only the modal
    /// one is hidden.
    /// </summary>
    public void Hide<T>() where T : UIGamePanel {
        T panel = currentPanel as T;
        if (!panel) {
            panel = nonModalPanels.Find(p => p is T) as T;
        }

        if (panel) {
            panel.Hide();
        }
    }

    public void Hide(Type type) {
        UIGamePanel panel = IsModalShowing() && currentPanel.GetType() == type ? currentPanel : GetPanel(type);
        if (panel) {
            panel.Hide();
        }
    }

    public void HideModal() {
        if (IsModalShowing()) {
            currentPanel.Hide();
        }
    }

    /// <summary>
    /// Takes a hiding panel out of tracking, fires onEmpty when nothing remains showing, then
    /// onHide, then schedules the next stacked panel. It throws on null. A non-modal panel that
    /// wasn't tracked is only logged, and a modal panel other than currentPanel leaves currentPanel
    /// as it is.
    /// </summary>
    public void OnPanelHide(UIGamePanel panel) {
        if (!panel) {
            throw new ArgumentNullException();
        }

        if (panel.IsNonModal) {
            if (!nonModalPanels.Remove(panel)) {
                Debug.LogWarning("[UI] Hiding panel of type " + panel + " that wasn't showing");
            }
        }
        else if (panel == currentPanel) {
            currentPanel = null;
        }

        if (!IsPanelShowing() && onEmpty != null) {
            onEmpty.Fire(this);
        }

        onHide.Fire(panel);
        // Delay example: a level-up panel reports its base time plus 3 seconds, so the next
        // stacked panel waits that total plus 0.4 seconds.
        StartCoroutine(ShowNextInStackCoroutine(panel.CalculateTimeToHide() + 0.4f));
    }

    public T AddToShowStack<T>() where T : UIGamePanel {
        string typeName = GetTypeName(typeof(T));

        Debug.Log("[UI] Adding to show stack panel of type " + typeName);
        T panel = InstantiatePanel<T>();

        panel.gameObject.SetActive(false);
        showStack.Push(panel);
        return panel;
    }

    public UIGamePanel AddToShowStack(Type type) {
        string typeName = GetTypeName(type);

        Debug.Log("[UI] Adding to show stack panel of type " + typeName);
        UIGamePanel panel = InstantiatePanel(typeName);

        panel.gameObject.SetActive(false);
        showStack.Push(panel);
        return panel;
    }

    /// <summary>
    /// Pops one stacked panel and shows it as the modal panel. When the stack is empty it runs and
    /// clears the queued empty-stack actions once, then fires onEmpty. A destroyed panel popped
    /// from the stack is dropped, and null is returned without trying the next one.
    /// </summary>
    public UIGamePanel TryToShowNextInStack() {
        if (!showStack.Any()) {
            if (executeOnEmptyStack != null) {
                executeOnEmptyStack();
                executeOnEmptyStack = null;
            }
            if (onEmpty != null) {
                onEmpty.Fire(this);
            }
            return null;
        }

        var panel = showStack.Pop();
        if (!panel) {
            return null;
        }

        currentPanel = panel;

        panel.Show();
        return panel;
    }

    /// <summary>
    /// Multicast delegate; actions added with ExecuteWhenStackIsEmpty accumulate until
    /// TryToShowNextInStack next finds the stack empty.
    /// </summary>
    private Action executeOnEmptyStack;

    public void ExecuteWhenStackIsEmpty(Action action) {
        if (action == null) {
            return;
        }

        executeOnEmptyStack += action;
    }

    IEnumerator ShowNextInStackCoroutine(float delay) {
        if (delay > 0) {
            yield return new WaitForSeconds(delay);
        }

        // Skips the stack while a modal panel is up; the stack is tried again when a later hide
        // schedules this coroutine.
        if (currentPanel == null) {
            TryToShowNextInStack();
        }
    }

    /// <summary>
    /// Creates a new HUD instance on each call and resets the override lock.
    /// </summary>
    public void InitHUD() {
        TheHUD = InstantiatePanel<UIHUDPanel>();
        TheHUD.UIQuestIcons.PopulateSideQuests();
        hudOverride = false;
        TheHUD.Show();
    }

    public void ShowHUD() {
        if (!hudOverride)
            TheHUD.Show();
    }

    public void HideHUD() {
        if (!hudOverride)
            TheHUD.Hide();
    }

    /// <summary>
    /// Releases the lock set by HideHUDOverride and shows the HUD; ShowHUD and HideHUD take effect
    /// again after this.
    /// </summary>
    public void ShowHUDOverride() {
        if (!hudOverride)
            Debug.LogError("HUD Lock Override Show called when not in override mode... DON'T DO THIS!!!!!");

        Debug.LogWarning("HUD Unlock Override Hide");
        hudOverride = false;
        TheHUD.Show();
    }

    /// <summary>
    /// Hides the HUD and locks it, so ShowHUD and HideHUD are ignored until ShowHUDOverride.
    /// </summary>
    public void HideHUDOverride() {
        if (hudOverride)
            Debug.LogError("HUD Lock Override Hide called when already in override mode... DON'T DO THIS!!!!!", this);

        TheHUD.Hide();

        hudOverride = true;
        Debug.LogWarning("HUD Lock Override Hide");
    }


    // ****************************
    // Dialog Calls
    // ****************************
    public bool IsNpcInDialog(string npcKey, bool foregroundDialog = true, bool backgroundDialog = true) {
        // True only when a panel is stored for npcKey, it still exists, and the matching flag
        // enables its DialogType. A null or empty key, or a destroyed panel, gives false.
        if (!string.IsNullOrEmpty(npcKey) && npcDialogPanels.ContainsKey(npcKey)) {
            UIBanterPanel result = npcDialogPanels[npcKey];

            if (result != null) {
                if (result.DialogType == UIDialog.DialogType.Foreground && foregroundDialog) {
                    return true;
                }
                else if (result.DialogType == UIDialog.DialogType.Background && backgroundDialog) {
                    return true;
                }
            }

            return false;
        }
        else {
            return false;
        }
    }

    /// <summary>
    /// Always shown modal, so any modal panel already up is hidden first.
    /// </summary>
    public UIDialogPanel BeginDialog(InteractionSystem.Actions.CutsceneCameraSettings camSettings, ExeQ.ExecutionGraph graph, float autoCompleteTime = 0) {
        var pan = Show<UIDialogPanel>(true);
        pan.BeginDialog(camSettings, graph, autoCompleteTime);
        return pan;
    }

    public UIBanterPanel BeginBanter(ExeQ.ExecutionGraph graph, Transform actor, VisualAvatar avatar, UIDialog.DialogType dialogType, string npcKey = "", DialogOptions options = null) {
        // Foreground banter is shown modal, Background banter non-modal.
        var pan = Show<UIBanterPanel>(dialogType == UIDialog.DialogType.Foreground);
        pan.BeginDialog(graph, actor, avatar, dialogType, options);

        // Storing under npcKey replaces any earlier panel for that NPC. Without a key, the panel
        // isn't tracked for the NPC calls below.
        if (!string.IsNullOrEmpty(npcKey)) {
            npcDialogPanels[npcKey] = pan;
        }

        return pan;
    }

    /// <summary>
    /// Same as above, with no avatar and no NPC tracking.
    /// </summary>
    public UIBanterPanel BeginBanter(ExeQ.ExecutionGraph graph, Transform actor, UIDialog.DialogType dialogType, DialogOptions options = null) {
        var pan = Show<UIBanterPanel>(dialogType == UIDialog.DialogType.Foreground);
        pan.BeginDialog(graph, actor, null, dialogType, options);
        return pan;
    }

    /// <summary>
    /// When the dialog's next node is the end node, advancing with Next lets the graph reach it;
    /// otherwise the panel is ended directly. Nothing happens for an unknown key or a destroyed
    /// panel.
    /// </summary>
    public void EndNPCDialog(string npcKey) {
        if (npcDialogPanels.ContainsKey(npcKey) && npcDialogPanels[npcKey] != null) {
            UIBanterPanel dialogPanel = npcDialogPanels[npcKey];

            if (dialogPanel.dialogUI != null && dialogPanel.dialogGraph != null && dialogPanel.dialogUI.NextNodeIsEnd()) {
                dialogPanel.dialogUI.Next();
            }
            else {
                dialogPanel.EndDialog();
            }
        }
    }

    /// <summary>
    /// Entries stay in npcDialogPanels after hiding; the check below skips destroyed ones.
    /// </summary>
    public void HideAllDialog() {
        foreach (UIGamePanel panel in npcDialogPanels.Values) {
            if (panel) {
                panel.Hide();
            }
        }
    }

    /// <summary>
    /// Advances only dialogs whose next node is the end; others are left as they are.
    /// </summary>
    public void AdvanceAllDialog() {
        foreach (UIGamePanel panel in npcDialogPanels.Values) {
            if (panel is UIBanterPanel) {
                UIBanterPanel banterPanel = (UIBanterPanel)panel;
                if ((banterPanel != null) && (banterPanel.dialogUI != null) && (banterPanel.dialogGraph != null) && (banterPanel.dialogUI.NextNodeIsEnd())) {
                    banterPanel.dialogUI.Next();
                }
            }
            else if (panel is UIDialogPanel) {
                throw new Exception("Panel was a dialogue panel not a banter panel.");
            }
        }
    }

    // SIMPLE specialized version of the Dialog code for just showing a text bubble over an actor that fades
    public UIBanterPanel SpawnChatBubble(string text, VisualAvatar actor, DialogOptions options, string phraseType = "") {
        // Both values are XML-escaped so that markup characters in the text can't break the graph,
        // e.g. "a<b" becomes "a&lt;b".
        string temp = string.Format(@"<exg name='example1' >
                      <node id='0' type='Dialogue' emotion='{0}'>
                        <text> {1} </text>
                      </node> 
                    </exg>", SecurityElement.Escape(phraseType), SecurityElement.Escape(text));

        // Turns the markup into a one-node graph, which the banter panel plays as background
        // dialog.
        XMLNode xml = Xml.XMLNodeHandler.convert(temp);
        var graph = new ExecutionGraph();
        graph.FromXML(xml);

        // Shown non-modal and not stored by NPC key, so IsNpcInDialog and EndNPCDialog don't see
        // it.
        var pan = Show<UIBanterPanel>(false);
        pan.BeginDialog(graph, actor.transform, actor, UIDialog.DialogType.Background, options);

        return pan;
    }

    /// <summary>
    /// Player bubbles bypass Show: the instance isn't added to modal or non-modal tracking, and
    /// onShow isn't fired. A null actor is logged and ignored.
    /// </summary>
    public void PlayerChatBubble(string text, BasePlayer actor, DialogOptions.Originator originator) {
        if (actor == null) {
            Debug.Log("[AVA.CHAT] avatar does not exist. Returning.");
            return;
        }

         string temp = string.Format(@"<exg name='example1' >
					  <node id='0' type='Dialogue'>
						<text> {0} </text>
					  </node> 
					</exg>", SecurityElement.Escape(text));
 
        XMLNode xml = Xml.XMLNodeHandler.convert(temp);
        var graph = new ExecutionGraph();
        graph.FromXML(xml);
 
        var pan = InstantiatePanel<UIBanterPanel>();
        pan.IsNonModal = false;
        // Each bubble draws one depth above the last player bubble, so newer ones sit on top. The
        // first bubble, or one created after the last was destroyed, gets 5; for example, three
        // bubbles in a row get 5, 6 and 7.
        pan.GetComponentInChildren<UIPanel>().depth = currentPlayerChatPanel ? currentPlayerChatPanel.GetComponentInChildren<UIPanel>().depth + 1 : 5;
        currentPlayerChatPanel = pan;
 
        DialogOptions playerChatOptions = new DialogOptions();
        playerChatOptions.originator = originator;
        playerChatOptions.isPlayerChat = true;
        // Anchors the bubble at SpeechPoint, falling back to the actor's transform.
        pan.BeginDialog(graph, actor.SpeechPoint ?? actor.transform, actor.avatar, UIDialog.DialogType.Background, playerChatOptions);
    }

    public void DismissAllDialogueBubbles() {
        // Searches children of this object, where InstantiatePanel parents every panel. Without
        // the includeInactive flag, only active bubbles are found.
        UIBanterPanel[] bubbles = GetComponentsInChildren<UIBanterPanel>();
        if (bubbles != null) {
            for (int i = 0; i < bubbles.Length; ++i) {
                bubbles[i].Hide();
            }
        }
    }

    private void OnLevelUp(int newLevelId) {
        StartCoroutine(OnLevelUpCoroutine(newLevelId));
    }

    /// <summary>
    /// Waits one frame, then until the HUD's RP bar stops moving, so the panel appears after the
    /// bar animation. With a modal panel up, the level-up panel is stacked instead and appears once
    /// that panel hides.
    /// </summary>
    private IEnumerator OnLevelUpCoroutine(int newLevelId) {
        yield return null;

        while (TheHUD.UIRPBar.IsSliderMoving) {
            yield return null;
        }

        UILevelUpPanel panel;
        if (currentPanel == null) {
            panel = Show<UILevelUpPanel>(modal: false);
        }
        else {
            panel = AddToShowStack<UILevelUpPanel>();
        }

        if (panel == null) {
            yield break;
        }

        // Level data is looked up at newLevelId - 1; for example, reaching level 5 reads cached
        // entry 4. Rewards are only built when that entry has a non-empty Rewards string;
        // otherwise Populate gets a null package.
        CharacterLevelData data = StatsManager.Instance.GetCachedLevelData(newLevelId - 1);
        Item.Package package = null;
        if (data != null && !string.IsNullOrEmpty(data.Rewards)) {
            package = data.ReturnRewardsAsPackage();
        }

        panel.Populate(newLevelId, package);
    }
}
