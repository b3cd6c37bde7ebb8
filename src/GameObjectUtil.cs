using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Scene searches, transform/curve XML and placing NGUI widgets over world points.
/// </summary>
public static partial class GameObjectUtil
{
	/// <summary>
	/// &lt;trans&gt; with &lt;pos&gt;, &lt;rot&gt; (euler angles) and &lt;scale&gt; children as x/y/z
	/// attributes. Position and rotation are world values; scale is local.
	/// </summary>
	public static XMLNode TransformToXML(Transform t, bool position, bool rotation, bool scale)
	{
		XMLNode node = new XMLNode("trans");
		if (position)
		{
			node.AddNode(Vector3ToXml(t.position, "pos"));
		}
		if (rotation)
		{
			node.AddNode(Vector3ToXml(t.eulerAngles, "rot"));
		}
		if (scale)
		{
			node.AddNode(Vector3ToXml(t.localScale, "scale"));
		}
		return node;
	}

	/// <summary>
	/// Applies what TransformToXML wrote; absent children leave that part unchanged.
	/// </summary>
	public static void XMLToTrans(XMLNode node, Transform t)
	{
		XMLNode pos = node.GetFirstNodeOfType("pos");
		if (pos != null)
		{
			t.position = pos.GetVector3();
		}
		XMLNode rot = node.GetFirstNodeOfType("rot");
		if (rot != null)
		{
			t.eulerAngles = rot.GetVector3();
		}
		XMLNode scale = node.GetFirstNodeOfType("scale");
		if (scale != null)
		{
			t.localScale = scale.GetVector3();
		}
	}

	public static XMLNode Vector3ToXml(Vector3 v, string name)
	{
		XMLNode node = new XMLNode(name);
		node.SetAttribute("x", Format(v.x));
		node.SetAttribute("y", Format(v.y));
		node.SetAttribute("z", Format(v.z));
		return node;
	}

	public static List<GameObject> FindAllGameObjectsWithPrefix(string prefix)
	{
		List<GameObject> found = new List<GameObject>();
		foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
		{
			if (go.name != null && go.name.StartsWith(prefix))
			{
				found.Add(go);
			}
		}
		return found;
	}

	/// <summary>
	/// Every scene object without a parent.
	/// </summary>
	public static List<GameObject> FindAllOrphanedGameObjects()
	{
		List<GameObject> found = new List<GameObject>();
		foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
		{
			if (go.transform.parent == null)
			{
				found.Add(go);
			}
		}
		return found;
	}

	/// <summary>
	/// The local position under t's parent that puts t over worldPoint as the main camera sees it,
	/// through the camera that draws t's layer; z is 0. With clampToScreen the point is kept on
	/// screen. Without both cameras t's local position is returned unchanged.
	/// </summary>
	public static Vector3 NGUIVector3FromWorldPoint(Transform t, Vector3 worldPoint, Vector3 offset, bool clampToScreen)
	{
		Camera worldCamera = Camera.main;
		Camera uiCamera = NGUITools.FindCameraForLayer(t.gameObject.layer);
		if (worldCamera == null || uiCamera == null)
		{
			return t.localPosition;
		}
		Vector3 viewport = worldCamera.WorldToViewportPoint(worldPoint);
		if (clampToScreen)
		{
			viewport.x = Mathf.Clamp01(viewport.x);
			viewport.y = Mathf.Clamp01(viewport.y);
		}
		Vector3 uiWorld = uiCamera.ViewportToWorldPoint(viewport);
		Vector3 local = (t.parent != null) ? t.parent.worldToLocalMatrix.MultiplyPoint3x4(uiWorld) : uiWorld;
		local.z = 0f;
		return local + offset;
	}

	public static void SetNGUITransfromFromWorldPoint(Transform t, Vector3 worldPoint)
	{
		t.localPosition = NGUIVector3FromWorldPoint(t, worldPoint, Vector3.zero, true);
	}

	public static void SetNGUITransformFromWorldPointAndAllowOffScreen(Transform t, Vector3 worldPoint)
	{
		t.localPosition = NGUIVector3FromWorldPoint(t, worldPoint, Vector3.zero, false);
	}

	internal static string Format(float f)
	{
		return f.ToString(CultureInfo.InvariantCulture);
	}
}
