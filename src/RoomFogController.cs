/*
 * Drives a 0–1 room fog level and pushes it to registered materials. Each frame the level becomes
 * an ambient color blended from happy to sad and a fog amount rescaled between the two cut-offs;
 * materials are written only when either value changes. The level is read from SmartFox room
 * variables once on start and again whenever fogLevel changes, and fogLevelOverride takes priority
 * over local overrides, which block only the normal value. Changes are either applied at once or
 * tweened by a coroutine, and each public tween call first stops any running coroutine.
 * onFoglevelChange is raised as the level moves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RoomFogController : MonoBehaviour
{
	public delegate void OnFogLevelChanged(float newLevel);

	/// <summary>
	/// Set by SetLocalFogOverride and cleared only by ResetLocalOverride. While it is true,
	/// RefreshFogLevel ignores the fogLevel room variable but still applies fogLevelOverride.
	/// </summary>
	public bool UsingLocalOverride { get; private set; }
	/// <summary>
	/// Becomes true only at the end of Start, after GameCore exists, the first server value has
	/// been applied and the room variable listener is registered.
	/// </summary>
	public bool IsReady { get; private set; }

	[Range(0.0f, 1.0f)]
	public float fogLevel = 0.5f;
	public float tweenSpeed = 0.25f;
	/// <summary>
	/// Ambient color end points: a fog level of 0 gives happy and 1 gives sad. With the defaults, a
	/// level of 0.5 gives mid grey (0.5, 0.5, 0.5).
	/// </summary>
	public Color happy = new Color(1, 1, 1, 1);
	public Color sad = new Color(0, 0, 0, 1);
	/// <summary>
	/// Fog amount is 0 below fogAmountMinCutOff and rises linearly to 1 at fogAmountMaxCutOff. With
	/// 0.5 and 1, a level of 0.75 gives (0.75 - 0.5) / 0.5 = 0.5, and 0.4 gives 0.
	/// </summary>
	[Range(0.0f, 1.0f)]
	public float fogAmountMinCutOff = 0.5f;
	[Range(0.0f, 1.0f)]
	public float fogAmountMaxCutOff = 1f;
	public float initialRenderFogStart = 5f;
	public float initialRenderFogEnd = 25f;
	public float renderFogMultiplier = 20f;
	public List<Material> materialsWithAmbientColor = new List<Material>();
	public List<Material> materialsWithFogLevel	= new List<Material>();
	public OnFogLevelChanged onFoglevelChange;

	[Range(0.0f, 1.0f)]
	public float test_value;
	/// <summary>
	/// Inspector toggle: the next Update clears it and tweens toward test_value at tweenSpeed.
	/// </summary>
	public bool test_trigger;

	/// <summary>
	/// Latest value read from the room variables, kept even when it is not applied, so later tweens
	/// return to it.
	/// </summary>
	private float lastServerFogValue	= 0.0f;
	/// <summary>
	/// lastValue and lastFog hold what UpdateValues computed last; AddMaterial seeds a newly added
	/// fog material with lastFog.
	/// </summary>
	private float lastValue;
	private float lastFog;
	private Color currentColor		= new Color(1,1,1,1);

	/// <summary>
	/// True while SetFogToZeroAndReturnCoroutine runs. Server updates then skip their own tween so
	/// the dip and return is not cut short.
	/// </summary>
	private bool tweeningFogToAndFromZero	= false;


	#region Init
	private IEnumerator Start()
	{
		// Polls once per frame until the GameCore singleton exists, since the SmartFox client and
		// room variables are reached through it.
		while( !Singleton<GameCore>.IsCreated )
		{
			yield return 0;
		}

		test_value = fogLevel;

		lastServerFogValue = fogLevel;

		// Forced so the materials get the initial color and fog amount even though nothing has
		// changed yet.
		UpdateValues( true );
		// Snaps to the server value on entry instead of tweening.
		RefreshFogLevel( false );

		// listen for room var updates
		Singleton<GameCore>.Instance.SmartFox.AddEventListener( Sfs2X.Core.SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVarsUpdate );

		IsReady = true;
	}

	void Update()
	{
		if( test_trigger )
		{
			test_trigger = false;
			SetFogLevelToChangeOverTime( test_value, tweenSpeed );
		}

		ClampFogLevel();
		UpdateValues();
	}

	private void UpdateValues( bool forceUpdate = false )
	{
		float col = CalculateColorValue();
		float fog = CalculateFogAmount();

		// Skips the material writes on frames where neither the color factor nor the fog amount
		// changed.
		if( forceUpdate || col != lastValue || fog != lastFog )
		{
			currentColor = Color.Lerp( happy, sad, col );

			UpdateMaterials( fog );
		}
		
		lastValue = col;
		lastFog = fog;
	}

	private void OnDisable()
	{
		if( Singleton<GameCore>.IsCreated && Singleton<GameCore>.Instance.SmartFox != null )
		{
			Singleton<GameCore>.Instance.SmartFox.RemoveEventListener( Sfs2X.Core.SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVarsUpdate );
		}
	}
	#endregion Init <<
	
	private float CalculateColorValue()
	{
		float value		= Mathf.Clamp( fogLevel, 0, 1 );
		value			= fogLevel;

		return 			value;
	}

	private float CalculateFogAmount()
	{
		if( fogLevel < fogAmountMinCutOff )
		{
			return 0;
		}

		float value = ( fogLevel - fogAmountMinCutOff ) / ( fogAmountMaxCutOff - fogAmountMinCutOff );
		value		= Mathf.Clamp( value, 0, 1 );
		
		return 		value;
	}

	private void ClampFogLevel()
	{
		Mathf.Clamp( fogLevel, 0, 1 );
	}

	public void AddMaterial( Material mat )
	{
		if( mat == null )
		{
			return;
		}

		// Each material is added at most once per list, and only when its shader has the property.
		// It receives the current value at once so it matches the materials already registered.
		if( !materialsWithAmbientColor.Contains( mat ) && mat.HasProperty( "_AmbientColor" ) )
		{
			materialsWithAmbientColor.Add( mat );
			mat.SetColor( "_AmbientColor", currentColor );
		}

		if( !materialsWithFogLevel.Contains( mat ) && mat.HasProperty( "_Fog_Level" ) )
		{
			materialsWithFogLevel.Add( mat );
			mat.SetFloat( "_Fog_Level", lastFog );
		}
	}

	private void UpdateMaterials( float currentFog )
	{
		foreach( Material mat in materialsWithAmbientColor )
		{
			mat.SetColor( "_AmbientColor", currentColor );
		}

		foreach( Material mat in materialsWithFogLevel )
		{
			mat.SetFloat( "_Fog_Level", currentFog );
		}
	}

	public void SetFogLevel( float value )
	{
		// The callback fires before fogLevel is assigned and only when the value actually changes;
		// assigning the same value raises nothing.
		if( fogLevel != value && onFoglevelChange != null )
		{
			onFoglevelChange( value );
		}

		fogLevel = value;
	}

	public void SetFogLevelToChangeOverTime( float newValue, float speed )
	{
		// StopAllCoroutines also ends a running zero-and-return sequence, so its flag is cleared
		// here to keep server updates from being skipped.
		tweeningFogToAndFromZero = false;
		StopAllCoroutines();

		StartCoroutine( FogLevelInterpolation( newValue, speed ) );
	}

	private IEnumerator FogLevelInterpolation( float newValue, float speed )
	{
		float startValue = fogLevel;
		float endValue = newValue;
		float t	= 0f;
		// The step is fixed from the frame time when the tween starts. At speed 0.25 with 0.02 s
		// frames it is 0.005, so the tween takes about 200 frames. Mathf.Lerp clamps the final t
		// above 1, so the level lands exactly on endValue.
		float transSpeed = speed * Time.deltaTime;

		while( t <= 1f )
		{
			t += transSpeed;
			Mathf.Clamp( t, 0, 1 );
			fogLevel = Mathf.Lerp( startValue, endValue, t );

			// Listeners are told about every intermediate value, once per frame.
			if( onFoglevelChange != null )
			{
				onFoglevelChange( fogLevel );
			}

			yield return 0;
		}
	}
	
	public void SetFogToZeroThenReturnToNormal()
	{
		tweeningFogToAndFromZero = false;
		StopAllCoroutines();

		StartCoroutine( SetFogToZeroAndReturnCoroutine() );
	}

	private IEnumerator SetFogToZeroAndReturnCoroutine()
	{
		// Dips to zero at speed 1, then climbs back to lastServerFogValue at a quarter of
		// tweenSpeed (0.0625 by default). The return target is read after the dip, so a server
		// change during the dip is still honoured.
		tweeningFogToAndFromZero = true;

		yield return StartCoroutine( FogLevelInterpolation( 0f, 1f ) );

		yield return StartCoroutine( FogLevelInterpolation( lastServerFogValue, tweenSpeed / 4f ) );

		tweeningFogToAndFromZero = false;
	}

	public void SetLocalFogOverride( float level, float speed )
	{
		UsingLocalOverride = true;

		// A speed of zero or less applies the level at once.
		if( speed > 0 )
		{
			SetFogLevelToChangeOverTime( level, speed );
		}
		else
		{
			SetFogLevel( level );
		}
	}

	public void ResetLocalOverride()
	{
		UsingLocalOverride = false;
	}

	// OTHER
	#region EVENTS
	private void OnRoomVarsUpdate( Sfs2X.Core.BaseEvent sfsEvt )
	{
		// Only a change to the variable named fogLevel triggers a tweened refresh; that refresh
		// rereads fogLevelOverride as well.
		if( sfsEvt.Params.Contains( "changedVars" ) )
		{
			System.Collections.ArrayList changedVars = sfsEvt.Params[ "changedVars" ] as System.Collections.ArrayList;

			foreach( var thisVar in changedVars )
			{
				if( thisVar.ToString() == "fogLevel" )
				{
					RefreshFogLevel( true );
				}
			}
		}
	}
	#endregion EVENTS >>

	public void RefreshFogLevel( bool tween )
	{
		if( Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom != null )
		{
			var lastJoinedRoomVar = Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom.GetVariable( "fogLevelOverride" );
			// A non-negative override wins regardless of the GlobalFog mechanic and any local
			// override. A negative override falls through to fogLevel.
			if( lastJoinedRoomVar != null )
			{
				lastServerFogValue = float.Parse( ( ( Sfs2X.Entities.Variables.UserVariable )lastJoinedRoomVar ).GetDoubleValue().ToString() );

				if( lastServerFogValue >= 0f )
				{
					SetFogLevelFromServer( tween );
					return;
				}
			}
			
			lastJoinedRoomVar = Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom.GetVariable( "fogLevel" );
			if( lastJoinedRoomVar != null )
			{
				lastServerFogValue = float.Parse( ( ( Sfs2X.Entities.Variables.UserVariable )lastJoinedRoomVar ).GetDoubleValue().ToString() );
				Debug.Log( "[FOG] Fog Level refresh from server [" + lastServerFogValue + "]" );

				if( Singleton<GameCore>.Instance.IsMechanicEnabled( GameMechanic.GlobalFog ) && !UsingLocalOverride )
				{
					SetFogLevelFromServer( tween );
				}
			}
		}
	}

	private void SetFogLevelFromServer( bool tween )
	{
		if( tween )
		{
			// During a zero-and-return sequence the tween is skipped, but the sequence's return
			// leg still picks up the new value.
			if( !tweeningFogToAndFromZero )
			{
				SetFogLevelToChangeOverTime( lastServerFogValue, tweenSpeed );
			}
		}
		else
		{
			SetFogLevel( lastServerFogValue );
		}

		// Mirrors the server value into test_value so the inspector test starts from it.
		test_value = lastServerFogValue;
	}
}
