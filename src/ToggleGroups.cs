using UnityEngine;

/// <summary>
/// Art debug aid: four groups of scene objects that the developer console switches on and off.
/// </summary>
public class ToggleGroups : MonoBehaviour
{
	public GameObject[] groupA;
	public GameObject[] groupB;
	public GameObject[] groupC;
	public GameObject[] groupD;

	public void ToggleGroupA(bool on)
	{
		SetGroupActive(groupA, on);
	}

	public void ToggleGroupB(bool on)
	{
		SetGroupActive(groupB, on);
	}

	public void ToggleGroupC(bool on)
	{
		SetGroupActive(groupC, on);
	}

	public void ToggleGroupD(bool on)
	{
		SetGroupActive(groupD, on);
	}

	void SetGroupActive(GameObject[] group, bool on)
	{
		if (group == null)
		{
			return;
		}

		foreach (GameObject go in group)
		{
			if (go)
			{
				go.SetActive(on);
			}
		}
	}
}
