/*
 * Holds the cached lightning shapes that the generator fills and the preview reads.
 */
using UnityEngine;

public class LightningSet : MonoBehaviour {

	public Lightning_PreCache_Generator.LightningData[] myLightningData;
}
