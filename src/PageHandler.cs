/*
 * Shows one page of a fixed array of UIPanels at a time and animates the switch between them.
 * GoToPage clamps the index, marks a change in progress, and either waits for the wood panel
 * animation or calls ShowTargetPage at once. ShowTargetPage slides and fades the new page in and
 * the old one out, and the end of the fade-out clears the busy flag. Until then, further GoToPage
 * calls return false.
 */
using UnityEngine;

public class PageHandler : MonoBehaviour
{
	private const int NoPage = -1;
	public Animator woodPanelAnimator;
	[SerializeField]
	private UIPanel[] pages;
	[SerializeField]
	private float tweenDuration = 0.1f;
	[SerializeField]
	private AnimationCurve alphaTweenCurve;
	[SerializeField]
	private AnimationCurve positionTweenCurve;
	[SerializeField]
	private Vector3 tweenPositionOffset = new Vector3(360, 0, 0);
	
	private int currentPage = NoPage;
	private int lastTargetPage;
	private bool isChangingPage;

	public int CurrentPage
	{
		get { return currentPage; }
	}
	
	private int LastPage
	{
		get { return pages.Length - 1; }
	}

	private void Awake()
	{
		ValidatePages();
		foreach (var page in pages)
		{
			page.gameObject.SetActive(false);
		}
	}

	private void ValidatePages()
	{
		if (pages.Length <= 0)
		{
			Debug.LogError("[" + GetType().Name + "] Must have at least one page in page handler on " + name);
			return;
		}
		
		for (var i = 0; i < pages.Length; i++)
		{
			var page = pages[i];
			if (page == null)
			{
				Debug.LogError("[" + GetType().Name + "] Page index " + i + " missing, cannot have page gaps in page handler on " + name);
				return;
			}
		}
	}

	public bool GoToPage(int page)
	{
		// Requests are clamped before comparing, so with three pages GoToPage(7) targets page 2
		// and is refused if page 2 is already current.
		if (isChangingPage || currentPage == Clamp(page))
		{
			return false;
		}

		// Change page targetting
		isChangingPage = true;
		lastTargetPage = Clamp(page);

		// New page being displayed
		if (woodPanelAnimator.gameObject.activeSelf)
		{
			woodPanelAnimator.SetTrigger("Trigger");
			// The 0.2 second delay lets the wood panel animation play before the page switch
			// starts.
			Invoke("ShowTargetPage", 0.2f);
		}
		else
		{
			ShowTargetPage();
		}

		return true;
	}

	private int Clamp(int num)
	{
		return Mathf.Clamp(num, 0, LastPage);
	}

	private void ShowTargetPage()
	{
		var newPage = pages[lastTargetPage];

		// Don't have a current page to transition from
		if (currentPage == NoPage)	// Our first page
		{
			newPage.gameObject.SetActive(true);
			isChangingPage = false;
		}
		// Transition between previous and current pages
		else
		{
			// Moving from page 0 to page 2 gives +1, so the new page starts at
			// -tweenPositionOffset and slides to zero while the old page slides to
			// +tweenPositionOffset.
			var xDirection = Mathf.Sign(lastTargetPage - currentPage);

			newPage.transform.localPosition = tweenPositionOffset * -xDirection;
			newPage.alpha = 0;
			newPage.gameObject.SetActive(true);

			TweenPosition.Begin(newPage.gameObject, tweenDuration, Vector3.zero, positionTweenCurve);
			TweenAlpha.Begin(newPage.gameObject, tweenDuration, 1, alphaTweenCurve);

			var oldPage = pages[currentPage];
			TweenPosition.Begin(oldPage.gameObject, tweenDuration, tweenPositionOffset * xDirection, positionTweenCurve);

			var tween = TweenAlpha.Begin(oldPage.gameObject, tweenDuration, 0, alphaTweenCurve);
			tween.onFinished.Add(new EventDelegate(() =>
			{
				isChangingPage = false;
				oldPage.gameObject.SetActive(false);
			}));
		}

		// currentPage changes at once, before the tweens finish.
		currentPage = lastTargetPage;
	}
}
