using UnityEngine;

/// <summary>
/// Unity constructs MonoBehaviours itself; this constructor must not call Unity APIs.
/// </summary>
public class InteractionSystemFSM : MonoBehaviour
{
	public InteractionSystemFSM ()
	{

	}

	// Use this for initialization
	void Start ()
	{

	}

	// Update is called once per frame
	void Update ()
	{
	
	}
}
