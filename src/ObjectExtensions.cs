using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Extension methods on engine objects and lists.
/// </summary>
public static class ObjectExtensions
{
	public static void SetXPos(this Transform t, float x)
	{
		Vector3 p = t.position;
		p.x = x;
		t.position = p;
	}

	public static void SetYPos(this Transform t, float y)
	{
		Vector3 p = t.position;
		p.y = y;
		t.position = p;
	}

	public static void SetZPos(this Transform t, float z)
	{
		Vector3 p = t.position;
		p.z = z;
		t.position = p;
	}

	public static void SetXPosLocal(this Transform t, float x)
	{
		Vector3 p = t.localPosition;
		p.x = x;
		t.localPosition = p;
	}

	public static void SetYPosLocal(this Transform t, float y)
	{
		Vector3 p = t.localPosition;
		p.y = y;
		t.localPosition = p;
	}

	/// <summary>
	/// Parents child under parent; with resetLocal its local position, rotation and scale are
	/// reset, as for a freshly added child, and it takes the parent's layer.
	/// </summary>
	public static void AddChild(this Transform parent, Transform child, bool resetLocal)
	{
		child.parent = parent;
		if (resetLocal)
		{
			child.localPosition = Vector3.zero;
			child.localRotation = Quaternion.identity;
			child.localScale = Vector3.one;
			child.gameObject.layer = parent.gameObject.layer;
		}
	}

	/// <summary>
	/// Back to the parent's origin: zero local position, no local rotation, unit local scale.
	/// </summary>
	public static void Reset(this Transform t)
	{
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}

	/// <summary>
	/// Parents child under parent with its local position, rotation and scale reset.
	/// </summary>
	public static void AddChild(this GameObject parent, GameObject child)
	{
		parent.transform.AddChild(child.transform, true);
	}

	/// <summary>
	/// Rewinds every state of the animation to its start, playing forwards again.
	/// </summary>
	public static void Reset(this Animation animation)
	{
		foreach (AnimationState state in animation)
		{
			state.speed = 1f;
			state.time = 0f;
		}
	}

	/// <summary>
	/// Whether the centre of the renderer's bounds lies in front of the camera and inside its view.
	/// </summary>
	public static bool IsVisibleFrom(this Renderer renderer, Camera camera)
	{
		Vector3 p = camera.WorldToViewportPoint(renderer.bounds.center);
		return p.z > 0f && p.x >= 0f && p.x <= 1f && p.y >= 0f && p.y <= 1f;
	}

	/// <summary>
	/// Plays the animation's clip backwards from its end.
	/// </summary>
	public static void Reverse(this Animation animation)
	{
		if (animation == null || animation.clip == null)
		{
			return;
		}
		AnimationState state = animation[animation.clip.name];
		state.speed = -1f;
		state.time = state.length;
		animation.Play(animation.clip.name);
	}

	public static void SetLayerRecursively(this GameObject go, int layer)
	{
		go.layer = layer;
		foreach (Transform child in go.transform)
		{
			child.gameObject.SetLayerRecursively(layer);
		}
	}

	/// <summary>
	/// Fisher-Yates shuffle in place.
	/// </summary>
	public static void Shuffle<T>(this List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}
}
