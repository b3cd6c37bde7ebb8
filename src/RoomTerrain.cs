/*
 * Registers itself as the room's terrain with ExplorableRoomLogic when that instance exists. It
 * caches its renderer's material instance so the fog level can be set and the fog color read.
 */
using UnityEngine;

public class RoomTerrain : MonoBehaviour
{
	private Material terrainMaterial;

	private void Start()
	{
		if( ExplorableRoomLogic.instance )
		{
			ExplorableRoomLogic.instance.roomTerrain = this;
		}

		terrainMaterial = renderer.material;
	}

	public void SetMaterialFogLevel( float value )
	{
		terrainMaterial.SetFloat( "_Fog_Level", value );
	}

	public Color GetMaterialFogColor()
	{
		return terrainMaterial.GetColor( "_Fog_Color2" );
	}
}
