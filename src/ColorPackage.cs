/*
 * Holds four inspector-set colours, each transparent black until assigned.
 */
using UnityEngine;

public class ColorPackage : MonoBehaviour
{

	public Color Color1 = Color.clear;
	public Color Color2 = Color.clear;
	public Color Color3 = Color.clear;
	public Color Color4 = Color.clear;
}
