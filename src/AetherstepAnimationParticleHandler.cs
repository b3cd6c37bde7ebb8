/*
 * Fires particle systems and sound when animation events arrive, and flashes the Aetherstep mesh
 * and scene lighting from coroutines. Play fires any entry of the inherited Particles list by the
 * event's int parameter. PlayRandomTime does the same but is gated per index: FireParticle clears
 * that index's flag and sets it again after a random delay. Each flash coroutine raises a shader
 * light multiplier, dims global ambient light, switches on AetherStepLight and plays a sound, then
 * restores all of them halfway through its duration. Start must run first, because it captures the
 * ambient colour and sizes the flag array.
 */
using UnityEngine;
using System.Collections;

public class AetherstepAnimationParticleHandler : AnimationParticleHandler {
    private const float FlashDuration = 0.1f;
    private const string flashAudioGroup = "SND_Scene_Beach_Aetherstep-Flash";

    private Animator anim;
    private int currentState;
    /// <summary>
    /// One flag per Particles entry, all true after Start; false means that index is waiting out
    /// its random delay and PlayRandomTime ignores it.
    /// </summary>
    private bool[] numberOfParticles;
    public SkinnedMeshRenderer AetherStep;
    public ParticleSystem Spinner;
    public Light AetherStepLight;
    /// <summary>
    /// Ambient colour captured in Start; each flash restores RenderSettings.ambientLight to this
    /// value.
    /// </summary>
    Color oldColor = new Color(1f, 1f, 1f, 1f);
    /// <summary>
    /// Lower bound of the random pause between flash pairs; the upper bound is five times this, so
    /// 1 to 5 seconds by default.
    /// </summary>
    private float flashInterval = 1f;

    void Start()
    {
        oldColor = RenderSettings.ambientLight;

        numberOfParticles = new bool[Particles.Count];
        for (int i = 0; i < Particles.Count; i++)
        { 
            numberOfParticles[i] = true;
        }


        anim = GetComponent<Animator>();
        currentState = anim.GetCurrentAnimatorStateInfo(0).nameHash;
        if (currentState == Animator.StringToHash("Base Layer.TeleIn")) Debug.Log("[TEST] Animator: " + currentState);
    }

    private IEnumerator UpperLightCoroutine ( ) 
    {
        // Each pass resets the light, waits a random 1 to 5 seconds, then runs two 0.1-second
        // flashes back to back, giving on-off-on-off over 0.2 seconds.
        while (true)
        {
            SetUpperLight(0);
            yield return new WaitForSeconds(UnityEngine.Random.Range(flashInterval, flashInterval * 5));
            yield return StartCoroutine(FlashUpperLightCoroutine(FlashDuration));
            yield return StartCoroutine(FlashUpperLightCoroutine(FlashDuration));
        }

    }

    private IEnumerator LowerLightCoroutine()
    {
        while (true)
        {
            SetLowerLight(0);
            yield return new WaitForSeconds(UnityEngine.Random.Range(flashInterval, flashInterval * 5));
            yield return StartCoroutine(FlashLowerLightCoroutine(FlashDuration));
            yield return StartCoroutine(FlashLowerLightCoroutine(FlashDuration));
        }
      
    }
    
    private IEnumerator FlashUpperLightCoroutine(float time)
    {
        SetUpperLight(3);
        // Colour times float scales all four channels, so (1,1,1,1) becomes (0.8,0.8,0.8,0.8).
        RenderSettings.ambientLight = oldColor * 0.8f;
        AetherStepLight.intensity = 1;

        AR_AudioManager.Instance.PlaySound(flashAudioGroup, transform, 1f, 0f);

        // Half of the duration is lit and half is dark, so consecutive flashes stay separated by a
        // visible gap.
        yield return new WaitForSeconds(time / 2);
        SetUpperLight(0);
        RenderSettings.ambientLight = oldColor;
        AetherStepLight.intensity = 0;

        yield return new WaitForSeconds(time / 2);
    }

    private IEnumerator FlashLowerLightCoroutine(float time)
    {
        SetLowerLight(3);
        // Needs at least three entries in Particles, as PlaySmoke also does.
        Particles[1].Play();
        Particles[2].Play();
        RenderSettings.ambientLight = oldColor * 0.8f;
        AetherStepLight.intensity = 1;

        AR_AudioManager.Instance.PlaySound(flashAudioGroup, transform, 1f, 0f);

        yield return new WaitForSeconds(time / 2);
        SetLowerLight(0);
        RenderSettings.ambientLight = oldColor;
        AetherStepLight.intensity = 0;

        yield return new WaitForSeconds(time / 2);
    }

    private void PlayRandomTime(AnimationEvent evt)
    {
        // The event's int parameter indexes both the flag array and Particles, so it must be below
        // Particles.Count.
        if (numberOfParticles[evt.intParameter])
        {
            StartCoroutine(FireParticle(evt));
        }

    }

    private IEnumerator FireParticle(AnimationEvent evt)
    {
        numberOfParticles[evt.intParameter] = false;
        Particles[evt.intParameter].Play();
        AR_AudioManager.Instance.PlaySound(flashAudioGroup, transform, 1f, 0f);
        // The float parameter packs two bounds: with 1.03, 10.3 % 1 * 10 gives min 3, and (1.03 -
        // 0.03) * 10 gives max 10, so the index re-arms after 3 to 10 seconds.
        float minTime = (((evt.floatParameter * 10) % 1) * 10);
        float maxTime = (evt.floatParameter - (minTime * 0.01f)) * 10;
        float yieldTime = UnityEngine.Random.Range(minTime, maxTime);
        // The same index is set back to true after the wait, which lets PlayRandomTime fire it
        // again.
        int i = evt.intParameter;
        yield return new WaitForSeconds(yieldTime);
        numberOfParticles[i] = true;

    }
 


    private void SetUpperLight(float brightness)
    {
        // Reading renderer.material gives this renderer its own material instance, so the
        // multiplier does not change other renderers that share the asset; flashes use 3 and rest
        // uses 0.
        AetherStep.material.SetFloat("_LightMult2", brightness);
    }

    private void SetLowerLight(float brightness)
    {
        AetherStep.material.SetFloat("_LightMult1", brightness);
    }

	private void PlaySmoke()
	{
		Particles[0].Play ();
		Particles[1].Play ();
		Particles[2].Play ();
		Debug.Log ("in PlaySmoke");
	}

    public void Play(AnimationEvent evt)
    {
        // Unlike PlayRandomTime, this has no gating and fires the particle system on every event.
        Particles[evt.intParameter].Play();
    }
}
