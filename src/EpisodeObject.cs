/*
 * Component base whose Populate(Episode) does nothing unless overridden.
 */
using UnityEngine;

public class EpisodeObject : MonoBehaviour
{
	public virtual void Populate(Episode episode)
	{
		return;
	}
}
