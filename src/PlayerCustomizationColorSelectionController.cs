/*
 * A color swatch button: clicking it passes its ColorTintedItem and the ColorPackage on the same
 * object to the avatar customizer's UpdateColorTint.
 */
using Item;
using UnityEngine;

public class PlayerCustomizationColorSelectionController : MonoBehaviour
{
	[SerializeField]
	private CustomizeAvatarScript customize;
	public UISprite color;
	public ColorTintedItem colorTintedItem;
	private ColorPackage colorPackage;
	void Start()
	{
		color = gameObject.GetComponent<UISprite>();
		colorPackage = gameObject.GetComponent<ColorPackage>();
	}
	void Update()
	{
	}
	void OnClick()
	{
		customize.UpdateColorTint(colorTintedItem, colorPackage);
	}

}
