/*
 * Spawns aether or RP particle effects from Resources prefabs and steers each effect's attractor
 * toward the matching HUD meter. Fire picks a prefab by particle type and by whether that mechanic
 * is enabled, sets the particle limit to the requested amount, and reparents the emitter under the
 * caller's transform. Each frame a spawned instance moves its attractor to the meter's screen
 * position projected into world space. Once attraction finishes, it destroys itself, its emitter
 * and its attractor.
 */
using UnityEngine;

public class ParticleController : MonoBehaviour
{
	const string WithAethermeterPrefabPath = "Prefabs/Particles/Aether Particles";
	const string NoAethermeterPrefabPath = "Prefabs/Particles/Aether Particles (no aethermeter)";
	const string RPPrefabPath = "Prefabs/Particles/RP Particles";

	[SerializeField]
	private ParticleSystem system;
	[SerializeField]
	private ParticleAttractor attractor;

	[SerializeField]
	private ParticleType particleType;

	/// <summary>
	/// Prefabs are cached across instances and loaded only on first property access; the
	/// no-aethermeter one is kept as a plain GameObject because it is spawned without a controller.
	/// </summary>
	private static ParticleController withAethermeterPrefab;
	private static GameObject noAethermeterPrefab;
	private static ParticleController rpPrefab;

	public enum ParticleType
	{
		Aether,
		RP
	}

	private static ParticleController WithAethermeterPrefab
	{
		get
		{
			if (withAethermeterPrefab == null)
			{
				GameObject pPrefab = (GameObject)Resources.Load(WithAethermeterPrefabPath);
				withAethermeterPrefab = pPrefab.GetComponent<ParticleController>();
			}
			return withAethermeterPrefab;
		}
	}

	private static GameObject NoAethermeterPrefab
	{
		get
		{
			if (noAethermeterPrefab == null)
			{
				noAethermeterPrefab = (GameObject)Resources.Load(NoAethermeterPrefabPath);
			}
			return noAethermeterPrefab;
		}
	}

	private static ParticleController RPPrefab
	{
		get
		{
			if (rpPrefab == null)
			{
				GameObject pPrefab = (GameObject)Resources.Load(RPPrefabPath);
				rpPrefab = pPrefab.GetComponent<ParticleController>();
			}
			return rpPrefab;
		}
	}

	void Start()
	{
		UpdateParticleAttractorTransform();
	}

	private void Update()
	{
		if (attractor && attractor.FinishedAttracting)
		{
			Destroy(gameObject);
			// Emitter and attractor are destroyed individually because they get reparented under
			// the emitter transform and the camera, so they no longer sit under this object.
			Destroy(system.gameObject);
			Destroy(attractor.gameObject);
		}
		else
		{
			UpdateParticleAttractorTransform();
		}
	}

	public static void Fire(ParticleType particleType, int amount, Transform emitterTransform)
	{
		switch (particleType)
		{
			case ParticleType.Aether:
			{
				if (Singleton<GameCore>.Instance.IsMechanicEnabled(GameMechanic.Aether))
				{
					ParticleController p = (ParticleController)Instantiate(WithAethermeterPrefab);
					p.system.maxParticles = amount;
					p.ParentParticleEmitterTo(emitterTransform);
				}
				else
				{
					// With Aether disabled, only the particles are attached to the emitter; no
					// amount limit or attractor tracking is applied.
					GameObject p = (GameObject)Instantiate(NoAethermeterPrefab);
					p.particleSystem.transform.parent = emitterTransform;
					p.particleSystem.transform.Reset();
				}
				break;
			}
			case ParticleType.RP:
			{
				if (Singleton<GameCore>.Instance.IsMechanicEnabled(GameMechanic.RP))
				{
					// RP particles only shown when using RP
					ParticleController p = (ParticleController)Instantiate(RPPrefab);
					p.system.maxParticles = amount;
					p.ParentParticleEmitterTo(emitterTransform);
				}
				break;
			}
		}
	}

	private void ParentParticleEmitterTo(Transform t)
	{
		// A prefab without an assigned particle system leaves its emitter where it spawned.
		if (!system)
		{
			return;
		}
		system.transform.parent = t;
		system.transform.Reset();
	}

	/// <summary>
	/// Update the attractor's position based on the current UI aethermeter position.
	/// </summary>
	private void UpdateParticleAttractorTransform()
	{
		if (!attractor)
		{
			return;
		}

		Vector3 screenspaceCoords = Vector3.zero;
		switch (particleType)
		{
			case ParticleType.Aether:
				screenspaceCoords = CalculateScreenSpaceCoords(UIGamePanelManager.Instance.TheHUD.UIAetherMeter.GetBackground());
				break;
			case ParticleType.RP:
				screenspaceCoords = CalculateScreenSpaceCoords(UIGamePanelManager.Instance.TheHUD.UIRPBar.gameObject);
				break;
		}
		// Zero means the meter object was null, since CalculateScreenSpaceCoords returns zero for
		// it, so the attractor keeps its last position.
		if (screenspaceCoords == Vector3.zero)
		{
			return;
		}

		// Get the layer of the gameobject
		Camera c = NGUITools.FindCameraForLayer(gameObject.layer);
		if (attractor)
		{
			attractor.transform.parent = c.transform;
		}

		// Placing the point 4 units past the near clip plane gives ScreenToWorldPoint a depth in
		// front of the camera.
		screenspaceCoords.z = c.nearClipPlane + 4;
		Vector3 pos = c.camera.ScreenToWorldPoint(screenspaceCoords);
		attractor.transform.position = pos;
	}

	/// <summary>
	/// The Vector3 screen point is narrowed to Vector2 here, so the caller receives it back with z
	/// set to 0 before assigning its own depth.
	/// </summary>
	Vector2 CalculateScreenSpaceCoords(GameObject target)
	{
		if (target == null)
		{
			return Vector2.zero;
		}

		// Get the layer of the gameobject
		Camera c = NGUITools.FindCameraForLayer(target.layer);
		
		// Set the attractor to be in the same screenspace coords
		Vector3 screenspaceCoords = c.WorldToScreenPoint(target.transform.position);
		return screenspaceCoords;
	}
}
