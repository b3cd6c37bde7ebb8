/*
 * Describes a status effect visual shown on a battle avatar, taken from either an asset bundle or
 * a Resources prefab and attached to one of the avatar's bind points. Initialise loads the object,
 * waiting on the download if needed, then Spawn parents it to the bind point. FinishAndDestroy can
 * arrive at any time; the isBeingDestroyed flag makes a load that finishes later destroy its
 * object instead of showing it. GetFallback builds Resources-only effects for known types.
 */
using System;
using System.Collections;

using UnityEngine;
using Battle;
using Bundles;

[Serializable]
public class PassiveStatusEffect
{
	public StatusEffectType statusType;
	public AvatarBindPoint bindPoint;
	public BundleKey bundleKey;
	public string resourcesPath;

	/// <summary>
	/// The loaded effect object; null until Initialise assigns it.
	/// </summary>
	private GameObject particleGo;
	private bool isBeingDestroyed;

	/// <summary>
	/// A coroutine: the bundle path waits frame by frame for the download, while the Resources path
	/// instantiates at once. A set bundleKey wins over resourcesPath.
	/// </summary>
	public IEnumerator Initialise(BattleAvatar avatar, bool isPlayer)
	{
		if (bundleKey != null)
		{
			BundleManager.Instance.StartDownload(bundleKey, 
				Requests.RequestType.BattleStatusEffectBundle, 
				true);

			while (!BundleManager.Instance.IsAssetDownloaded(bundleKey))
			{
				yield return null;
			}

			// The Resources branch instantiates its prefab, while this branch uses what
			// GetSingleAsset returns as is.
			particleGo = BundleManager.Instance.GetSingleAsset<GameObject>(bundleKey);
		}
		else if(!string.IsNullOrEmpty(resourcesPath))
		{
			particleGo = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath)) as GameObject;
		}

		Spawn (avatar, isPlayer);
	}

	private void Spawn(BattleAvatar avatar, bool isPlayer)
	{
		// Covers FinishAndDestroy being called while Initialise was still waiting: the loaded
		// object is removed rather than attached.
		if (isBeingDestroyed)
		{
			if (particleGo != null)
			{
				GameObject.Destroy(particleGo);
			}
			return;
		}

		// Kept inactive during the move and re-enabled at the end.
		particleGo.SetActive(false);
		particleGo.transform.parent = avatar.GetBindPointTransform(bindPoint);
		particleGo.transform.Reset();
		// The world position is copied from the bind point after Reset, which puts the effect
		// exactly on it.
		particleGo.transform.position = particleGo.transform.parent.position;

		//Not the best fix for bindpoints
		if (isPlayer && bindPoint != AvatarBindPoint.BeneathSlot)
		{
			// Player avatars turn the effect 90 degrees about X at every bind point except
			// BeneathSlot; NPC effects keep the rotation left by Reset.
			particleGo.transform.localEulerAngles = new Vector3(90, 0, 0);
		}

		particleGo.SetActive(true);
	}

	public void FinishAndDestroy()
	{
		// Setting the flag first lets a pending Initialise discard its object when it reaches
		// Spawn.
		isBeingDestroyed = true;
		if (particleGo != null)
		{
			GameObject.Destroy(particleGo);
		}
	}

	/// <summary>
	/// Returns a new effect with no bundle key, so Initialise always takes the Resources path;
	/// types not listed return null. roundsLeft matters only for Rage.
	/// </summary>
	public static PassiveStatusEffect GetFallback(StatusEffectType type, int roundsLeft)
	{
		PassiveStatusEffect returnEffect;

		switch(type)
		{
			case StatusEffectType.Burning:
			returnEffect = BurningFallback();
			break;

			case StatusEffectType.Stunned:
			returnEffect = StunnedFallback();
			break;

			case StatusEffectType.Leaking:
			returnEffect = LeakingFallback();
			break;

			case StatusEffectType.DefensiveBubble:
			returnEffect = DefensiveBubbleFallback();
			break;

			case StatusEffectType.Dizzy:
			returnEffect = DizzyFallback();
			break;

			case StatusEffectType.Oily:
			returnEffect = OilyFallback();
			break;

			case StatusEffectType.Rage:
			returnEffect = RageFallback(roundsLeft);
			break;

			case StatusEffectType.Confused:
			returnEffect = ConfusedFallback();
			break;

			case StatusEffectType.Revenge:
			returnEffect = RevengeFallback();
			break;

			case StatusEffectType.Unleash:
			returnEffect = UnleashFallback();
			break;

			case StatusEffectType.Stabilised:
			returnEffect = StabilisedFallback();
			break;

			case StatusEffectType.Rejuvenation:
			returnEffect = RejuvenationFallback();
			break;

			default:
			returnEffect = null;
			break;

		}

		return returnEffect;
	}

	#region Fallbacks

	/// <summary>
	/// Each fallback sets the type, a bind point and a Resources path; bundleKey is left null
	/// whether or not it is assigned explicitly.
	/// </summary>
	private static PassiveStatusEffect BurningFallback()
	{
		PassiveStatusEffect returnEffect = new PassiveStatusEffect();
		returnEffect.statusType = StatusEffectType.Burning;
		returnEffect.bindPoint = AvatarBindPoint.Centre;
		returnEffect.bundleKey = null;
		returnEffect.resourcesPath = "Battle/StatusEffectFallbacks/VFX_Burning";
		return returnEffect;
	}

	private static PassiveStatusEffect DizzyFallback()
	{
		PassiveStatusEffect returnEffect = new PassiveStatusEffect();
		returnEffect.statusType = StatusEffectType.Dizzy;
		returnEffect.bindPoint = AvatarBindPoint.Head;
		returnEffect.resourcesPath = "Battle/StatusEffectFallbacks/VFX_Dizzy";
		return returnEffect;
	}

	private static PassiveStatusEffect DefensiveBubbleFallback()
	{
		return new PassiveStatusEffect()
		{
			statusType = StatusEffectType.DefensiveBubble, bindPoint = AvatarBindPoint.Centre, resourcesPath = "Battle/StatusEffectFallbacks/VFX_DefensiveBubble"
		};
	}

	private static PassiveStatusEffect LeakingFallback()
	{
		return new PassiveStatusEffect()
		{
			statusType = StatusEffectType.Leaking, bindPoint = AvatarBindPoint.Centre, resourcesPath = "Battle/StatusEffectFallbacks/VFX_Leaking"
		};
	}

	/// <summary>
	/// Oily sits on BeneathSlot, the one bind point Spawn does not rotate for players.
	/// </summary>
	private static PassiveStatusEffect OilyFallback()
	{
		return new PassiveStatusEffect()
		{
			statusType = StatusEffectType.Oily, bindPoint = AvatarBindPoint.BeneathSlot, resourcesPath = "Battle/StatusEffectFallbacks/VFX_Oily"
		};
	}

	private static PassiveStatusEffect RageFallback(int roundsLeft)
	{
		PassiveStatusEffect returnEffect = new PassiveStatusEffect();
		returnEffect.statusType = StatusEffectType.Rage;
		returnEffect.bindPoint = AvatarBindPoint.Head;

		switch(roundsLeft)
		{
			// Rage picks a crown by rounds left: 0 or 1 gives level 1, 2 and 3 give levels 2 and
			// 3, and any other value, such as 5 or -1, gives level 4.
			case 0:
			case 1:
				returnEffect.resourcesPath = "Battle/StatusEffectFallbacks/RageFireCrown_LVL01_VFX";
				break;

			case 2:
				returnEffect.resourcesPath = "Battle/StatusEffectFallbacks/RageFireCrown_LVL02_VFX";
				break;

			case 3:
				returnEffect.resourcesPath = "Battle/StatusEffectFallbacks/RageFireCrown_LVL03_VFX";
				break;

			default:
				returnEffect.resourcesPath = "Battle/StatusEffectFallbacks/RageFireCrown_LVL04_VFX";
				break;
		}
	
		return returnEffect;
	}

	private static PassiveStatusEffect RevengeFallback()
	{
		return new PassiveStatusEffect()
		{
			statusType = StatusEffectType.Revenge, bindPoint = AvatarBindPoint.Centre, resourcesPath = "Battle/StatusEffectFallbacks/Revenge_VFX"
		};
	}

	private static PassiveStatusEffect UnleashFallback()
	{
		PassiveStatusEffect returnEffect = new PassiveStatusEffect();
		returnEffect.statusType = StatusEffectType.Unleash;
		returnEffect.bindPoint = AvatarBindPoint.Head;
		returnEffect.resourcesPath = "Battle/StatusEffectFallbacks/Unleash_VFX";
		return returnEffect;
	}

	private static PassiveStatusEffect StunnedFallback()
	{
		PassiveStatusEffect returnEffect = new PassiveStatusEffect();
		returnEffect.statusType = StatusEffectType.Stunned;
		returnEffect.bindPoint = AvatarBindPoint.Head;
		returnEffect.resourcesPath = "Battle/StatusEffectFallbacks/VFX_Stunned";
		return returnEffect;
	}

    private static PassiveStatusEffect ConfusedFallback()
    {
        PassiveStatusEffect returnEffect = new PassiveStatusEffect();
        returnEffect.statusType = StatusEffectType.Confused;
        returnEffect.bindPoint = AvatarBindPoint.Head;
        // Confused reuses the Stunned prefab path, so both look the same.
        returnEffect.resourcesPath = "Battle/StatusEffectFallbacks/VFX_Stunned";
        return returnEffect;
    }

	private static PassiveStatusEffect StabilisedFallback()
	{
		PassiveStatusEffect returnEffect = new PassiveStatusEffect();
		returnEffect.statusType = StatusEffectType.Stabilised;
		returnEffect.bindPoint = AvatarBindPoint.Centre;
		returnEffect.bundleKey = null;
		returnEffect.resourcesPath = "Battle/StatusEffectFallbacks/StabilityVFX";
		return returnEffect;
	}

	private static PassiveStatusEffect RejuvenationFallback()
	{
		PassiveStatusEffect returnEffect = new PassiveStatusEffect();
		returnEffect.statusType = StatusEffectType.Rejuvenation;
		returnEffect.bindPoint = AvatarBindPoint.Head;
		returnEffect.bundleKey = null;
		returnEffect.resourcesPath = "Battle/StatusEffectFallbacks/RejuvenateVFX";
		return returnEffect;
	}

	#endregion
}
