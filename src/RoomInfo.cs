using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

// This is a component for scene editing and storing scene
// metadata. This way, level flow can customize how it gets
// its metadata.

public class RoomInfo : MonoBehaviour
{
	/// <summary>
	/// Objects are found by name: an optional prefix followed by this suffix. For example,
	/// "Cave_RoomInfo" has the prefix "Cave_".
	/// </summary>
	public const string RoomInfoSuffix = "RoomInfo";
	public const string FogConfigNodeName	= "fog";

	public string displayedName             = string.Empty;
	public string roomID                    = string.Empty;
	public string battleID                  = string.Empty;
	
	public Vector3 DefaultCameraAngles      = new Vector3( 40, 90, 0 );
	public string musicID                   = string.Empty;               
	public Mesh Navmesh{ get{ return navmesh; } }
	[SerializeField] private Mesh navmesh           = null;
	public string fogRegionKey              = string.Empty;

	/// <summary>
	/// Hidden from the inspector. These fog values travel as XML through GetFogConfigXML and
	/// FromFogXML.
	/// </summary>
	[HideInInspector] public int maxAether = 10000;
	[HideInInspector] public int minAether = 1000;
	[HideInInspector] public int aetherUse = 5;
	[HideInInspector] public float startingFogLevel = 0.5f;
	[HideInInspector] public float aetherDecay = 0.025f;
	[HideInInspector] public float goalPerPlayer = 80f;
	[HideInInspector] public float fogDecaySlow = 0.95f;
	[HideInInspector] public float fogDecayFast = 0.90f;
	[HideInInspector] public float fogGrowSlow = 1.05f;
	[HideInInspector] public float fogGrowFast = 1.10f;

	public bool hasGreatEngine;

	/// <summary>
	/// Attribute names must match the ones read in FromFogXML. Float ToString and float.Parse both use
	/// the invariant culture.
	/// </summary>
	public XMLNode GetFogConfigXML()
	{
		XMLNode node				= new XMLNode( FogConfigNodeName );
		node.SetAttribute( "aetherUse", aetherUse.ToString() );
		node.SetAttribute( "baseFog", startingFogLevel.ToString( CultureInfo.InvariantCulture ) );
		node.SetAttribute( "decaySlow", fogDecaySlow.ToString( CultureInfo.InvariantCulture ) );
		node.SetAttribute( "decayFast", fogDecayFast.ToString( CultureInfo.InvariantCulture ) );
		node.SetAttribute( "growSlow", fogGrowSlow.ToString( CultureInfo.InvariantCulture ) );
		node.SetAttribute( "growFast", fogGrowFast.ToString( CultureInfo.InvariantCulture ) );
		node.SetAttribute( "aetherDecay", aetherDecay.ToString( CultureInfo.InvariantCulture ) );
		node.SetAttribute( "goalPerPlayer", goalPerPlayer.ToString( CultureInfo.InvariantCulture ) );
		node.SetAttribute( "maxAether", maxAether.ToString() );
		node.SetAttribute( "minAether", minAether.ToString() );

		return node;
	}

	public void FromFogXML( XMLNode node )
	{
		// A null node, or one not named "fog", leaves every field unchanged.
		if( node == null || node.ElementName != FogConfigNodeName )
		{
			return;
		}

		// Integer attributes have fallbacks, but float attributes are parsed without one. If a
		// parse throws, fields assigned before it keep their new values.
		aetherUse			= node.GetInteger( "aetherUse", 5 );
		startingFogLevel	= float.Parse( node.GetString( "baseFog" ), CultureInfo.InvariantCulture );
		fogDecaySlow		= float.Parse( node.GetString( "decaySlow" ), CultureInfo.InvariantCulture );
		fogDecayFast		= float.Parse( node.GetString( "decayFast" ), CultureInfo.InvariantCulture );
		fogGrowSlow			= float.Parse( node.GetString( "growSlow" ), CultureInfo.InvariantCulture );
		fogGrowFast			= float.Parse( node.GetString( "growFast" ), CultureInfo.InvariantCulture );
		aetherDecay			= float.Parse( node.GetString( "aetherDecay" ), CultureInfo.InvariantCulture );
		goalPerPlayer		= float.Parse( node.GetString( "goalPerPlayer" ), CultureInfo.InvariantCulture );
		maxAether			= node.GetInteger( "maxAether", 10000 );
		minAether			= node.GetInteger( "minAether", 1000 );
	}

	public static RoomInfo AddToScene( string prefix = null )
	{
		// A null prefix concatenates as empty, so the object is named just "RoomInfo".
		GameObject roomInfoOb = new GameObject( prefix + RoomInfoSuffix );
		return roomInfoOb.AddComponent<RoomInfo>();
	}

	// Returns the first RoomInfo in the current scene whose game object name
	// ends with "RoomInfo". Optionally filters by a name prefix. If no
	// appropriate RoomInfo is found, returns null.
	public static RoomInfo FindInCurrentScene( string prefix = null )
	{
		string targetName = prefix + RoomInfoSuffix;
		// GameObject.Find returns active objects only.
		GameObject roomInfoObject = GameObject.Find( targetName );
		if( roomInfoObject == null )
		{
			return null;
		}
		RoomInfo roomInfo = roomInfoObject.GetComponent<RoomInfo>();
		if( roomInfo == null )
		{
			string roomInfoComponentName = typeof( RoomInfo ).FullName;
			Debug.LogError( "No " + roomInfoComponentName + " found on object " + targetName + " in current scene" );
		}
		return roomInfo;
	}

	// Returns the prefix (including separator) for a RoomInfo object. Returns
	// null (and logs a warning) if the name of the current RoomInfo doesn't end
	// with "RoomInfo".
	public string GetPrefix()
	{
		if( !this.name.EndsWith( RoomInfoSuffix, System.StringComparison.Ordinal ) )
		{
			Debug.LogWarning( "Name of room info object " + name + " in current scene does not end with \"RoomInfo\"" );
			return null;
		}
		// Strips the suffix, so "Cave_RoomInfo" becomes "Cave_". An object named exactly
		// "RoomInfo" gives an empty prefix.
		return this.name == null ? string.Empty : this.name.Remove( this.name.Length - RoomInfoSuffix.Length, RoomInfoSuffix.Length );
	}

	// Returns a map from a prefix (including separator) to the RoomInfo with the
	// corresponding name.
	public static Dictionary<string, RoomInfo> FindAllInCurrentScene()
	{
		Dictionary<string, RoomInfo> result = new Dictionary<string, RoomInfo>();
		RoomInfo[] roomInfos = GameObject.FindObjectsOfType<RoomInfo>();
		foreach( RoomInfo roomInfo in roomInfos )
		{
			string prefix = roomInfo.GetPrefix();
			if( prefix == null )
			{
				continue;
			}
			// When prefixes collide, the one met first in the array is kept.
			if( result.ContainsKey( prefix ) )
			{
				Debug.LogError( "Found duplicate room info with prefix \"" + prefix + "\" in current scene,"
					+ " only the first will be used" );
			}
			else
			{
				result[ prefix ] = roomInfo;
			}
		}
		return result;
	}
}
