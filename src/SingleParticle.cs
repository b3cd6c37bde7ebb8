/*
 * Plays a one-shot effect by driving shader parameters rather than transforms. Awake spawns
 * effectPrefab as a child, gathers one material per renderer and, when useRamp is set, bakes
 * rampGradient into a texture on them. Each frame while started, every curve is sampled at the
 * effect's normalised age and combined into a translate-rotate-scale matrix. That matrix is pushed
 * with timing, texture-layer, UV and colour values to each material. Once age reaches lifeTime,
 * the spawned object is destroyed and updates stop.
 */
using System.Collections.Generic;
using UnityEngine;

public class SingleParticle : MonoBehaviour
{
    public float lifeTime = 1.0f;
    public Transform effectPrefab;

    // Translation is defined by moveIt * moveItxMultiplyer/moveItyMultiplyer/moveItzMultiplyer
    public AnimationCurve moveItx;
    public float moveItxMultiplyer = 1.0f;

    public AnimationCurve moveIty;
    public float moveItyMultiplyer = 1.0f;

    public AnimationCurve moveItz;
    public float moveItzMultiplyer = 1.0f;

    // Rotation is defined by rotateIt * 360 * rotateItxMultiplyer/rotateItyMultiplyer/rotateItzMultiplyer
    public AnimationCurve rotateItx;
    public float rotateItxMultiplyer = 1.0f;

    public AnimationCurve rotateIty;
    public float rotateItyMultiplyer = 1.0f;

    public AnimationCurve rotateItz;
    public float rotateItzMultiplyer = 1.0f;

    public AnimationCurve scaleIt;
    public float scaleItMultiplyer = 1.0f;

    public AnimationCurve uvItx;
    public float uvItxMultiplyer = 1.0f;

    public AnimationCurve uvIty;
    public float uvItyMultiplyer = 1.0f;

    public Vector4 setTextureLayer = new Vector4(1f, 0f, 0f, 0f);

    public Gradient colorOverLife;

    public Gradient rampGradient;

    public bool useRamp;

    Transform spawned = default;

    float timer = default;

    Vector3 translation = new Vector3(0, 0, 0);

    Quaternion rotation = default;

    Vector3 scale = new Vector3(1, 1, 1);

    bool started;


    Matrix4x4 m;


    Texture2D _Ramp;


    List<Material> materials = new List<Material>();


    void Awake()
    {
        InstantiateEffect();
    }

    void Update()
    {
        if (started)
        {
            // Get the value at the current position of the animation curves
            float timePer = timer / lifeTime;
            // With lifeTime 2 and timer 0.5, every curve is sampled at 0.25; a rotation curve
            // value of 0.25 with multiplier 1 then gives 90 degrees.
            float moveItxValue = moveItx.Evaluate(timePer) * moveItxMultiplyer;
            float moveItyValue = moveIty.Evaluate(timePer) * moveItyMultiplyer;
            float moveItzValue = moveItz.Evaluate(timePer) * moveItzMultiplyer;
            float rotateItxValue = rotateItx.Evaluate(timePer) * 360 * rotateItxMultiplyer;
            float rotateItyValue = rotateIty.Evaluate(timePer) * 360 * rotateItyMultiplyer;
            float rotateItzValue = rotateItz.Evaluate(timePer) * 360 * rotateItzMultiplyer;
            float scaleItValue = scaleIt.Evaluate(timePer) * scaleItMultiplyer;

            // Get the translation and scale vectors
            translation = new Vector3(moveItxValue, moveItyValue, moveItzValue);
            scale = (Vector3.one) * scaleItValue;

            // Get the rotation quaternion
            rotation = Quaternion.Euler(rotateItxValue, rotateItyValue, rotateItzValue);

            // Get the TRS matrix
            m = Matrix4x4.identity;
            m.SetTRS(translation, rotation, scale);

            // Update the list values
            for (int i = 0; i < materials.Count; i++)
            {
                Material mat = materials[i];
                // Sends only the fractional seconds, wrapping each second regardless of lifeTime:
                // timer 2.3 sends 0.3.
                mat.SetFloat("_T", Mathf.Repeat(timer, 1));
                mat.SetMatrix("_M", m);
                mat.SetVector("_L", setTextureLayer);
                // UV offsets go in x and y, with z and w fixed at 1.
                mat.SetVector("_UVA", new Vector4(uvItx.Evaluate(timePer) * uvItxMultiplyer, uvIty.Evaluate(timePer) * uvItyMultiplyer, 1, 1));
                mat.SetColor("_Color", colorOverLife.Evaluate(timePer));
            }

            // Advanced after the values are sent, so the last frame shown samples just before
            // lifeTime.
            timer += Time.deltaTime;

            if (timer >= lifeTime && Application.isPlaying)
            {
                Destroy(spawned.gameObject);
                started = false;
            }
        }
    }

    /// <summary>
    /// Clears a previous spawn so InstantiateEffect can run again without duplicate materials;
    /// outside play mode DestroyImmediate is used, since Destroy is not allowed there. Unity also
    /// calls Reset when the component is reset in the editor.
    /// </summary>
    void Reset()
    {
        if (spawned != null)
        {
            if (Application.isPlaying)
            {
                Destroy(spawned.gameObject);
            }
            else
            {
                DestroyImmediate(spawned.gameObject);
            }
        }

        materials.Clear();
    }

    void InstantiateEffect()
    {
        Reset();

        // Instantiate prefab and make it child of the current
        spawned = Instantiate(effectPrefab) as Transform;
        spawned.parent = transform;
        spawned.localPosition = Vector3.zero;
        spawned.localRotation = Quaternion.identity;

        // Copy to the material list
        Renderer[] rends = spawned.GetComponentsInChildren<Renderer>();
        if (rends != null)
        {
            for (int i = 0; i < rends.Length; i++)
            {
                // Renderer.material gives each renderer its own instance, so these values stay off
                // the prefab's shared materials.
                materials.Add(rends[i].material);
            }
        }

        if (useRamp)
        {
            DrawRamp();
        }

        started = true;
    }

    void DrawRamp()
    {
        // Initialize ramp texture
        _Ramp = new Texture2D(256, 1);
        // Samples the gradient at i / 256 across 256 pixels, so the first pixel takes the start
        // colour and the last takes 255/256.
        for (int i = 0; i < _Ramp.width; i++)
        {
            _Ramp.SetPixel(i, 1, rampGradient.Evaluate((float)i / _Ramp.width));
        }
        _Ramp.Apply();

        for (int i = 0; i < materials.Count; i++)
        {
            Material mat = materials[i];
            mat.SetTexture("_Ramp", _Ramp); // RAMP
        }
    }
}
