/*
 * Every frame overwrites the referenced material's color with c, undoing any other change to that
 * color.
 */
using UnityEngine;

public class ChangeMaterial : MonoBehaviour
{
	public Material material;

	public Color c;

	private void Start()
	{
	}

	private void Update()
	{
		this.material.color = this.c;
	}
}
