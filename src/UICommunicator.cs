/*
 * Runs the HUD communicator: an avatar view through AvatarCamera, a dialog box and a
 * ring-and-answer flow for quests. Ring stores the quest, and AnswerRingingWhenReady waits for
 * blocking panels to close before AnswerRinging opens the current task's initial dialogue.
 * ShowDialog and SaySomething switch the view to an NPC and subscribe EndDialog. EndDialog shows a
 * new-quest panel when due, returns to the player view and restores HUD elements. The shared
 * quest, currentAvatar, IsDialogShowing and IsRinging decide which avatar and dialogue appear.
 */
using System.Collections;
using ExeQ;
using QuestSystem;
using UnityEngine;
using Xml;
using Action = System.Action;

public class UICommunicator : UIHUDElement
{
    public delegate void HUDStateChange(string state);
    /// <summary>
    /// Starts as an empty lambda so it can be raised without a null check; it receives the quest
    /// type on updates and CommunicatorOff when a dialog ends.
    /// </summary>
    public event HUDStateChange hudChange = (a) => { };

    public UISprite Cover;
    public UIWidget NewspaperClippingWidget;
    public UISprite NewspaperClipping;
    public GameObject UILabelQuestGameObject;
   
    public VisualAvatar Avatar;
    public VisualAvatar NpcAvatar;
    private VisualAvatar currentAvatar;
    public Camera AvatarCamera;

    public ExecutionGraph dialog;
    public UIDialog dialogUI;
    public Vector3 dialogLocalPosition;
    public UITexture npcTexture;
    public UITexture playerTexture;
    
    public bool IsDialogShowing;
    public bool IsQuestShowing;
    public bool IsRinging;

    Quest quest;
    public Animation ringAnimation;

    public GameObject dialogLight;
    public GameObject questLight;

    private const float telegraphAnchorPosition = -366;
    private const string npcLoadingImage = "GUI/UI_HUD_ItemLoadingSwirley";
    /// <summary>
    /// {0} is the NPC key, so key X gives SND_Dialogue_X_QuestIssued.
    /// </summary>
    private const string dialogueSoundKey = "SND_Dialogue_{0}_QuestIssued";

    /// <summary>
    /// UpdateVisual reloads NpcAvatar only when the quest's NPC key differs from this.
    /// </summary>
    private string lastNpcKey = string.Empty;

    /// <summary>
    /// Make a ShowCover or expansion call that arrives while one is running return at once instead
    /// of overlapping.
    /// </summary>
    private bool showingCoverCoroutineRunning;
    private bool showNewspaperCoroutineRunning;

    protected override void Start()
    {
        StartCoroutine(Init());
    }

    /// <summary>
    /// Hides the dialog, lights and cover at once, then waits frame by frame for QuestManager to be
    /// ready before showing the player avatar.
    /// </summary>
    private IEnumerator Init()
    {
        dialogUI.gameObject.SetActive(false);
        dialogLocalPosition = new Vector3(0.0f, 22.0f, 0.0f);
        questLight.SetActive(false);
        dialogLight.SetActive(false);
        Cover.gameObject.SetActive(false);
        while (!QuestManager.Instance.Ready)
        {
            yield return 0;
        }
        UpdateVisual();
    }

    public void UpdateAvatar()
    {
        if (Avatar != null)
        {
            Avatar.ChangePc(Singleton<GameCore>.Instance.PlayerAvatarConfig.ToString());
        }
    }

    /// <summary>
    /// With no quest, switches to the player avatar and frames its head. With a quest, it records
    /// the quest, raises hudChange with its type and picks the NPC: the current task's NPC for
    /// MAIN, the giver for SIDE. The NPC is shown only while a dialog is showing.
    /// </summary>
    public void UpdateVisual(Quest q = null)
    {
        if (null == q)
        {
            if (Avatar != null)
            {
                Avatar.ChangePc(Singleton<GameCore>.Instance.PlayerAvatarConfig.ToString());
                ShowPlayer(true, false);
            }
            playerTexture.gameObject.SetActive(true);
            npcTexture.gameObject.SetActive(false);
            currentAvatar = Avatar;
            StartCoroutine(AdjustCameraToShowHead());
            return;
        }

        if (null != q)
        {
            quest = q;
            string npcKey = null;

            hudChange(q.QuestType.ToString());

            if (quest.QuestType == QuestType.MAIN)
            {
                if (quest.CurrentTask != null)
                {
                    npcKey = quest.CurrentTask.npcKey;
                }
            }
            else if (quest.QuestType == QuestType.SIDE)
            {
                npcKey = quest.GiverKey;
            }

            if (string.IsNullOrEmpty(npcKey))
            {
                Debug.LogError("No NPC for this quest/task");
            }

            if (IsDialogShowing)
            {
                currentAvatar = NpcAvatar;
                ShowNpc(true, false);

                // Only change the avatar when the npckeys have changed
                if (lastNpcKey != npcKey)
                {
                    NpcAvatar.ChangeNpc("Bundle:" + npcKey);
                }

                // The changed flag is computed before lastNpcKey is updated below.
                StartCoroutine(AdjustCameraToShowHead(lastNpcKey != npcKey));

                lastNpcKey = npcKey;
            }
        }
    }

    /// <summary>
    /// force reapplies the switch even when the player is already current; the height adjustment
    /// has no effect until the avatar is Ready.
    /// </summary>
    public void ShowPlayer(bool force = false, bool adjustforHead = true)
    {
        if (currentAvatar != Avatar || force)
        {
            Avatar.gameObject.SetActive(true);
            NpcAvatar.gameObject.SetActive(false);
            currentAvatar = Avatar;
            if (adjustforHead) AdjustCameraHeight();
        }
    }

    public void ShowNpc(bool force = false, bool adjustforHead = true)
    {
        if (currentAvatar != NpcAvatar || force)
        {
            Avatar.gameObject.SetActive(false);
            NpcAvatar.gameObject.SetActive(true);
            currentAvatar = NpcAvatar;
            if (adjustforHead) AdjustCameraHeight();
        }
    }
    
    /// <summary>
    /// Waits until an avatar is set and Ready, with an extra frame first for an NPC. For an NPC it
    /// also hides the name tag and waits one more frame before placing the camera.
    /// </summary>
    private IEnumerator AdjustCameraToShowHead( bool npcChanged = false)
    {
        if (currentAvatar == NpcAvatar)
            yield return null;
        while (currentAvatar == null || !currentAvatar.Ready)
        {
            yield return null;
        }

        if ( currentAvatar == NpcAvatar )
        {
            npcTexture.gameObject.SetActive(false);
            playerTexture.gameObject.SetActive(true);

            NameTag nametag = currentAvatar.GetComponentInChildren<NameTag>();

            if ( nametag != null )
            {
                nametag.Toggle(false);
            }

            // wait a frame then try and do the camera stuff
            yield return null;
        }

        AdjustCameraHeight();
    }

    /// <summary>
    /// Places the camera 2 units in front of the avatar along its forward axis, at the height of
    /// its CommunicatorTargetPoint or else its Mask attachment point. An avatar at the origin
    /// facing +Z with the point at y 1.6 puts the camera at (0, 1.6, 2).
    /// </summary>
    private void AdjustCameraHeight()
    {
        if (currentAvatar == null || !currentAvatar.Ready)
        {
            return;
        }
        Transform transf;
        CommunicatorTargetPoint target = currentAvatar.GetComponentInChildren<CommunicatorTargetPoint>();
        if (target != null)
        {
            transf = target.transform;
        }
        else
        {
            transf = currentAvatar.ReturnAttachmentPoint(VisualAvatar.AttachmentSlot.Mask);
        }
        if ( transf != null && AvatarCamera != null)
        {
            Vector3 pos = currentAvatar.transform.position + (currentAvatar.transform.forward.normalized * 2.0f);
            pos.y = transf.position.y;
            AvatarCamera.transform.position = pos;
        }
    }

    /// <summary>
    /// A ring while already ringing keeps the first quest but still starts another answer
    /// coroutine.
    /// </summary>
    public void Ring(Quest q, bool isNew)
    {
        Debug.LogWarning("[TELEGRAPH] - Ringing for quest " + q.key + " is new " + isNew);
        if (!IsRinging)
        {
            quest = q;
            UpdateVisual(q);
            IsRinging = true;
        }
        StartCoroutine(AnswerRingingWhenReady());
    }

    /// <summary>
    /// Waits, checking once per frame, for the side-quest-complete panel, then the level-up panel,
    /// then any background banter to close. A quarter second later it answers and flashes the
    /// cover.
    /// </summary>
    IEnumerator AnswerRingingWhenReady()
    {
        while (UIGamePanelManager.Instance.IsPanelShowing<UISideQuestCompletePanel>())
        {
            yield return 0;
        }
        while (UIGamePanelManager.Instance.IsPanelShowing<UILevelUpPanel>())
        {
            yield return 0;
        }
        bool waiting = true;
        while (waiting )
        {
            UIBanterPanel banter = UIGamePanelManager.Instance.GetPanel<UIBanterPanel>();
            // Do not interrupt banters with notification popups
            if (banter && banter.DialogType == UIDialog.DialogType.Background )
            {
                yield return 0;
            }
            else
            {
                waiting = false;
            }
        }
        yield return new WaitForSeconds(0.25f);
        AnswerRinging();

        StartCoroutine(ShowCover());
    }

    /// <summary>
    /// Shows lens sprite 02 for 0.45 s, then sprite 01 for 0.1 s, then hides the cover.
    /// </summary>
    private IEnumerator ShowCover()
    {
        if ( !showingCoverCoroutineRunning )
        {
            showingCoverCoroutineRunning = true;
            Cover.gameObject.SetActive( true );
            Cover.spriteName = "UI_Hud_TranscoderLense02";
            yield return new WaitForSeconds(0.45f);
            Cover.spriteName = "UI_Hud_TranscoderLense01";
            yield return new WaitForSeconds(0.1f);
            Cover.gameObject.SetActive(false);
            showingCoverCoroutineRunning = false;
        }
    }

    private IEnumerator TriggerNewspaperExpansion()
    {
        if ( !showNewspaperCoroutineRunning )
        {
            showNewspaperCoroutineRunning = true;
            float amount = -329;
			NewspaperClippingWidget.leftAnchor.Set(telegraphAnchorPosition, telegraphAnchorPosition);
            NewspaperClipping.width = 0;
            while ( NewspaperClipping.width < 725 )
            {
                NewspaperClippingWidget.leftAnchor.Set(-334, -334);
                NewspaperClippingWidget.rightAnchor.Set(-329, amount);
                amount += 30;
                yield return new WaitForEndOfFrame();
            }
            showNewspaperCoroutineRunning = false;
        }
    }

    /// <summary>
    /// Clearing IsRinging lets the next Ring call replace the stored quest.
    /// </summary>
    void Answer()
    {
        questLight.SetActive(false);
        ringAnimation.Stop();
        IsRinging = false;
    }

    public void ShowDialog(ExecutionGraph dialog)
    {
        this.dialog = dialog;
       
        BeginDialog();
    }

    public void ShowDialog(string text, string npcKey)
    {
        // The text is spliced into the XML verbatim, so it must itself be valid XML element
        // content.
        string xmlstring = @"<exg name='Quest initial text'>
                  <node id='0' type='Dialogue'>
                    <text>" + text +  @"</text>  
                  </node> 
                </exg>";

       XMLNode Dialog = XMLNodeHandler.convert(xmlstring);

        dialog = new ExecutionGraph();
        dialog.FromXML(Dialog);
       
        BeginDialog();
        ShowNPCInTelegraph(npcKey);
    }

    /// <summary>
    /// IsDialogShowing is set before UpdateVisual so the quest's NPC is displayed; EndDialog
    /// detaches the handler added here.
    /// </summary>
    private void BeginDialog()
    {
        
        IsDialogShowing = true;
        UpdateVisual(quest);
        dialogUI.gameObject.SetActive(true);
        dialogUI.SetUpForCommunicator(dialog, this, dialogLocalPosition);
        dialogUI.OnDialogEnd += EndDialog;
        AR_AudioManager.Instance.PlayUIAudio("TelegraphPopout", string.Empty, false);

        dialogLight.SetActive(true);
    }

    /// <summary>
    /// Completed quests open the completion panel and others the description panel; both are
    /// populated with the same quest.
    /// </summary>
    private void ShowQuest(Quest quest)
    {
        SideQuestPanelController sideQuestController;
        if (quest.IsCompleted)
        {
            sideQuestController = UIGamePanelManager.Instance.Show<SideQuestCompletePanelController>();
        }
        else
        {
            sideQuestController = UIGamePanelManager.Instance.Show<SideQuestDescriptionPanelController>(false);
        }
        sideQuestController.Populate(quest);
    }

    /// <summary>
    /// Detaches itself first, then shows the quest panel only for NewQuest status and clears that
    /// status. It returns to the player view and restores menu, menu button and inventory bar only
    /// when the HUD is showing.
    /// </summary>
    void EndDialog()
    {
        dialogUI.OnDialogEnd -= EndDialog;

        if (quest != null)
        {
            if (quest.ToShowStatus == Quest.UpdateStatus.NewQuest)
            {
                ShowQuest(quest);
            }
            quest.ToShowStatus = Quest.UpdateStatus.None;
        }

        if (null != dialogUI)
        {
            dialogUI.Hide();
        }

        IsDialogShowing = false;
        UpdateVisual(null);
        dialogUI.gameObject.SetActive(false);
        dialogLight.SetActive(false);

        bool hudShowing = UIGamePanelManager.Instance.TheHUD && UIGamePanelManager.Instance.TheHUD.IsShowing;
        
    	Debug.Log("Ending communicator dialog, hudshowing="+hudShowing);
        
        hudChange("CommunicatorOff");
        if (hudShowing)
        {
            UIGamePanelManager.Instance.TheHUD.ShowElement(HUDElement.MenuItems);
            UIGamePanelManager.Instance.TheHUD.ShowElement(HUDElement.MenuButton);
			UIGamePanelManager.Instance.TheHUD.ShowElement(HUDElement.InventoryBar);

			// reset the inventory to its standard settings
			UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(false);
        }
        // ExplorableRoomLogic.instance must exist when a dialog ends.
        ExplorableRoomLogic.instance.playerCamera.usingZoom = true;

    }

    /// <summary>
    /// A click advances an open dialog; otherwise it answers a pending ring without waiting in
    /// AnswerRingingWhenReady.
    /// </summary>
    public void OnClick()
    {
        if (dialogUI.gameObject.activeSelf)
        {
            dialogUI.Next();
        }
        else if (IsRinging)
        {
            AnswerRinging();
        }
    }

    /// <summary>
    /// Opens the current task's initial dialogue when no dialog is open. For a MAIN quest it also
    /// replaces an open dialog whose graph key differs. Either way the status is cleared and
    /// ringing stops, so quest must be set.
    /// </summary>
    void AnswerRinging()
    {
        if (!IsDialogShowing)
        {
            if (quest.CurrentTask != null && quest.CurrentTask.initDialogue != null)
            {
                ShowDialog(quest.CurrentTask.initDialogue);
                PlayQuestGiverDialogueSound(quest.CurrentTask.initDialogue.npcKey);
            }
        }
        else if (IsDialogShowing && quest.QuestType == QuestType.MAIN && quest.CurrentTask != null && quest.CurrentTask.initDialogue != null && dialog.graphKey != quest.CurrentTask.initDialogue.graphKey)
        {
            ShowDialog(quest.CurrentTask.initDialogue);
            PlayQuestGiverDialogueSound(quest.CurrentTask.initDialogue.npcKey);
        }

        quest.ToShowStatus = Quest.UpdateStatus.None;

        Answer();
    }

    /// <summary>
    /// For a non-empty key it always plays the sound when no quest is set. For a MAIN quest it
    /// plays only while the current task is the first task, and never for other quest types.
    /// </summary>
    private void PlayQuestGiverDialogueSound(string npcKey)
    {
        if (!string.IsNullOrEmpty(npcKey))
        {
            // If quest is not null then this is part of a quest and show play the dialogue only on the first dialogue of the first task
            if (quest != null)
            {
                if (quest.QuestType == QuestType.MAIN)
                {
                    if (quest.tasks.Count > 0 && quest.CurrentTask != null)
                    {
                        if (quest.CurrentTask == quest.tasks[0])
                        {
                            AR_AudioManager.Instance.RequestAndPlaySound(string.Format(dialogueSoundKey, npcKey),
                                                                         transform,
                                                                         1f,
                                                                         0.3f);
                        }
                    }
                }
            }
            // Quest is null then this is banter, play the dialogue
            else
            {
                 AR_AudioManager.Instance.RequestAndPlaySound(string.Format(dialogueSoundKey, npcKey),
                                                                         transform,
                                                                         1f,
                                                                         0.3f);
            }
        }
    }

    public void SaySomething(string npcKey, string dialogKey, UIDialog.Callback onComplete = null)
    {
        // An empty dialog key does nothing; otherwise the graph is looked up from QuestManager.
        if (string.IsNullOrEmpty(dialogKey))
        {
            return;
        }

        ExecutionGraph dialog = QuestManager.Instance.GetDialogueByKey(dialogKey);
        SaySomething(npcKey, dialog, onComplete);
    }

    public void SaySomething(string npcKey, ExecutionGraph graph, UIDialog.Callback onComplete = null)
    {
        StartCoroutine(ShowCover());

        ShowDialog(graph);
        PlayQuestGiverDialogueSound(npcKey);
        IsDialogShowing = true;

        ShowNPCInTelegraph(npcKey);

        dialogUI.gameObject.SetActive(true);
        dialogUI.SetUpForCommunicator(dialog, this, dialogLocalPosition);
        dialogUI.OnDialogEnd += EndDialog;

        // onComplete is wrapped in a handler that removes itself after its first call, so it fires
        // once per SaySomething.
        if (onComplete != null)
        {
            UIDialog.Callback onCommunicatorFinished = null;
            // The handler refers to itself through this variable, which is why it is declared as
            // null before the assignment.
            onCommunicatorFinished = delegate {
                onComplete();
                dialogUI.OnDialogEnd -= onCommunicatorFinished;
            };
            dialogUI.OnDialogEnd += onCommunicatorFinished;
        }

        dialogLight.SetActive(true);
    }

    /// <summary>
    /// Forces the NPC view for npcKey, loading that NPC and recording it as the last key.
    /// </summary>
    private void ShowNPCInTelegraph(string npcKey)
    {
        currentAvatar = NpcAvatar;
        NpcAvatar.ChangeNpc("Bundle:" + npcKey);
        lastNpcKey = npcKey;
        ShowNpc(true, false);
        StartCoroutine(AdjustCameraToShowHead(lastNpcKey != npcKey));
    }
}
