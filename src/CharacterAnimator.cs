/*
 * Wraps a character's Animator and receives its animation events: named special events call
 * registered actions, and sound and particle events play clips or spawn prefabs near the
 * character. Start gives the animator its own copy of the runtime controller and, on rigs with
 * more than two layers, runs an endless blink loop on layer 2. Requests from PlayAnimationClip are
 * queued and applied one per frame from Update through SwitchAndPlayOverrideAnimation. Root-motion
 * deltas captured in OnAnimatorMove are exposed through two read-only properties.
 */
using System.Collections;
using System.Collections.Generic;
using Pathfinding.RVO;
using UnityEngine;

public class CharacterAnimator : MonoBehaviour 
{
	public Animator animator;

	protected Vector3 deltaPos;
	protected Quaternion deltaRot;

	/// <summary>
	/// Null until the first AddListener and again after ClearListeners; SpecialEvent treats null as
	/// no listeners.
	/// </summary>
	protected Dictionary<string, System.Action> eventListeners;
	public Transform particleSpawnPoint;
	float eyeHorizontal;

	/// <summary>
	/// Filled by PlayAnimationClip and drained by ManageOverrideQueue.
	/// </summary>
	Queue<AnimatorExtensions.AnimOverrideData> animOverrideQueue = new Queue<AnimatorExtensions.AnimOverrideData>();

	public Vector3 animationDeltaPosition
	{
		get
		{
			return deltaPos;
		}
	}

	public Quaternion animationDeltaRotation
	{
		get
		{
			return deltaRot;
		}
	}

	/// <summary>
	/// One action per key; registering the same key again replaces the earlier action.
	/// </summary>
	public void AddListener(string key, System.Action action)
	{
		if (eventListeners == null)
		{
			eventListeners = new Dictionary<string, System.Action>();
		}
		eventListeners[key] = action;
	}

	public void ClearListeners()
	{
		eventListeners = null;
	}

	/// <summary>
	/// The two helper components are added only when an Animator is found.
	/// </summary>
	void Awake()
	{
		animator = GetComponent<Animator>();
		if (animator == null)
		{
			Debug.LogError("No animator attached to this costume");
		}
		else
		{
			gameObject.AddComponent<NpcSplashScreen>();
			gameObject.AddComponent<AnimationSoundHandler>();
		}
	}

	/// <summary>
	/// Stores the animator's root-motion deltas each time Unity calls this, for the two properties
	/// above.
	/// </summary>
	void OnAnimatorMove()
	{
		deltaPos = animator.deltaPosition;
		deltaRot = animator.deltaRotation;
	}

	/// <summary>
	/// Receive special event message from animation sheet
	/// </summary>
	public void SpecialEvent(string eventName)
	{
		if (eventListeners == null)
		{
			return;
		}
		System.Action action;
		if (eventListeners.TryGetValue(eventName, out action))
		{
			if (action == null)
			{
				return;
			}
			action();
		}
	}

	/// <summary>
	/// Plays a sound clip near the character, pulled towards the main camera.
	/// </summary>
	/// <param name="soundName">File name of the object in the Resources/Sounds/ directory</param>
	public void SoundEvent(string soundName)
	{
		var pre = Resources.Load("Sounds/" + soundName) as AudioClip;

		if (pre == null)
		{
			return;
		}

		// Places the sound three quarters of the way from the character to the main camera: a
		// character at (0,0,0) and a camera at (0,0,8) give (0,0,6).
		AudioSource.PlayClipAtPoint(pre, (transform.position + Camera.main.transform.position * 3) / 4);
	}

	/// <summary>
	/// Plays a sound clip at the location of the character. This is for supporting sounds that are assigned via
	/// resources rather than loaded at runtime.
	/// </summary>
	/// <param name="audioClip">The AudioClip</param>
	public void SoundEvent(Object audioClip)
	{
		var clip = audioClip as AudioClip;
		if (clip == null)
		{
			return;
		}

		AudioSource.PlayClipAtPoint(clip, transform.position + Vector3.up);
	}


	public void ParticleEvent(string particleName)
	{
		var pre = Resources.Load("Prefabs/Particles/" + particleName) as GameObject;

		if (pre == null)
		{
			return;
		}
		// The layer is set before instantiating so the spawned copy inherits it.
		pre.layer = gameObject.layer;

		if (particleSpawnPoint != null)
		{
			Instantiate(pre, particleSpawnPoint.position, pre.transform.rotation);
		}
		else
		{
			Instantiate(pre, transform.position + Vector3.up, pre.transform.rotation);
		}
	}

	public void ParticleObjectEvent(Object particle)
	{
		if (particle == null)
		{
			return;
		}

		var pre = Instantiate(particle, transform.position + Vector3.up, transform.rotation)
			as GameObject;
		pre.layer = gameObject.layer;
	}

	public void PlayAnimationClip(AnimationClip newClip, string originalClipName, string stateName, float blendTime,
		int layer = 0)
	{
		// Nothing plays here; ManageOverrideQueue applies the request in a later Update.
		animOverrideQueue.Enqueue(new AnimatorExtensions.AnimOverrideData(newClip, originalClipName, stateName, blendTime, layer));
	}

	// Use this for initialization
	void Start()
	{
		// Replaces the shared controller with a per-character copy.
		var runtimeAnimator = Instantiate(animator.runtimeAnimatorController) as RuntimeAnimatorController;
		animator.runtimeAnimatorController = runtimeAnimator;

		// Blink plays on layer index 2, which exists only when there are more than two layers.
		if (animator.layerCount > 2)
		{
			StartCoroutine(RandomBlinkCoroutine());
		}
	}

	void Update()
	{
		ManageOverrideQueue();
	}

	IEnumerator RandomBlinkCoroutine()
	{
		if(!animator || animator == null)
		{
			yield return null;
		}
		while (true)
		{
			animator.Play("Blink", 2);
			// Blink replays after a random wait of 0.2 to 3 seconds.
			yield return new WaitForSeconds(Random.Range(.2f, 3f));
		}
	}

	public void SetBlinkWeight(bool isBlinking)
	{
		Debug.LogError("Setting the dudes " + isBlinking);
		if (isBlinking)
		{
			animator.SetLayerWeight(2, 1);
		}
		else
		{
			animator.SetLayerWeight(2, 0);
		}
	}

	IEnumerator RandomEyeSideCoroutine()
	{
		float prevLoc = 0;
		var i = 0.0f;
		prevLoc = (float) eyeHorizontal;
		eyeHorizontal = Random.Range(-.1f, .1f);
		while (i <= 1.0)
		{
			for (var shader = 0; shader <= 1; shader++)
			{
				renderer.materials[shader].SetFloat("_Eye_Side", Mathf.Lerp(prevLoc, eyeHorizontal, i));
			}
			// Advancing i by ten times the frame time makes the lerp take about a tenth of a
			// second.
			i += Time.deltaTime * 10;
			yield return null;
		}
		yield return new WaitForSeconds(Random.Range(1f, 3f));
	}

	/// <summary>
	/// Handles at most one queued request per frame, oldest first, so several requests made in one
	/// frame play over consecutive frames.
	/// </summary>
	private void ManageOverrideQueue()
	{
		//check each frame if there's a new animation requested to override the stack
		//this is not cleared until the animation is completed

		if (animOverrideQueue.Count < 1)
		{
			return;
		}

		var animOverrideData = animOverrideQueue.Dequeue();

		animator.SwitchAndPlayOverrideAnimation(animOverrideData);
	}
}
