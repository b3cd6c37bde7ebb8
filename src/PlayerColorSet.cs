using UnityEngine;

/// <summary>
/// Holds head, hair and body colour packages assigned in the inspector.
/// </summary>
public class PlayerColorSet : MonoBehaviour
{
	public static PlayerColorSet instance;

	public ColorPackage Head;
	public ColorPackage Hair;
	public ColorPackage Body;

	// Use this for initialization
	void Start ()
	{

	}

	// Update is called once per frame
	void Update ()
	{
		
	}
}
