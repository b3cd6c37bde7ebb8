/*
 * Small item icon that slides off east or west and destroys its own game object 1.5 seconds after
 * the slide starts.
 */
using UnityEngine;

public class UIItemGetSmallPanel : UIGamePanel {

    public UIUserItem Item;

	public UIMetaTweener tweenPositionEast;
	public UIMetaTweener tweenPositionWest;

    public void Populate(Item.UserItem userItem){
        this.Item.SetItem(userItem, false, false, Requests.RequestType.UITextureBundleCritical);
    }

    public void StartTweenSouth() {
		// Random.Range with integer bounds excludes the maximum, so rand is 0 or 1 and each
		// direction is picked about half the time.
		int rand = Random.Range(0,2);
		if(rand == 0) {
			tweenPositionEast.PlayForward();
		} else {
			tweenPositionWest.PlayForward();
		}
        Invoke("FinishHide",1.5f);
    }

	/// <summary>
	/// Moves the icon's parent, not the icon itself; an unparented icon stays put.
	/// </summary>
	public void SetStartPosition(Vector3 position) {
		if(Item.transform.parent != null) {
			Item.transform.parent.position = position;
		}
	}

    void FinishHide() {
        Destroy(gameObject);
    }
}
