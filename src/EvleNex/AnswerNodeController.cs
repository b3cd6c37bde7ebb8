/*
 * Drives one draggable answer node on the comparison engine's conveyor belt. Awake finds the
 * active comparison engine panel and caches its floating DraggableAnswer, the belt's grid and the
 * node's own components. Dragging at least 50 units upward hides the node and shows the floating
 * copy linked to it. On release the node runs the engine's picket check and looks at what the
 * pointer last hit: it either parks itself under the hidden holder with that picket's identifier
 * or shows itself again. ProcessAndBuildNode fills in the text and the expected picket from an XML
 * node.
 */
using UnityEngine;

namespace EvleNex
{
    public class AnswerNodeController : MonoBehaviour
    {
        [SerializeField]
        private UILabel label;
        [SerializeField]
        private UISprite sprite;
        private string details;
        private int picketAnswerNodeBelongsTo;
        private UIDragScrollView uiDragScrollView;
        private DragDropExtension dragDropExtension;
        private UIGrid grid;
        private bool draggingUp;
        private Spin spin;
        private GameObject picketParent;
        private ItemHover draggableAnswer;
        private Camera nguiCam;
        private ComparisonEnginePanelController comparisonEnginePanel;

        /// <summary>
        /// Overwatch.instance takes precedence, and LearningMachineController.Instance is used only
        /// when no Overwatch exists; the chosen panel must not be null, because the next lines read
        /// from it.
        /// </summary>
        private void Awake()
        {
            this.comparisonEnginePanel = (Overwatch.instance != null) ? Overwatch.instance.ComparisonEnginePanel : LearningMachineController.Instance.ComparisonEnginePanel;
            this.draggableAnswer = this.comparisonEnginePanel.DraggableAnswer;
            this.grid = this.comparisonEnginePanel.ConveyorBelt.Grid;
            this.spin = base.GetComponent<Spin>();
            // The inspector-assigned sprite and label are replaced by the first child components
            // found, and the camera comes from the sprite's anchor.
            this.sprite = base.GetComponentInChildren<UISprite>();
            this.label = base.gameObject.GetComponentInChildren<UILabel>();
            this.nguiCam = this.sprite.anchorCamera;
            this.uiDragScrollView = base.GetComponent<UIDragScrollView>();
            this.dragDropExtension = base.GetComponent<DragDropExtension>();
            // Looked up by name, so a scene object called HiddenAnswersHolder must exist before a
            // node is parked on a picket.
            this.picketParent = GameObject.Find("HiddenAnswersHolder");
        }

        /// <summary>
        /// Shows the floating copy linked to this node, then hides the node's own label and sprite,
        /// so only the copy appears to move.
        /// </summary>
        private void DraggingUp()
        {
            if (this.draggableAnswer)
            {
                this.draggableAnswer.ShowAndLinkToAnswer(this, true);
            }
            this.HideElements();
        }

        public void Deactivate()
        {
            base.gameObject.SetActive(false);
        }

        public void HideElements()
        {
            NGUITools.SetActive(this.label.gameObject, false);
            NGUITools.SetActive(this.sprite.gameObject, false);
        }

        /// <summary>
        /// totalDelta is measured from where the touch started. A drag that has risen 30 leaves
        /// draggingUp false; at 60 it sets the flag, and DraggingUp runs again on every later drag
        /// event while the drag stays above the threshold.
        /// </summary>
        private void OnDrag()
        {
            Vector2 vector = UICamera.currentTouch.totalDelta;
            if (vector.y >= 50f)
            {
                this.draggingUp = true;
                this.DraggingUp();
                // Disabling the drag scroll view stops the belt from scrolling while the answer is
                // carried.
                base.GetComponent<UIDragScrollView>().enabled = false;
            }
            else
            {
                this.draggingUp = false;
            }
        }

        private void OnDragEnd()
        {
            // Cleared first, so the node reads as unassigned unless the picket drop below
            // succeeds.
            this.PicketAnswerNodeAssignedTo = 0;
            if (this.draggableAnswer)
            {
                this.draggableAnswer.Hide();
            }
            if (this.draggingUp)
            {
                // This check and the connect sound run for every upward drag, whatever the drop
                // target turns out to be.
                this.comparisonEnginePanel.CurrentEngine.PicketController.CheckAssignments();
                AR_AudioManager.Instance.PlayUIAudio("ConnectPicket", string.Empty, false, 0f);
                if (this.nguiCam != null)
                {
                    // UICamera.lastHit is the last thing the pointer raycast hit, and the name of
                    // its collider's GameObject selects the case below.
                    RaycastHit hit = UICamera.lastHit;
                    if (hit.collider != null)
                    {
                        Debug.Log("Drag end occurs " + hit.collider.name);
                        switch (hit.collider.name)
                        {
                            case "Picket":
                                PicketHandler component = hit.collider.gameObject.GetComponent<PicketHandler>();
                                // PassParameters must return true for the drop to stick; on
                                // success the node stays hidden under the hidden holder and
                                // records the picket's identifier.
                                if (component && component.PassParameters())
                                {
                                    base.gameObject.transform.parent = this.picketParent.transform;
                                    this.PicketAnswerNodeAssignedTo = component.PicketIdentifier;
                                }
                                else
                                {
                                    this.ShowLabelAndSprite();
                                    Debug.Log(" Drop occurs on " + hit.collider.name + " verting item to drop pad");
                                    NGUITools.SetActive(this.label.gameObject, true);
                                    NGUITools.SetActive(this.sprite.gameObject, true);
                                }
                                break;
                            case "Scroll View Engine Panel":
                                this.ShowLabelAndSprite();
                                NGUITools.SetActive(this.label.gameObject, true);
                                NGUITools.SetActive(this.sprite.gameObject, true);
                                break;
                            case "WindowPanel":
                                this.ShowLabelAndSprite();
                                NGUITools.SetActive(this.label.gameObject, true);
                                NGUITools.SetActive(this.sprite.gameObject, true);
                                break;
                            // A drop on the engine panel also unlinks the floating copy and moves
                            // the node to where the copy was released.
                            case "EnginePanel":
                                this.ShowLabelAndSprite();
                                if (this.draggableAnswer)
                                {
                                    this.draggableAnswer.LinkedNode = null;
                                    base.gameObject.transform.position = this.draggableAnswer.transform.position;
                                }
                                NGUITools.SetActive(this.label.gameObject, true);
                                NGUITools.SetActive(this.sprite.gameObject, true);
                                break;
                            // A drop on a belt item moves the node to the copy's position but
                            // leaves the copy's link in place.
                            case "ItemTemplate(Clone)":
                                this.ShowLabelAndSprite();
                                if (this.draggableAnswer)
                                {
                                    base.gameObject.transform.position = this.draggableAnswer.transform.position;
                                }
                                NGUITools.SetActive(this.label.gameObject, true);
                                NGUITools.SetActive(this.sprite.gameObject, true);
                                break;
                            default:
                                this.ShowLabelAndSprite();
                                Debug.Log(" Drop occurs on " + hit.collider.name + " verting item to drop pad");
                                NGUITools.SetActive(this.label.gameObject, true);
                                NGUITools.SetActive(this.sprite.gameObject, true);
                                break;
                        }
                    }
                    else
                    {
                        this.ShowLabelAndSprite();
                        Debug.Log("No Collider hit");
                        NGUITools.SetActive(this.label.gameObject, true);
                        NGUITools.SetActive(this.sprite.gameObject, true);
                    }
                    if (this.draggableAnswer)
                    {
                        this.draggableAnswer.Hide();
                    }
                }
            }
            else
            {
                // A drag that never passed the upward threshold only restores scrolling and
                // visibility.
                base.GetComponent<UIDragScrollView>().enabled = true;
                NGUITools.SetActive(this.label.gameObject, true);
                NGUITools.SetActive(this.sprite.gameObject, true);
            }
            if (this.grid)
            {
                // Flags the NGUI grid to lay out its children again on its next update.
                this.grid.repositionNow = true;
            }
            this.draggingUp = false;
            // World z is set to 0 here, and Update writes a local z of -200 again on the next
            // frame.
            Vector3 position = base.gameObject.transform.position;
            position.z = 0f;
            base.gameObject.transform.position = position;
        }

        private void OnDragStart()
        {
            // Re-enables belt scrolling at the start of every drag, undoing any disable left by an
            // earlier OnDrag.
            this.uiDragScrollView.enabled = true;
            if (this.draggableAnswer)
            {
                AR_AudioManager.Instance.PlaySound("SND_UI_RA_FictionEngine-PicketBumpPicket", base.transform, 1f, 0f);
            }
        }

        /// <summary>
        /// Returns null when no child UISprite was found.
        /// </summary>
        public string GetSprite()
        {
            if (!this.sprite)
            {
                return null;
            }
            return this.sprite.spriteName;
        }

        private void Status()
        {
            Debug.Log(this.PicketAnswerNodeAssignedTo + " ------ ID Of Picket");
        }

        /// <summary>
        /// Reads the text from attribute d and the expected picket from picketId; int.Parse throws
        /// if picketId is not a valid integer.
        /// </summary>
        public void ProcessAndBuildNode(XMLNode x, GameObject parent, int uniqueIdentifer)
        {
            this.details = x.Attributes["d"];
            this.picketAnswerNodeBelongsTo = int.Parse(x.Attributes["picketId"]);
            this.label = base.GetComponentInChildren<UILabel>();
            this.SetLabel();
        }

        public DragDropExtension ReturnDragDropExtension()
        {
            return this.dragDropExtension;
        }

        public string ReturnDetails()
        {
            return this.details;
        }

        /// <summary>
        /// Returns the picketId read from XML, not PicketAnswerNodeAssignedTo, which holds the
        /// picket the node was last dropped on.
        /// </summary>
        public int ReturnIdentifer()
        {
            return this.picketAnswerNodeBelongsTo;
        }

        public void Reactivate()
        {
            base.gameObject.SetActive(true);
        }

        public void SetLabel()
        {
            this.label.text = this.details;
        }

        /// <summary>
        /// Same end state as a successful picket drop, but no picket identifier is recorded.
        /// </summary>
        public void SetParentToEngine()
        {
            base.gameObject.transform.parent = this.picketParent.transform;
            this.HideElements();
        }

        public void ShowLabelAndSprite()
        {
            this.label.gameObject.SetActive(true);
            this.sprite.gameObject.SetActive(true);
        }

        public void Spin()
        {
            this.spin.enabled = true;
        }

        /// <summary>
        /// Pins local z at -200 every frame and keeps x and y.
        /// </summary>
        private void Update()
        {
            Vector3 localPosition = new Vector3(base.transform.localPosition.x, base.transform.localPosition.y, -200f);
            base.transform.localPosition = localPosition;
        }

        /// <summary>
        /// Set to 0 at every drag end and to a picket's PicketIdentifier only after that picket
        /// accepts the drop.
        /// </summary>
        public int PicketAnswerNodeAssignedTo { get; set; }
    }
}
