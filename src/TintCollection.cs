/*
 * Holds named tint sets, each made of named maps of colours, in a single instance created from a
 * prefab on first access. The static lookups search that instance by name.
 */
using UnityEngine;

public class TintCollection : MonoBehaviour {
	[System.Serializable]
	public class TintSet
	{
		public string name;
		public TintMap[] tintMaps;
	}
	
	
	[System.Serializable]
	public class TintMap
	{
		public string name;
		public Color[] tints;
	}
	
	public TintSet[] tints;
	
	static TintCollection _instance = null;
	public static TintCollection instance
	{
		get
		{
			if( _instance == null ) {
				// Created lazily by instantiating the Resources prefab, and kept across scene
				// loads.
				_instance = ((GameObject)GameObject.Instantiate(Resources.Load("Prefabs/TintCollection"))).GetComponent<TintCollection>();
				DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}
	}
	
	public static TintSet GetSet(string setName)
	{
		foreach(TintSet tint in instance.tints)
		{
			if( tint.name == setName ) {
				return tint;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns white when no set or map matches, or when tintID is past the end of the map's
	/// colours.
	/// </summary>
	public static Color GetTint(string setName, string mapName, int tintID)
	{
		foreach( TintSet tint in instance.tints) {
			if( tint.name == setName ) {
				foreach( TintMap map in tint.tintMaps) {
					if( map.name == mapName ) {
						return tintID < map.tints.Length ? map.tints[tintID] : Color.white;
					}
				}
			}
		}
		
		return Color.white;
	}
}
