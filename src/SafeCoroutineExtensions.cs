/*
 * Lets any MonoBehaviour start a SafeCoroutine, which begins running at once.
 */
using System.Collections;
using UnityEngine;

public static class SafeCoroutineExtensions
{
	public static SafeCoroutine StartSafeCoroutine(this MonoBehaviour owner, IEnumerator routine)
	{
		return new SafeCoroutine(owner, routine);
	}
}
