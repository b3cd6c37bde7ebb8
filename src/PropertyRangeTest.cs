/*
 * Logs from the setter before storing the value. Inspector edits to the serialized _myRange field
 * go straight to the field and skip the setter.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class PropertyRangeTest : MonoBehaviour
{
	[Range(0f, 1f)]
	public float _myRange;

	public float myRange
	{
		get
		{
			return this._myRange;
		}
		set
		{
			this.MyCustomMethod();
			this._myRange = value;
		}
	}

	private void MyCustomMethod()
	{
		Debug.Log("my method called");
	}

	private void Update()
	{
	}
}
