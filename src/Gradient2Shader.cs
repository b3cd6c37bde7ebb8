/*
 * Bakes four Gradients, one per colour channel, into one-pixel-high lookup textures and hands them
 * to the renderer's materials or to a global shader texture. Update compares each gradient's
 * colour keys with a saved copy and calls Refresh when that check reports a difference. Refresh
 * calls Generate, assigns the result, then destroys the texture that channel held before. Because
 * of ExecuteInEditMode this also runs in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Gradient2Shader : MonoBehaviour {

	/// <summary>
	/// Values 0 to 3 double as indices into generatedTextures.
	/// </summary>
	public enum Channel {
		Red = 0,
		Green,
		Blue,
		Alpha
	}

	/// <summary>
	/// Each value is the texture width in pixels.
	/// </summary>
	public enum Resolution {
		k16 = 16,
		k32 = 32,
		k64 = 64,
		k128 = 128,
		k256 = 256,
		k512 = 512 
	}
	
	public Gradient gradientR;
	
	/// <summary>
	/// Copies of the last seen keys are serialized but hidden in the Inspector. A null copy makes
	/// Update treat that channel as changed.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	private Gradient prevGradientR;
	
	public Gradient gradientG;
	
	[SerializeField]
	[HideInInspector]
	private Gradient prevGradientG;
	
	public Gradient gradientB;
	
	[SerializeField]
	[HideInInspector]
	private Gradient prevGradientB;
	
	public Gradient gradientA;
	
	[SerializeField]
	[HideInInspector]
	private Gradient prevGradientA;
	
	public bool useSharedMaterial;
	public string globalName;
	
	public TextureWrapMode wrapMode = TextureWrapMode.Clamp;
	public FilterMode filterMode = FilterMode.Bilinear;
	
	[Range(1,16)]
	public int anisoLevel = 1;
	
	public Resolution resolution = Resolution.k256;
	
	public string propertyNameR = "_GradientR";
	public string propertyNameG = "_GradientG";
	public string propertyNameB = "_GradientB";
	public string propertyNameA = "_GradientA";
	
	private Texture2D[] generatedTextures = new Texture2D[4];

	
	#region Unity Methods
		
	void Update () {
		// A missing copy is created first, and the current keys are stored before Refresh so the
		// next frame compares against them.
		if (prevGradientR == null || prevGradientR.colorKeys != gradientR.colorKeys){
			if (prevGradientR == null) prevGradientR = new Gradient();
			prevGradientR.colorKeys = gradientR.colorKeys;
			
			Refresh(Channel.Red);
		}
		
		if (prevGradientG == null || prevGradientG.colorKeys != gradientG.colorKeys){
			if (prevGradientG == null) prevGradientG = new Gradient();
			prevGradientG.colorKeys = gradientG.colorKeys;
			
			Refresh(Channel.Green);
		}
		
		if (prevGradientB == null || prevGradientB.colorKeys != gradientB.colorKeys){
			if (prevGradientB == null) prevGradientB = new Gradient();
			prevGradientB.colorKeys = gradientB.colorKeys;
			
			Refresh(Channel.Blue);
		}
		
		if (prevGradientA == null || prevGradientA.colorKeys != gradientA.colorKeys){
			if (prevGradientA == null) prevGradientA = new Gradient();
			prevGradientA.colorKeys = gradientA.colorKeys;
			
			Refresh(Channel.Alpha);
		}
	}
	
	#endregion Unity Methods

	#region Public Methods

	public Texture2D Generate(Gradient gradient, bool makeNoLongerReadable = false) {
		// Width comes from resolution and height is 1, with no mipmaps and linear colour space
		// (the final true).
		Texture2D lookupTexture = new Texture2D((int)resolution, 1, TextureFormat.ARGB32, false, true);
		lookupTexture.wrapMode = wrapMode;
		lookupTexture.filterMode = filterMode;
		lookupTexture.anisoLevel = anisoLevel;
		
		Color[] colors = new Color[(int)resolution];
		// Samples at i divided by width, so k256 gives 0, 1/256 up to 255/256, and the gradient's
		// value at exactly 1 is never sampled.
		float denom = (int)resolution;
		for (int i = 0; i < (int)resolution; ++i){
			float progress = (float)i / denom;
			colors[i] = gradient.Evaluate(progress);			
		}
		
		lookupTexture.SetPixels(colors);
		// Uploads without recalculating mipmaps. When makeNoLongerReadable is true the CPU copy is
		// dropped and the pixels cannot be read back.
		lookupTexture.Apply(false, makeNoLongerReadable);
		
		return lookupTexture;
	}
	
	public void Refresh(Channel channel) {
		Texture2D t2d = Generate(GetGradient(channel), false);
	
		string propName = GetPropertyName(channel);
		
		// A channel with a property name goes to the materials, and globalName is used only when
		// that name is empty.
		if (!string.IsNullOrEmpty(propName)){
			Renderer rend = GetComponent<Renderer>();
			if (rend != null){
				Material[] materials;
				// Outside Play mode, or when requested, the shared material assets are edited. In
				// Play mode rend.materials yields per-renderer instances.
				if (useSharedMaterial || !Application.isPlaying){
					int matsCount = rend.sharedMaterials.Length;
					materials = new Material[matsCount];
					for (int i = 0; i < materials.Length; ++i){
						materials[i] = rend.sharedMaterials[i];
					}
			
				} else {
					int matsCount = rend.materials.Length;
					materials = new Material[matsCount];
					for (int i = 0; i < materials.Length; ++i){
						materials[i] = rend.materials[i];
					}
				}
				
				foreach(Material mat in materials){
					if (mat != null && mat.HasProperty(propName)){
						mat.SetTexture(propName, t2d);	
					}	
				}
			}
		} else if (!string.IsNullOrEmpty(globalName)){
			Shader.SetGlobalTexture(globalName, t2d);
		}
		
		// The old texture is destroyed only after the new one is stored. Outside Play mode
		// DestroyImmediate is needed because Destroy is not allowed there.
		Texture2D oldTexture = generatedTextures[(int)channel];
		generatedTextures[(int)channel] = t2d;
		if (oldTexture != null){
			if (Application.isPlaying) Destroy(oldTexture);
			else DestroyImmediate(oldTexture);
		}
	}
	
	#endregion Public Methods
	
	#region Private Methods
		
	public Gradient GetGradient(Channel channel){
		switch(channel){
			case Channel.Red :
				return gradientR;
			case Channel.Green :
				return gradientG;
			case Channel.Blue :
				return gradientB;
			case Channel.Alpha :
				return gradientA;
		}
		
		return null;
	}
	
	public string GetPropertyName(Channel channel){
		switch(channel){
			case Channel.Red :
				return propertyNameR;
			case Channel.Green :
				return propertyNameG;
			case Channel.Blue :
				return propertyNameB;
			case Channel.Alpha :
				return propertyNameA;
		}
		
		return string.Empty;
	}
	#endregion Private Methods
}
