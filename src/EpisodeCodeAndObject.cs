/*
 * Serializable inspector pairing of an EpisodeCode with a GameObject, exposed read-only.
 */
using UnityEngine;
using System;

[Serializable]
public class EpisodeCodeAndObject
{
	[SerializeField]
	private EpisodeCode code;

	[SerializeField]
	private GameObject obj;

	public EpisodeCode Code 
	{
		get 
		{
			return code;
		}
	}

	public GameObject Obj
	{
		get 
		{
			return obj;
		}
	}
}
