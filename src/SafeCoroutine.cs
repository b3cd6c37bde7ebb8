using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A coroutine whose exception is logged and ends only itself, so a caller that yields on
/// coroutine goes on.
/// </summary>
public class SafeCoroutine
{
	public Coroutine coroutine { get; private set; }

	public SafeCoroutine(MonoBehaviour owner, IEnumerator routine)
	{
		coroutine = owner.StartCoroutine(Run(routine));
	}

	private static IEnumerator Run(IEnumerator routine)
	{
		while (true)
		{
			object current;
			try
			{
				if (!routine.MoveNext())
				{
					yield break;
				}
				current = routine.Current;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				yield break;
			}

			// Nested routines are wrapped too, so their exceptions are caught here as well.
			IEnumerator nested = current as IEnumerator;
			yield return (nested != null) ? Run(nested) : current;
		}
	}
}
