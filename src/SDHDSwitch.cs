/*
 * At Awake, picks an SD, HD or SHD atlas prefab from Resources by screen width and sets it as the
 * reference atlas's replacement, optionally showing the screen size in two labels.
 */
using UnityEngine;

public class SDHDSwitch : MonoBehaviour {
	public UIAtlas ReferenceAtlas;
	public string SDAtlasName;
	public string HDAtlasName;
	public string SHDAtlasName;
	public UIFont ReferenceFont;
	public string SDFontName;
	public string HDFontName;
	public string SHDFontName;
	public GameObject ReplacementAtlas;
	public GameObject ReplacementFont;
	public UILabel screenWidthLabel;
	public UILabel screenHeightLabel;
	
	public bool disableInEditor = true;
	public int HDResolutionCutOff = 960;
	public int SHDResolutionCutOff = 2048;
	
	void Awake(){
		// In the editor with disableInEditor set, labels and atlas are left as they were.
		if (disableInEditor && Application.isEditor){
			return;	
		}
		int height = Screen.height;
		int width = Screen.width;
		if (screenHeightLabel){
			screenHeightLabel.text = height.ToString();
		}
		if (screenWidthLabel){
			screenWidthLabel.text = width.ToString();
		}

		// Width alone decides. With the defaults, 2048 or wider loads SHD, 960 to 2047 loads HD,
		// and narrower loads SD; for example, 1280 loads "GUI/HD/" plus HDAtlasName.
		if (width >= SHDResolutionCutOff) {
			ReplacementAtlas = Resources.Load("GUI/SHD/" + SHDAtlasName) as GameObject;
			Debug.Log("Setting texture to SHD");
		}
		else if (width >= HDResolutionCutOff){
			ReplacementAtlas = Resources.Load("GUI/HD/" + HDAtlasName) as GameObject;
			Debug.Log("Setting texture to HD");
		}
		else {
			ReplacementAtlas = Resources.Load("GUI/SD/" + SDAtlasName) as GameObject;
			Debug.Log("Setting texture to SD");
		}
		ReferenceAtlas.replacement = ReplacementAtlas.GetComponent<UIAtlas>();
	}
}
