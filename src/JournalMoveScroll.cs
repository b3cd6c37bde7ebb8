using UnityEngine;

/// <summary>
/// A left or right arrow of the crafting journal. A click brings the next page (or book) in the
/// arrow's direction to the middle of the scroll view: the child of centerOnChild that lies
/// nearest to relativeMovement units from the one centred now.
/// </summary>
public class JournalMoveScroll : MonoBehaviour
{
	public UIScrollView scrollview;
	public UICenterOnChild centerOnChild;

	// The step to the wanted child, in view units: negative looks to the left.
	public int relativeMovement;

	// True while the scroll view shows the books rather than a book's pages.
	public bool focusingCraftingBooks;

	// Set when the view changes: the centred child is then unknown, so the next click goes from
	// the view's middle rather than from the last centred child.
	public bool craftingBookWorkAround;

	void OnClick()
	{
		if (scrollview == null || centerOnChild == null || relativeMovement == 0)
		{
			return;
		}

		Transform parent = centerOnChild.transform;
		Transform panel = scrollview.panel != null ? scrollview.panel.transform : scrollview.transform;

		Vector3 from;
		GameObject centred = centerOnChild.centeredObject;
		if (craftingBookWorkAround || centred == null || !centred.activeInHierarchy || centred.transform.parent != parent)
		{
			Vector4 clip = scrollview.panel != null ? scrollview.panel.finalClipRegion : new Vector4(0f, 0f, 0f, 0f);
			from = new Vector3(clip.x, clip.y, 0f);
			craftingBookWorkAround = false;
		}
		else
		{
			from = panel.InverseTransformPoint(centred.transform.position);
		}

		Vector3 wanted = from + new Vector3(relativeMovement, 0f, 0f);
		Transform best = null;
		float bestDistance = float.MaxValue;
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (!child.gameObject.activeInHierarchy)
			{
				continue;
			}
			Vector3 local = panel.InverseTransformPoint(child.position);
			// Only children on the arrow's side of the current one.
			if (Mathf.Sign(local.x - from.x) != Mathf.Sign(relativeMovement) || Mathf.Abs(local.x - from.x) < 1f)
			{
				continue;
			}
			float distance = Mathf.Abs(local.x - wanted.x);
			if (distance < bestDistance)
			{
				bestDistance = distance;
				best = child;
			}
		}

		if (best != null)
		{
			centerOnChild.CenterOn(best);
		}
	}
}
