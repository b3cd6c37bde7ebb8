using UnityEngine;

public class ParentMinder : MonoBehaviour
{

	public static ParentMinder instance;

	public GameObject UIGridWindow;

	void Start ()
	{
		instance = this;
	}
	
	void Update ()
	{
		
	}

	public void SendChildrenHome()
	{
		DragDropExtension[] answers = GetComponentsInChildren<DragDropExtension>();

		foreach(DragDropExtension a in answers)
		{
			// See if this particular child is active. If it is, copy it to the grid window and destroy it.
			if (a.gameObject.activeSelf)
			{
				NGUITools.AddChild(UIGridWindow, a.gameObject);
				NGUITools.Destroy(a.gameObject);
			}
		}
	}
}
