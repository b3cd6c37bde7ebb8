/*
 * Runs in edit mode too. On enable and every frame, it reads the sprite renderer's current
 * property block into a fresh MaterialPropertyBlock and assigns it back.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SpriteOutline : MonoBehaviour
{
	private SpriteRenderer spriteRenderer;

	public Color color = Color.white;

	private void OnEnable()
	{
		// The renderer is cached only here, so UpdateOutline depends on OnEnable having found a
		// SpriteRenderer on this object.
		this.spriteRenderer = base.GetComponent<SpriteRenderer>();
		this.UpdateOutline(true);
	}

	private void OnDisable()
	{
		this.UpdateOutline(false);
	}

	private void Update()
	{
		this.UpdateOutline(true);
	}

	private void UpdateOutline(bool outline)
	{
		MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
		this.spriteRenderer.GetPropertyBlock(materialPropertyBlock);
		this.spriteRenderer.SetPropertyBlock(materialPropertyBlock);
	}
}
