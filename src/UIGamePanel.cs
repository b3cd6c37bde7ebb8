/// <summary>
/// Abstract root class for game panels. Ideally, you should not directly access
/// UIGamePanelManager outside this class, since the rules and implementation
/// may change over time.
/// </summary>
using UnityEngine;

public class UIGamePanel : MonoBehaviour 
{
	#region Public variables
	public bool IsNonModal;
	#endregion
	
	#region Serialized variables
	[SerializeField]
	protected UITweener hideTween;
	
	[SerializeField]
	private Object[] assetsToUnloadOnHide;
	
	[SerializeField]
	private GameObject audioParent;
	#endregion

	#region Controller Properties
	protected Animation UIAnimation { get; set; }
	protected bool IsHiding { get; private set; }

	public UIPanel panel { get { return GetComponentInChildren<UIPanel>(); }}
	public Callback OnHide { get; set; }
	#endregion

	#region Lifecycle methods
	void Awake()
	{
		IsHiding = false;
	}
	#endregion

	#region Controller methods
	public virtual void Show()
	{		
		gameObject.SetActive(true);

		// Hide calls Reset and Reverse on UIAnimation and uses its clip length, so a panel hidden
		// before Show gets neither.
		UIAnimation = animation;
		
		if(audioParent) { audioParent.SetActive(true); }
	}
	
	public virtual void Hide()
	{
		// Repeat calls return here, so assets are unloaded, OnHide runs and the manager is
		// notified once per panel.
		if(IsHiding)
		{
			return;
		}

		IsHiding = true;

		// Unload assets
		foreach(Object asset in assetsToUnloadOnHide) { Resources.UnloadAsset(asset); }
		
		Debug.Log("[UI] Hiding panel of type " + this.GetType().Name + " modal=" + !this.IsNonModal);

		float timeToDestroy = CalculateTimeToHide();

		if(UIAnimation)
		{
			UIAnimation.Reset();
			UIAnimation.Reverse();
		}
		
		if(hideTween)
		{
			hideTween.ResetToBeginning();
			hideTween.enabled = true;
		}
		
		if(OnHide != null)
		{
			OnHide();
		}
		
		// Destruction waits for the hide animation or tween, while the manager is notified right
		// away, before the object is gone.
		if(timeToDestroy > 0) { Destroy(gameObject, timeToDestroy); }
		else { Destroy(gameObject); }
		
		if(UIGamePanelManager.Instance != null)
		{
			UIGamePanelManager.Instance.OnPanelHide(this);
		}
	}
	
	public virtual float CalculateTimeToHide()
	{
		float time = 0;
		
		if(UIAnimation) { time = UIAnimation.clip.length; }
		// Takes the longer of the clip length and the tween's delay plus duration. A 0.5 s clip
		// and a tween with 0.2 s delay and 0.4 s duration give 0.6 s. With neither, the result is
		// 0 and the object is destroyed at once.
		if(hideTween) { time = Mathf.Max(time, hideTween.AccumulatedDelay + hideTween.Duration); }
		
		return time;
	}

    public virtual void Populate()
    {

    }
	#endregion
}
