/*
 * Plays a conversation from an ExecutionGraph as speech bubbles and choice buttons. SetUp or
 * SetUpForCommunicator configure locking, dismissal and auto-advance, then Begin walks the graph.
 * Next(InputNode) shows conversation nodes through SetConversationNode, which calls CreatePhrase,
 * SetPhrase and SetChoices. A UIChoice click calls Next(int, true). That first echoes the chosen
 * text as a player phrase and stores the index, and the following advance feeds that index to the
 * graph. EndDialog fires OnDialogEnd, while Hide restores the HUD, camera zoom and player lock.
 */
using UnityEngine;
using ExeQ;
using Transition;
using QuestSystem;

[System.Serializable]
public class DialogOptions
{    
	public enum Originator
    {
        remote,
        player,
        npc
    }

    [HideInInspector]
    public bool isPlayerChat;
	
    public Vector3 extraWorldOffset = Vector3.zero;
    public bool allowOffScreen = true;

    /// <summary>
    /// A value above zero replaces the dialog type's default auto-advance delay in SetUp. Zero
    /// keeps the default.
    /// </summary>
    public float autoCompleteTime = 0f;    
    
	public bool tweenUp = true;
    public bool tweenDown = true;

    /// <summary>
    /// UIBanterPanel marks itself as belonging to the player when this is player.
    /// </summary>
    public Originator originator = Originator.npc;

}

public class UIDialog : MonoBehaviour
{
    /// <summary>
    /// Non-foreground dialogs advance on their own after this many seconds per node unless the
    /// options give a positive delay of their own.
    /// </summary>
    private const float AUTO_DISMISS_TIME = 4f;

	// Phrase prefabs
    public GameObject ChoicePrefab = null;
    public UIPhrase PhraseIn = null;
	
	// Choices and invisible button to cover the whole dialog area, for touch screen dismissal.
	public UIChoice fullscreenCollider = null;
    public UIChoices choices = null;
    /// <summary>
    /// The UIChoice found under the current phrase object. It is looked up again at the end of each
    /// CreatePhrase.
    /// </summary>
    private UIChoice phraseNextButton;
    
    public Color playerColor;
    public Color npcColor;

    public PhraseType[] extraPhraseTypes;
	
	public bool fullScreenDismiss = true;

    /// <summary>
    /// -1 means no pending choice. Otherwise it holds the index the player picked, which is kept
    /// until the next advance passes it to the graph.
    /// </summary>
    private int playersResponce = -1;

    public enum DialogType {
        Foreground = 0,
        Background,
		Communicator
    }

    [System.Serializable]
    public struct PhraseType
    {
        public string id;
        public UIPhrase phrase;
    }

    /// <summary>
    /// With no phrase there is nothing typing, so the dialog counts as ready.
    /// </summary>
    public bool IsReady { get { return phrase ? phrase.IsReady : true; } }

	public UIPhrase phrase { get; private set; }

    private DialogType currentType;
    private ExecutionGraph dialog;

    Transform actor;
	VisualAvatar actorAvatar;

    LocalPlayer localPlayer;

	UICommunicator communicator = null;
	
    DialogOptions options;
    float autoCompleteTime = 0f;
    /// <summary>
    /// Phrase objects are reused across nodes and WorldOffset accumulates, so this set makes sure
    /// extraWorldOffset is added at most once per phrase.
    /// </summary>
    System.Collections.Generic.HashSet<UIPhrase> offsetAppliedPhrases = new System.Collections.Generic.HashSet<UIPhrase>();

    public ConversationNode node { get; private set; }
    public ConversationNode previousNode { get; private set; }

    /// <summary>
    /// Set for foreground and communicator dialogs. Begin then locks the player and Hide unlocks
    /// them, which needs ExplorableRoomLogic.instance to exist.
    /// </summary>
    bool locked = false;

	Vector3 dialogPositionOverride = Vector3.zero; // communicator specific

    public bool WillAutoComplete { get { return autoCompleteTime > 0f; } }

    public ItemCallback OnGiveItem { get; set; }
    public Callback OnDialogEnd { get; set; }

    void Awake()
    {
        phrase = PhraseIn;
    }

    /// <summary>
    /// Foreground dialogs hide the HUD, lock the player, allow full-screen dismissal and never
    /// auto-advance. Other types auto-advance after 4 s without full-screen dismissal. For example,
    /// a Background dialog with options.autoCompleteTime 2 advances every 2 s.
    /// </summary>
    public void SetUp(DialogType type, ExecutionGraph graph, Transform actor, VisualAvatar avatar, DialogOptions options, bool alwaysAllowFullScreenDismiss = false )
    {
        currentType = type;
        this.actor = actor;
		actorAvatar = avatar;

        if ( ExplorableRoomLogic.instance )
        {
            ExplorableRoomLogic.instance.playerCamera.zoomLevel = 0f;
            ExplorableRoomLogic.instance.playerCamera.usingZoom = false;
        }

        if( currentType == DialogType.Foreground )
        {
            locked = true;
            UIGamePanelManager.Instance.HideHUD();
            fullScreenDismiss = true;
            autoCompleteTime = 0;
        }
        else
        {
            fullScreenDismiss = false;
            autoCompleteTime = AUTO_DISMISS_TIME;
        }
        if (alwaysAllowFullScreenDismiss == true)
        { fullScreenDismiss = true; }
        
        // A null options argument leaves any options stored by an earlier SetUp in place.
        if (options != null)
        {
            if (options.autoCompleteTime > 0f)
            {
                autoCompleteTime = options.autoCompleteTime;
            }
            this.options = options;
        }

        Begin( graph );
    }

    /// <summary>
    /// Leaves autoCompleteTime as it was, hides the HUD menu and inventory bar, and records where
    /// bubbles without an actor should sit.
    /// </summary>
    public void SetUpForCommunicator(ExecutionGraph graph, UICommunicator communicator, Vector3 communicatorDialogPos)
    {
		this.communicator = communicator;
        currentType = DialogType.Communicator;

        if( ExplorableRoomLogic.instance )
        {
            ExplorableRoomLogic.instance.playerCamera.zoomLevel = 0f;
            ExplorableRoomLogic.instance.playerCamera.usingZoom = false;
        }

        // Hide the flaming turds that cling to the desperate search for our attention.
        UIGamePanelManager.Instance.TheHUD.HideElement(HUDElement.MenuItems);
        UIGamePanelManager.Instance.TheHUD.HideElement(HUDElement.MenuButton);
        UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(true);

        locked = true;
        fullScreenDismiss = true;
		dialogPositionOverride = communicatorDialogPos;

        Begin(graph);
    }

    /// <summary>
    /// The first node the graph returns is shown before the tween-up animation plays, so the
    /// animation runs on the bubble that was just picked.
    /// </summary>
    private void Begin(ExecutionGraph dialog)
    {
        if (locked)
        {
            ExplorableRoomLogic.instance.SetPlayerLock(true);
        }

        this.dialog = dialog;

        if ( ExplorableRoomLogic.instance )
        {
            localPlayer = ExplorableRoomLogic.instance.localPlayer;
        }

        Next( dialog.NextInputNode( true ) );

        if ( phrase != null && phrase.animation != null && options != null && options.tweenUp )
        {
            phrase.animation.Play();
        }
    }

    /// <summary>
    /// Passing first as true clears node, so previousNode becomes null and CreatePhrase picks the
    /// bubble from the emotion again. A positive autoCompleteTime schedules Next, and a manual Next
    /// cancels that schedule.
    /// </summary>
    public void SetConversationNode( ConversationNode node, bool first = false )
    {
        if ( first )
            this.node = null;

        previousNode = this.node;
        this.node = node;

        if ( autoCompleteTime > 0f )
        {
            Invoke("Next", autoCompleteTime );
        }

        SetPhrase( node.conversationText,
                   node.emotion,
                   actor, 
                   actorAvatar,
                   ( options != null && options.isPlayerChat ? playerColor : npcColor ) );

        if( currentType == DialogType.Communicator )
        {
            communicator.ShowNpc(false, true);
        }

        SetChoices();
        playersResponce = -1;
    }

    /// <summary>
    /// True when the current node has no outputs, or exactly one output that leads to an End node.
    /// Several outputs always give false.
    /// </summary>
    public bool NextNodeIsEnd()
    {
        if ( dialog.CurrNode.outputs.Count == 0 ) return true;

        if( dialog.CurrNode.outputs.Count == 1 )
        {
            ExecutionNode.Type type = dialog.GetNode( dialog.CurrNode.outputs[0].targetNodeId ).type;
            if ( type == ExecutionNode.Type.End ) return true;
        }
         
        return false;
    }

    /// <summary>
    /// Cancels a pending auto-advance so one node is not skipped twice.
    /// </summary>
    public void Next()
    {
        if (IsInvoking("Next"))
        {
            CancelInvoke("Next");
        }

        Next( 0 );
    }

    /// <summary>
    /// Works in two steps. A player click on a node with choices, with nothing pending, only echoes
    /// the choice and stores its index. The next call, whatever its choice argument, advances the
    /// graph with that stored index. For example, clicking choice 2 and then the full-screen
    /// collider (index 0) calls NextInputNode(2).
    /// </summary>
    public void Next( int choice, bool playerChoice = false )
    {
        if(choices != null && node.choices != null && node.choices.Count > 0 && playerChoice && playersResponce < 0 )
        {
			string text = node.choices[choice]; // old data
			// The choicesText entry is preferred when it has one for this index. Otherwise the
			// text comes from choices.
			if(node.choicesText != null && node.choicesText.Count > choice) // new data
			{
				text = node.choicesText[choice];
			}
			
			if (currentType != DialogType.Communicator)
			{
                // The player's bubble anchors at SpeechPoint when set, or else at the player's
                // transform, and has no anchor without a local player.
                SetPhrase(text, string.Empty, localPlayer ? (localPlayer.SpeechPoint ?? localPlayer.transform) : null, localPlayer ? localPlayer.avatar : null, playerColor );
			}
			else
			{
				communicator.ShowPlayer(false, true);
				SetPhrase(text, string.Empty, null, null, playerColor);
			}
			
			// Hides the first three buttons, so Choices must hold at least three.
			for(int i=0; (i < 3); ++i)
			{
				choices.Choices[i].gameObject.SetActive(false);
			}
			
            playersResponce = choice;
			CheckAndHideInventoryBar();

            // Listeners hear about the choice before the graph has moved on.
            OnPlayerChoice();
        }
        else
        {
            if ( dialog == null )
            {
                EndDialog();
            }
            else
            {
                InputNode nextNode;

                if( playersResponce > -1 )
                {
                    nextNode = dialog.NextInputNode( playersResponce );
                    playersResponce = -1;
                }
                else
                {
                    nextNode = dialog.NextInputNode( choice );
                }

                Next( nextNode );
            }
        }
    }

    /// <summary>
    /// Conversation nodes are shown. A give-item node goes to OnGiveItem, or else the dialog is
    /// hidden and an item panel is shown that resumes through OnItemPanelHide. Any other node is
    /// skipped by recursing with Next(0). A null node ends the dialog. OnNextNode fires after this,
    /// also for null, and for skipped nodes the inner calls fire first.
    /// </summary>
    void Next( InputNode nextNode )
    {
        if (nextNode != null)
        {
            if (nextNode is ConversationNode)
            {
                SetConversationNode( nextNode as ConversationNode );
                CheckAndHideInventoryBar();
            }
            else if (nextNode is ExeQ.GiveItemNode)
            {
                ExeQ.GiveItemNode giveItem = nextNode as ExeQ.GiveItemNode;
                Item.UserItem item = new Item.UserItem(giveItem.ItemKey, giveItem.Amount);

                if (OnGiveItem != null)
                {
                    OnGiveItem(item);
                }
                else
                {
                    Destroy();

                    UIItemGetPanel getpanel = UIGamePanelManager.Instance.Show<UIItemGetPanel>();
                    getpanel.Populate(item, false, false);
                    getpanel.OnHide = OnItemPanelHide;
                }
            }
            else
            {
                Next( 0 );
            }
        }
        else
        {
            EndDialog();
        }

        OnNextNode( nextNode );
    }

    protected void OnItemPanelHide()
    {
        Next( 0 );
    }

    /// <summary>
    /// Only spaces are trimmed, so a text made only of spaces hides the bubble and skips the rest.
    /// Before that, the full-screen collider is set from fullScreenDismiss and its wait restarts.
    /// </summary>
    void SetPhrase(string text, string emotion, Transform actorTransform, VisualAvatar avatar, Color color)
    {        
		if ( fullscreenCollider )
		{
			fullscreenCollider.gameObject.SetActive(fullScreenDismiss);
			fullscreenCollider.SetWaitTime();
		}

        phrase.gameObject.SetActive(!string.IsNullOrEmpty(text.Trim(new char[]{' '})));
        if( phrase.gameObject.activeSelf == false )
        { return; }

        CreatePhrase(actorTransform, avatar, emotion);
        phrase.SetPhrase( text,
                          (avatar != null) ? avatar.transform : null,
                          color);

        // Ok finally we're here, making a custom function just for the bits we need to change in this scenario.
        if( currentType == DialogType.Communicator &&
            actorTransform == null )
        {
            phrase.Snap.WorldTarget = null;
            phrase.transform.localPosition = dialogPositionOverride;
            
            phrase.ResetTailPosition();
        }
    }

    /// <summary>
    /// All three buttons are hidden first. With zero or one choice, the phrase's next button is
    /// shown, or failing that the full-screen collider. With two or more, both are hidden and one
    /// button is shown per choice, up to the number of buttons. For example, four choices and three
    /// buttons show three.
    /// </summary>
    void SetChoices()
    {
		if (choices == null) 
			return;

        for(int i=0; (i < 3); ++i)
		{
            UIChoice choice = choices.Choices[i];
			choice.gameObject.SetActive(false);
		}
		
		if( node.choices == null || node.choices.Count <= 1 )
		{
            if ( phraseNextButton )
            {
				phraseNextButton.gameObject.SetActive(true);
				phraseNextButton.SetWaitTime();	
            }
            else if( fullScreenDismiss && fullscreenCollider != null )
            {
                fullscreenCollider.gameObject.SetActive(true);
				fullscreenCollider.SetWaitTime();
            }
			return;
		}
		else
		{
			if ( phraseNextButton )
			{
				if (node.choices.Count > 1)
				{
					phraseNextButton.gameObject.SetActive(false);
					if(fullScreenDismiss && fullscreenCollider != null)
					{
						fullscreenCollider.gameObject.SetActive(false);	
					}
				}
				else
				{
					phraseNextButton.gameObject.SetActive(true);
					phraseNextButton.SetWaitTime();	
				}
			}
		}
		
        for( int i=0; i < node.choices.Count; i++ )
        {
            if( i >= choices.Choices.Count )
                break;

            UIChoice choice = choices.Choices[i];
            choice.gameObject.SetActive(true);
            CreateChoice(i, node.choices[i]);
		}

        // The group of choices is anchored over the local player when one exists.
        if ( ExplorableRoomLogic.instance != null && localPlayer != null && choices.snap != null )
        {
            choices.snap.WorldTarget = localPlayer.transform;
            choices.snap.SetNGUITransfromFromWorldPoint();
        }
	}

    private void CreateChoice(int id, string choice)
    {
        UIChoice button = choices.Choices[id];
        button.SetID(id);
        button.dialog = this;

        // SetLabel also restarts the button's 0.7 s input block.
        button.SetLabel(choice);
    }
	
    /// <summary>
    /// The bubble object changes only for the first node or when the emotion differs from the
    /// previous node. Then the avatar also plays that emotion. Two "angry" nodes in a row keep the
    /// same bubble and do not replay the animation.
    /// </summary>
    private void CreatePhrase(Transform actorTransform, VisualAvatar avatar, string emotion)
    {

        if (previousNode == null)
        {
			if (string.IsNullOrEmpty(emotion))
			{
				phrase = PhraseIn;
			}
			else
			{
				phrase = GetPhraseType(emotion);
				if( avatar )
				    avatar.PlayAnimation(emotion);
			}
		}
		else if (previousNode.emotion != emotion)
		{
			if (string.IsNullOrEmpty(emotion))
			{
				phrase = PhraseIn;
			}
			else
			{
				phrase = GetPhraseType(emotion);
				if( avatar )
				    avatar.PlayAnimation(emotion);
			}
        }

        if (phrase.Snap)
        {
            if (options != null)
            {
                if (offsetAppliedPhrases.Add(phrase))
                    phrase.Snap.WorldOffset += options.extraWorldOffset;
                phrase.Snap.allowOffScreen = options.allowOffScreen;
            }

            // Without an actor transform, the snap keeps its previous world target.
            if( actorTransform )
            {
                phrase.Snap.WorldTarget = actorTransform;
                phrase.Snap.SetNGUITransfromFromWorldPoint();
            }
        }

        if ( phraseNextButton != null )
        {
            phraseNextButton.gameObject.SetActive(true);
            phraseNextButton.SetWaitTime();
        }

        // To allow us easy layout in the prefab we only turn on the one needed.
        PhraseIn.gameObject.SetActive(phrase == PhraseIn);
        if (extraPhraseTypes != null)
        {
            for (int i = 0; i < extraPhraseTypes.Length; i++)
            {
                extraPhraseTypes[i].phrase.gameObject.SetActive(phrase == extraPhraseTypes[i].phrase);
            }
        }

        // Hmm any prefab obj with an dialog object as a child will trigger bad behaviour
        phraseNextButton = phrase.GetComponentInChildren<UIChoice>();
    }
	
	/// <summary>
	/// Compares ids without regard to case, so "Happy" matches "happy". The first match wins, and
	/// an unknown id falls back to PhraseIn.
	/// </summary>
	UIPhrase GetPhraseType(string type)
	{
		if (extraPhraseTypes != null)
		{
			for (int i = 0; i < extraPhraseTypes.Length; i++)
			{
				if (extraPhraseTypes[i].id.ToLower() == type.ToLower())
				{
					return extraPhraseTypes[i].phrase;
				}
			}
		}
		return PhraseIn;
	}

    /// <summary>
    /// Acts only for foreground dialogs while the HUD is showing.
    /// </summary>
    void CheckAndHideInventoryBar()
	{
		if (currentType == DialogType.Foreground && UIGamePanelManager.Instance.TheHUD != null && UIGamePanelManager.Instance.TheHUD.IsShowing)
		{ UIGamePanelManager.Instance.TheHUD.HideElement(HUDElement.InventoryBar); }
	}

    /// <summary>
    /// The callback is cleared after firing, so a later end does nothing until OnDialogEnd is
    /// assigned again.
    /// </summary>
    void EndDialog()
    {
        if ( OnDialogEnd != null )
        {
            OnDialogEnd();
        }
        OnDialogEnd = null;
    }

    /// <summary>
    /// Undoes what SetUp changed. It shows the HUD for foreground dialogs, turns camera zoom back
    /// on, reverses the bubble tween when tweenDown is set, and releases the player lock.
    /// </summary>
    public void Hide()
    {
        if (currentType == DialogType.Foreground)
        {
            UIGamePanelManager.Instance.ShowHUD();
        }

        if ( ExplorableRoomLogic.instance )
        {
            ExplorableRoomLogic.instance.playerCamera.usingZoom = true;
        }

        if (phrase != null && phrase.animation != null && options != null && options.tweenDown)
        {
            ObjectExtensions.Reverse(phrase.animation);
        }
		
        if (locked)
        {
            ExplorableRoomLogic.instance.SetPlayerLock( false );
        }
    }

    /// <summary>
    /// Hides every UIChoice GameObject under choices. These are the buttons the Choices list
    /// refers to, which SetChoices uses again when the conversation resumes.
    /// </summary>
    public void Destroy()
    {
        // Hide the current phrase
        phrase.gameObject.SetActive(false);

        // Hide choice objects
        UIChoice[] allChoiceObj = choices.GetComponentsInChildren<UIChoice>();
        foreach( UIChoice choice in allChoiceObj )
        {
            choice.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Both events start with empty handlers, so raising them never needs a null check.
    /// </summary>
    public event OnNextNodeDelegate OnNextNode = node => { };
    public event OnPlayerChoiceDelegate OnPlayerChoice = () => { };
    public delegate void OnNextNodeDelegate(InputNode node);
    public delegate void OnPlayerChoiceDelegate();

    public delegate void Callback();
    public delegate void ItemCallback(Item.UserItem item);
}
