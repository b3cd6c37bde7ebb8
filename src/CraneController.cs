/*
 * Each frame copies the crane head's local height into the z component of the chain material's
 * _Move vector, so the chain shader follows the head.
 */
using UnityEngine;

public class CraneController : MonoBehaviour
{
	public Renderer craneChainRenderer;

	public Transform craneHeadTransform;

	private float totalTime;

	public void Update()
	{
		this.craneChainRenderer.material.SetVector("_Move", new Vector4(0f, 0f, this.craneHeadTransform.localPosition.y, 0f));
	}
}
