/*
 * Shows a received item as either a full popup or a name-and-icon layout, plays receive sounds,
 * and runs the OnHide callback after the base hide.
 */
using UnityEngine;

public class UIItemGetPanel : UIGamePanel {

    public GameObject DefaultType;
    public UILabel ItemName;
    public UIUserItem Item;

    public GameObject PopupType;
    public UIUserItem PopupItem;

    public bool AutoHide;
    public bool  AnimateHide = true;
    private Transform toItem;
    private Item.UserItem theItem;
    public delegate void Callback();
    public Callback OnHide { get; set; }

    /// <summary>
    /// Only the default layout schedules the auto-hide, 1.5 seconds later, through Invoke by method
    /// name, which reaches the Hide override. Popup items ignore autoHide.
    /// </summary>
    public void Populate(Item.UserItem item, bool autoHide = false, bool animateHide = true){
        AutoHide = autoHide;
        AnimateHide = animateHide;

        if(item.defn.HasPopup){
            PopupType.SetActive(true);
            DefaultType.SetActive(false);
            PopupItem.SetItem( new Item.UserItem(item.defn),true, false, Requests.RequestType.UITextureBundleCritical);
        }else{
            PopupType.SetActive(false);
            DefaultType.SetActive(true);
            ItemName.text = item.defn.name;

            this.Item.SetItem(item, false, false, Requests.RequestType.UITextureBundleCritical);

            if(AutoHide) {
                Invoke("Hide",1.5f);
            }
        }

        AR_AudioManager.Instance.PlayUIAudio("ReceiveItemPopup","",false,0);
        AR_AudioManager.Instance.PlayItemSound(item.defn.soundKey, 0.2f);
    }

    public override void Show() {
        base.Show();
    }

    /// <summary>
    /// Runs FinishHide at once, so the callback fires before the ReceiveItem sound is played.
    /// </summary>
    public override void Hide() {
            FinishHide();

        AR_AudioManager.Instance.PlayUIAudio("ReceiveItem","",false,0);
    }

    void Tween() {
        iTween.MoveTo(Item.gameObject,toItem.position + new Vector3(0,-0.25f,0), .5f);
        Invoke("FinishHide",.5f);
    }

    /// <summary>
    /// OnHide is invoked after the base hide, and only when it is set.
    /// </summary>
    void FinishHide() {
		Debug.Log("finish hide function");
        base.Hide();
        if(OnHide != null) {
            OnHide.Invoke();
        }
    }

}
