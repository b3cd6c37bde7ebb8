/*
 * Switches a reference atlas between an HD atlas and an SD atlas derived from it at runtime. HD
 * mode loads the atlas texture from Resources, copies it into a new texture and unloads the loaded
 * asset. SD mode copies the HD texture's mipmap level 1 into a half-size texture and halves every
 * SD sprite's rectangle and borders. Start applies qualityLevel, and setting testSwitch reapplies
 * it once on the next Update.
 */
using UnityEngine;
using System;

public class SD_HD_Loader : MonoBehaviour {
	
	public UIAtlas LevelUpAtlas_Ref;		//Reference to place in UI
	public UIAtlas LevelUpAtlas_SD;			//default is SD atlas
	public UIAtlas LevelUpAtlas_HD;			//default is HD atlas
	
	public Scale scale;						//defines the scale of the SD atlas, half, quarter or eighth of HD
	
	public enum Scale{						
		Half 	= 0,
		Quarter = 1,
		Eighth 	= 2,
	}
	
	public QualityLevel qualityLevel;		//defines what quality we need our texture at, sd or hd
	
	public bool testSwitch;
	
	public enum QualityLevel{
		SD 	= 0,
		HD 	= 1,
	}
	
	void Start() {
		ChangeQualityLevel(qualityLevel);
	}
	
	void Update() {
		if (testSwitch) {
			testSwitch = false;
			ChangeQualityLevel(qualityLevel);
		}
	}
	
	private void ChangeQualityLevel (QualityLevel qualityLevel) {
		
		switch (qualityLevel) {
			
		case QualityLevel.SD :					//switch to sd atlas 
			SwitchToSD();
			break;
		
		case QualityLevel.HD :					//switch to hd atlas
			SwitchToHD();
			break;
			
		default:
			break;
			
		}
		
	}
	
	private void SwitchToSD () {
		
		// GetSDTexture reads LevelUpAtlas_HD's current main texture, so the HD atlas texture must
		// already be in place.
		LevelUpAtlas_SD.spriteMaterial.mainTexture = GetSDTexture();
		
		ModifySDAtlasValues();
		
		LevelUpAtlas_Ref.replacement = LevelUpAtlas_SD;
		Debug.Log("[SD_HD] Switched to SD");
	}
	
	private void SwitchToHD () {
		
		LevelUpAtlas_HD.spriteMaterial.mainTexture = GetHDTexture();
		
		LevelUpAtlas_Ref.replacement = LevelUpAtlas_HD;
		Debug.Log("[SD_HD] Switched to HD");
	}
	
	private Texture GetSDTexture () {
		
		// Half size in each axis matches mip level 1; for example, a 1024x512 HD texture gives a
		// 512x256 texture filled from GetPixels(1).
		Texture2D sdAtlasTexture = new Texture2D(LevelUpAtlas_HD.spriteMaterial.mainTexture.width/2, LevelUpAtlas_HD.spriteMaterial.mainTexture.height/2);
		
		sdAtlasTexture.SetPixels((LevelUpAtlas_HD.spriteMaterial.mainTexture as Texture2D).GetPixels(1));
		
		sdAtlasTexture.Apply();
		
		return sdAtlasTexture;
		
	}
	
	private void ModifySDAtlasValues () {
		
		foreach (UISpriteData data in LevelUpAtlas_SD.spriteList)
        {
            // Each value is taken from the HD sprite of the same name and halved, matching the
            // half-size SD texture.
            data.x = LevelUpAtlas_HD.GetSprite(data.name).x/2;
			data.y = LevelUpAtlas_HD.GetSprite(data.name).y/2;
			data.width = LevelUpAtlas_HD.GetSprite(data.name).width/2;
			data.height = LevelUpAtlas_HD.GetSprite(data.name).height/2;
			data.borderBottom = LevelUpAtlas_HD.GetSprite(data.name).borderBottom/2;
			data.borderLeft = LevelUpAtlas_HD.GetSprite(data.name).borderLeft/2;
			data.borderRight = LevelUpAtlas_HD.GetSprite(data.name).borderRight/2;
			data.borderTop = LevelUpAtlas_HD.GetSprite(data.name).borderTop/2;
        }
		
	}
	
	private Texture GetHDTexture () {
		Texture hdTexture = Resources.Load("GUI/AtlasTextures/LevelUpPanel_Atlas") as Texture2D;
		
		Texture2D hdAtlasTexture = new Texture2D(hdTexture.width, hdTexture.height);
		
		hdAtlasTexture.SetPixels((hdTexture as Texture2D).GetPixels());
		
		hdAtlasTexture.Apply();
		
		Resources.UnloadAsset(hdTexture);
		
		return hdAtlasTexture;
	}
}
