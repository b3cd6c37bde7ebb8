/*
 * Reports player entry into this trigger volume to the sibling MusicCondition as met. When
 * failOnExit is set, it also reports player exit as failed.
 */
using UnityEngine;

[RequireComponent(typeof(MusicPlaylist)), RequireComponent(typeof(MusicCondition))]
public class TriggerPlayMusic : MonoBehaviour
{
	private MusicCondition condition;

	public bool failOnExit;

	private void Awake()
	{
		this.condition = base.GetComponent<MusicCondition>();
	}

	private void OnTriggerEnter(Collider collider)
	{
		// The check uses the layer of the collider's parent, so player colliders must sit under a
		// parent on the "Player" layer. A collider with no parent cannot pass this line.
		if (collider.transform.parent.gameObject.layer == LayerMask.NameToLayer("Player"))
		{
			this.condition.TriggerConditionMet();
		}
	}

	private void OnTriggerExit(Collider collider)
	{
		if (this.failOnExit && collider.transform.parent.gameObject.layer == LayerMask.NameToLayer("Player"))
		{
			this.condition.TriggerConditionFail();
		}
	}
}
