/*
 * One segment of the radial inventory bar. Each frame it hides its backing art below a height and
 * spins its cog teeth to match the scroll view's momentum or the panel tween. When flagged as the
 * first or last segment, it also reports its visibility to the bar controller. Start caches the
 * transform and parent controllers that Update relies on. The camera used for visibility tests is
 * fetched lazily from the game panel manager.
 */
using UnityEngine;

public class InventoryCogSegment : MonoBehaviour
{
	public Spin cogTeethSpin;
	public GameObject CogLink;
	public UIUserItem uiUserItem;
	[SerializeField]
	private GameObject[] backingObjs;
	private UIInventoryBarController uiInventoryBarController;
	private ScrollViewRadial scrollViewRadial;
	private UIDragScrollViewRadial _dragScrollViewRadial;
	private Transform cachedTransform;
	private Camera _cam;

	public int itemListIndex = -1;
	public int cogSegmentIndex = -1;
	public bool lastElement = false;
	public bool firstElement = false;
	public bool isBlocker = false;

	public string name;

	/// <summary>
	/// Starts true, so the first hide call takes effect and a first show call is skipped.
	/// </summary>
	private bool isBackingShowing = true;

	public UIDragScrollViewRadial DragScrollViewRadial
	{
		get
		{
			if (_dragScrollViewRadial == null)
			{
				_dragScrollViewRadial = GetComponentInChildren<UIDragScrollViewRadial>();
			}
			return _dragScrollViewRadial;
		}
	}

	private Camera Cam
	{
		get
		{
			if (_cam == null)
			{
				_cam = UIGamePanelManager.Instance.GetComponentInChildren<Camera>();
			}
			return _cam;
		}
	}

	private void Start ()
	{
		cachedTransform = transform;
		uiInventoryBarController = GetComponentInParent<UIInventoryBarController> ();
		scrollViewRadial = GetComponentInParent<ScrollViewRadial>();
	}
	
	public void ResetIndexStatus()
	{
		lastElement = false;
		firstElement = false;
	}

	/// <summary>
	/// Returns true when the renderer is not visible from Cam, and sets isBlocker when it is
	/// visible.
	/// </summary>
	public bool CheckVisibility()
	{
		if ( renderer.IsVisibleFrom(Cam) )
		{
			isBlocker = true;
			return false;
		}
		else
		{
			isBlocker = false;
			return true;
		}
	}

	private void ShowBacking(bool show)
	{
		if (isBackingShowing == show)
		{
			return;
		}

		foreach (GameObject go in backingObjs)
		{
			go.SetActive(show);
		}

		isBackingShowing = show;
	}

	public bool HasItem()
	{
		return (uiUserItem.UserItem != null && uiUserItem.UserItem.defn != null);
	}

	/// <summary>
	/// The backing toggle always runs first. Cog spin and visibility reporting are skipped while
	/// CogLink is inactive.
	/// </summary>
	void Update ()
	{
		//turn on and off backing
		ShowBacking(cachedTransform.position.y > -1.2f);

		if (!CogLink.activeSelf)
		{
			return;
		}

		if (scrollViewRadial != null)
		{
			// Spin speed is proportional to horizontal scroll momentum, scaled by the controller's
			// cogSpinRate.
			cogTeethSpin.rotationsPerSecond = new Vector3(0f, 0f, scrollViewRadial.currentMomentum.x * uiInventoryBarController.cogSpinRate);
		
			//if not moving (touchless) but we're in tween, keep rotating in the proper direction
			if (scrollViewRadial.currentMomentum.x == 0 && uiInventoryBarController.InventoryPanelTweener.enabled)
			{
				// With no momentum while the panel tweens, a fixed speed is used instead. Its sign
				// depends on the tween's z direction and on whether the tween is past halfway.
				// Example: tweening toward a smaller z with tweenFactor 0.7 gives -0.03 times
				// cogSpinRate.
				float rotationSpeed = 0.03f;
				//set direction of spin
				if (uiInventoryBarController.InventoryPanelTweener.from.z > uiInventoryBarController.InventoryPanelTweener.to.z)
				{
					if (uiInventoryBarController.InventoryPanelTweener.tweenFactor > .5f)
					{
						rotationSpeed *= -1f;
					}
				}
				else
				{
					if (uiInventoryBarController.InventoryPanelTweener.tweenFactor < .5f)
					{
						rotationSpeed *= -1f;
					}
				}
				cogTeethSpin.rotationsPerSecond = new Vector3(0f, 0f, rotationSpeed * uiInventoryBarController.cogSpinRate);
			}
		}
		

		//only check first and last,
		//if we're visible, set our current and continue
		//if we're not visible, set our element to invisible and go next
		if (firstElement)
		{
			if ( renderer.IsVisibleFrom(Cam) )
			{
				uiInventoryBarController.isVisible = true;
			}
			else
			{
				uiInventoryBarController.isVisible = false;
			}
			// First and last segments write the same isVisible flag, so a segment holding both
			// roles ends with the last-element result. SetFrustum gets this segment's index with 1
			// for the first end and -1 for the last.
			uiInventoryBarController.SetFrustum(cogSegmentIndex, 1);
		}

		if (lastElement)
		{
			if ( renderer.IsVisibleFrom(Cam) )
			{
				uiInventoryBarController.isVisible = true;
			}
			else
			{
				uiInventoryBarController.isVisible = false;
			}
			uiInventoryBarController.SetFrustum(cogSegmentIndex, -1);
		}
	}
}
