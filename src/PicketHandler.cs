/*
 * A draggable drop slot, or picket, in the comparison engine that holds at most one answer node.
 * Dragging from a picket hands its node to the shared draggable answer. On release, the picket
 * under the cursor takes the node through PassParameters(); if none accepts it, the node goes back
 * to the grid window. Moves record the node's position in the user's PicketStates and ask the
 * engine's picket controller to re-check assignments. Awake must find the comparison engine panel
 * before Start reads the draggable answer and user data from it.
 */
using UnityEngine;

public class PicketHandler : DragDropItem
{
    private EvleNex.ItemHover draggableAnswer;
    private EvleNex.UserComparisonEngineData userData;
    private EvleNex.ComparisonEnginePanelController comparisonEnginePanel;
    public UISprite backing;
    public EvleNex.AnswerNodeController nodeCurrentlyLinkedToPicket;
    public UILabel labelText;
    public GameObject windowLink;
    private BoxCollider picketCollider;
    /// <summary>
    /// Id of the held node. It is set to 99 whenever the picket is cleared, and PicketSetController
    /// compares it with its set id.
    /// </summary>
    public int IDOfLinkedNode;
    public int IDOfPreviouslyLinkedNode = 99;
    /// <summary>
    /// The position number this picket stands for. It is stored as a node's position, and
    /// MapAnswerPositions uses it to find this picket.
    /// </summary>
    public int PicketIdentifier = 999;
    public Transform positionOfPicket;
    public Spin spinAnimator;
    public UIDragScrollView dragScrollView;
    /// <summary>
    /// Set through SetLockState, which PicketSetController calls once a set is complete; a locked
    /// picket refuses drags and drops.
    /// </summary>
    public bool picketLocked;
    public TweenColor LockedStateTween;
    public GameObject epochParentLink;
    
    void Awake()
    {
        backing = GetComponentInChildren<UISprite>();
        // Found by name; restored nodes are parented here and hidden.
        epochParentLink = GameObject.Find("HiddenAnswersHolder");
        LockedStateTween = GetComponentInChildren<TweenColor>();

        positionOfPicket = gameObject.transform;

        IDOfLinkedNode = 99;
        // Nodes that leave a picket are reparented to this object.
        windowLink = GameObject.Find("UIGridWindow");
        labelText = GetComponentInChildren<UILabel>();
        picketCollider = GetComponent<BoxCollider>();

        // Prefers Overwatch's panel and falls back to LearningMachineController, so one of them
        // must exist by the time Awake runs.
        if (EvleNex.Overwatch.instance != null)
        {
            comparisonEnginePanel = EvleNex.Overwatch.instance.ComparisonEnginePanel;
        }
        else
        {
            comparisonEnginePanel = EvleNex.LearningMachineController.Instance.ComparisonEnginePanel;
        }

        // Assigns the inherited grid so it can be told to reposition after nodes move.
        mGrid = comparisonEnginePanel.ConveyorBelt.Grid;
    }

    protected override void Start()
    {
        base.Start();
        // Read in Start rather than Awake, so the panel's current engine must be set by then.
        // Until Start runs, UpdateNodePosition records nothing because userData is null.
        draggableAnswer = comparisonEnginePanel.DraggableAnswer;
        userData = comparisonEnginePanel.CurrentEngine.UserData;
    }

    public int ReturnPicketIDOfLinkedNode()
    {
        return IDOfLinkedNode;
    }

    /// <summary>
    /// Locking plays the tween forward; unlocking only clears the flag.
    /// </summary>
    public void SetLockState(bool state)
    {
        picketLocked = state;
        if (state && LockedStateTween != null)
        {
            LockedStateTween.PlayForward();
        }
        else
        {

        }
    }

    /// <summary>
    /// Called on the picket that a drag is released over. A node already here is recorded at 0,
    /// moved back under the window at this picket's position and shown. The draggable's node is
    /// then taken, labelled and assigned to this picket. Returns false when locked so the caller
    /// can send the node back to the grid.
    /// </summary>
    public bool PassParameters()
    {
        backing.spriteName = "CE_AnswerPlaceHolder";

        if (!picketLocked)
        {
            labelText.text = string.Empty;

            // Remove answer from current picket - will ALWAYS be linked to a picket to get this far
            if (nodeCurrentlyLinkedToPicket != null)
            {
                // Must run before the field is replaced, because UpdateNodePosition reads the
                // currently linked node.
                UpdateNodePosition(0);

                nodeCurrentlyLinkedToPicket.transform.parent = windowLink.transform;
                nodeCurrentlyLinkedToPicket.transform.position = positionOfPicket.position;
                ObjectExtensions.SetZPos(nodeCurrentlyLinkedToPicket.transform, 0f);
                nodeCurrentlyLinkedToPicket.Spin();
                nodeCurrentlyLinkedToPicket.PicketAnswerNodeAssignedTo = 0;
                nodeCurrentlyLinkedToPicket.ShowLabelAndSprite();
            }

            if (draggableAnswer)
            {
                nodeCurrentlyLinkedToPicket = draggableAnswer.LinkedNode;
                // Clearing the link stops the draggable from still owning the node after the drop.
                draggableAnswer.LinkedNode = null; // remove from container
            }

            if (nodeCurrentlyLinkedToPicket != null)
            {
                labelText.text = nodeCurrentlyLinkedToPicket.ReturnDetails();
                IDOfLinkedNode = nodeCurrentlyLinkedToPicket.ReturnIdentifer();
                nodeCurrentlyLinkedToPicket.PicketAnswerNodeAssignedTo = PicketIdentifier;
            }

            if (draggableAnswer)
            {
                draggableAnswer.Hide();
            }

            mGrid.repositionNow = true;
            CheckAssignments();

            // Recording this picket's identifier makes the container reset any other node at that
            // position to 0.
            UpdateNodePosition(PicketIdentifier);

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Places a node without dragging, as MapAnswerPositions does when restoring saved positions.
    /// The node is recorded at 999 and then at this picket's identifier. It is then parented under
    /// the hidden holder and its elements are hidden. A node already on this picket is replaced
    /// without being moved back.
    /// </summary>
    public bool PassParameters(EvleNex.AnswerNodeController answerNode)
    {
        if (!picketLocked)
        {
            backing.spriteName = "CE_AnswerPlaceHolder";
            // Placeholder text, replaced by the node's details when a node is given.
            labelText.text = "Test";

            nodeCurrentlyLinkedToPicket = answerNode;

            if (nodeCurrentlyLinkedToPicket != null)
            {
                UpdateNodePosition(999);

                labelText.text = nodeCurrentlyLinkedToPicket.ReturnDetails();
                IDOfLinkedNode = nodeCurrentlyLinkedToPicket.ReturnIdentifer();
                nodeCurrentlyLinkedToPicket.PicketAnswerNodeAssignedTo = PicketIdentifier;
                nodeCurrentlyLinkedToPicket.transform.parent = epochParentLink.transform;
                nodeCurrentlyLinkedToPicket.HideElements();
            }

            // With a null node this records nothing, because UpdateNodePosition needs a linked
            // node.
            UpdateNodePosition(PicketIdentifier);
            mGrid.repositionNow = true;
            CheckAssignments();

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// NGUI drag end. OnDragStart already handed the node to the draggable, so this picket drops
    /// its link first. Then either another picket accepts the node or the node is returned to the
    /// grid.
    /// </summary>
    private void OnDragEnd()
    {
        if (picketLocked)
        {
            return;
        }

        if (draggableAnswer)
        {
            draggableAnswer.Hide();
            AR_AudioManager.Instance.PlayUIAudio("ConnectPicket", "", false, 0);
        }

        nodeCurrentlyLinkedToPicket = null;

        RaycastHit hit = UICamera.lastHit;

        // Short-circuit order matters. PassParameters on the hit picket runs only when the hit is
        // named Picket and the draggable still holds a node. A false result, such as from a locked
        // picket, falls through to the return path. The target may be this same picket.
        if (hit.collider != null && hit.collider.name == "Picket" && draggableAnswer != null && draggableAnswer.LinkedNode != null
            && hit.collider.GetComponent<PicketHandler>().PassParameters())
        {
        }
        else
        {
            VertObjectToDroppad();
        }

        CheckAssignments();
    }

    /// <summary>
    /// Returns the dragged node to the grid window at its current world position with z set to 0.
    /// It shows the node, clears its assignment and records it at 0.
    /// </summary>
    private void VertObjectToDroppad()
    {
        if (!draggableAnswer || draggableAnswer.LinkedNode == null)
        {
            return;
        }

        labelText.text = string.Empty;
        IDOfLinkedNode = 99;

        GameObject node = draggableAnswer.LinkedNode.gameObject;
        draggableAnswer.LinkedNode = null;

        Vector3 storedPosition = node.transform.position;

        node.transform.parent = windowLink.transform;
        node.transform.position = storedPosition;
        ObjectExtensions.SetZPos(node.transform, 0f);

        node.GetComponent<EvleNex.AnswerNodeController>().ShowLabelAndSprite();
        node.GetComponent<EvleNex.AnswerNodeController>().PicketAnswerNodeAssignedTo = 0;

        // Recorded directly by id, because OnDragEnd has already cleared
        // nodeCurrentlyLinkedToPicket.
        userData.PicketStates.UpdateNodePosition(node.GetComponent<EvleNex.AnswerNodeController>().ReturnIdentifer(), 0);

        mGrid.repositionNow = true;
        nodeCurrentlyLinkedToPicket = null;

        UpdateNodePosition(PicketIdentifier);
    }

    /// <summary>
    /// Stores the given number as the position of the linked node's id. It is skipped when userData
    /// is unset or no node is linked.
    /// </summary>
    private void UpdateNodePosition(int nodeId)
    {
        if (userData == null || nodeCurrentlyLinkedToPicket == null)
        {
            return;
        }        
        userData.PicketStates.UpdateNodePosition(nodeCurrentlyLinkedToPicket.ReturnIdentifer(), nodeId);
    }

    /// <summary>
    /// NGUI drag start. An unlocked picket passes its node to the draggable answer and clears its
    /// own label, sprite and id. nodeCurrentlyLinkedToPicket stays set until OnDragEnd.
    /// </summary>
    private void OnDragStart()
    {
        if (!draggableAnswer)
        {
            return;
        }

        gameObject.SetActive(true);

        if (!picketLocked)
        {
            if (nodeCurrentlyLinkedToPicket != null) // We can pass a node to the user this way, remove from this and pass to draggableAnswer
            {
                draggableAnswer.ShowAndLinkToAnswer(nodeCurrentlyLinkedToPicket, false);
            }

            Hide();
            AR_AudioManager.Instance.PlaySound("SND_UI_RA_FictionEngine-PicketBumpPicket", transform, 1f, 0f);
        }
    }

    /// <summary>
    /// Plays the press sound only on mouse down, and only when the picket is unlocked.
    /// </summary>
    private void OnPress(bool isMouseDown)
    {
        if (!picketLocked && isMouseDown)
        {
            AR_AudioManager.Instance.PlayUIAudio("ButtonDown", "", false, 0);
        }
    }

    private void Hide()
    {
        backing.spriteName = "CE_AnswerEmpty";
        labelText.text = string.Empty;
        IDOfLinkedNode = 99;
    }

    public EvleNex.AnswerNodeController returnAnswerNode()
    {
        if (nodeCurrentlyLinkedToPicket != null)
        {
            return nodeCurrentlyLinkedToPicket;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Delegates to the current engine's picket controller; PassParameters and OnDragEnd call this
    /// after they change a picket.
    /// </summary>
    private void CheckAssignments()
    {
        comparisonEnginePanel.CurrentEngine.PicketController.CheckAssignments();
    }
}
