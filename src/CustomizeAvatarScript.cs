/*
 * Drives a character-creation screen: it waits for the item manager, collects hair and head items,
 * then gives the avatar a random look and a generated last name. Every change to the look edits
 * the shared config, either colour keys in characterColors or items in itemSlots, and then calls
 * avatar.ChangePc(config) so the VisualAvatar redraws from it. Step buttons cycle through item
 * lists or ColorSetSelector packages with wrap-around indexes. Random buttons pick an index and
 * store it, so later steps continue from there. Last names are joined from a prefix and a suffix
 * read from a text asset and kept in a history the player can step back through. The chosen names
 * and gender are pushed into MainMenu.
 */
using UnityEngine;

using System.Collections;

using System.Collections.Generic; 


using Item;

public class CustomizeAvatarScript : MonoBehaviour {

	#region references
	[SerializeField] private MainMenu mainMenu;
	public UILabel lastnameField;
	public UIInput firstnameField;
	public TextAsset namesList;

	public VisualAvatar avatar;
	public AvatarConfig config;

	/// <summary>
	/// Filled in SetupAvatarView from item definitions; the hair and face step methods and random
	/// hair index into these lists.
	/// </summary>
	private List<UserItem> hairKinds;
	private List<UserItem> faceKinds;
	private List<UserItem> bodyKinds;

	public ColorSetSelector skinTypes;
	public ColorSetSelector eyeTypes;
	public ColorSetSelector hairTypes;
	public ColorSetSelector outfitTypes;

	public BoxCollider NameBoxCollider;
	#endregion

	#region private vars
	/// <summary>
	/// Current positions in each item list or colour package array, read and updated by the step
	/// and random methods.
	/// </summary>
	private int hairIndex = 1;
	private int faceIndex = 1;
	private int skinIndex = 1;
	private int eyeIndex = 1;
	private int hairColorIndex = 1;
    private int clothesColorIndex = 1;
	#endregion

	/// <summary>
	/// Lets the gender setters tell whether the gender really changes.
	/// </summary>
	private bool isMale = true;

	private List<string> nameMaleList;
	private List<string> nameFemaleList;
	private List<string> namePreList;
	private List<string> namePostList;

	/// <summary>
	/// History of generated last names. namesBuilt is the index of the newest entry and
	/// currentIndexPosition the one shown; both are -1 while the history is empty.
	/// </summary>
	private List<string> nameStore = new List<string>();
	private int namesBuilt = -1;
	private int currentIndexPosition = -1;

	// Use this for initialization
	IEnumerator Start () {
		// Yields one frame at a time until ItemManager is ready, because SetupAvatarView reads its
		// item definitions.
		while (!ItemManager.Instance.IsReady) {
			yield return null;
		}
		config = new AvatarConfig();
		SetupAvatarView();
			
	}

	private void SetupAvatarView()
	{
		// The name lists must be loaded before NextName below picks a prefix and a suffix.
		BuildNamesList();

		config = AvatarConfig.CreateDefault(true);

		hairKinds = new List<UserItem>();
		faceKinds = new List<UserItem>();

		List<ItemDefn> defs = ItemManager.Instance.ItemDefinitionsToList();

		NextName();
				
		// Keeps only BodyPart definitions whose subCategory is exactly "Hair" or "Head"; anything
		// else is ignored.
		foreach(ItemDefn eachDef in defs)
		{
			if(eachDef.category == ItemCategory.BodyPart)
			{
				if (eachDef.subCategory == "Hair") {
					hairKinds.Add(new UserItem(eachDef));
				} else if (eachDef.subCategory == "Head") {
					faceKinds.Add(new UserItem(eachDef));
				}
			}
		}
		
		RandomAvatar();
				
		
	}

	/// <summary>
	/// Randomizes the hair item and the hair, skin and eye colours, then redraws once; outfit
	/// colour is not included.
	/// </summary>
	public void RandomAvatar()
	{
		SelectRandomHair();
		SelectRandomHairColour();
		SelectRandomSkinColour();
		SelectRandomEyeColour();
		
		avatar.ChangePc(config);
	}

	public void RandomHairType()
	{
		SelectRandomHair();
		avatar.ChangePc(config);
	}

	public void RandomHairColour()
	{
		SelectRandomHairColour();
		avatar.ChangePc(config);
	}

	public void RandomSkinColour()
	{
		SelectRandomSkinColour();
		avatar.ChangePc(config);
	}

	public void RandomEyeColour()
	{
		SelectRandomEyeColour();
		avatar.ChangePc(config);
	}

	public void RandomOutfitColour()
	{
		SelectRandomOutfitColour();
		avatar.ChangePc(config);
	}
	
	/// <summary>
	/// Restores the seven colour keys to the static AvatarConfig presets and redraws.
	/// </summary>
	private void ResetAvatarConfig()
	{
		config.characterColors.colors["sb"] = AvatarConfig.presetSkinBase;
		config.characterColors.colors["sh"] = AvatarConfig.presetSkinHigh;
		config.characterColors.colors["hb"] = AvatarConfig.presetHairBase;
		config.characterColors.colors["hh"] = AvatarConfig.presetHairHigh;
		config.characterColors.colors["ha"] = AvatarConfig.presetHairAccessory;
		config.characterColors.colors["lb"] = AvatarConfig.presetLipsBlush;
		config.characterColors.colors["eye"] = AvatarConfig.presetEyes;
		avatar.ChangePc(config);
	}
	
	/// <summary>
	/// The int overload of Random.Range excludes its upper bound, so the pick is 0 to Length-1.
	/// Color1, Color2 and Color3 go to hb, ha and hh, and the stored index lets
	/// SelectNextHairColour continue from this pick.
	/// </summary>
	private void SelectRandomHairColour()
	{	
		int hairSelect = UnityEngine.Random.Range(0, hairTypes.colorPackages.Length);

		config.characterColors.colors["hb"] = hairTypes.colorPackages[hairSelect].Color1;
		config.characterColors.colors["ha"] = hairTypes.colorPackages[hairSelect].Color2;
		config.characterColors.colors["hh"] = hairTypes.colorPackages[hairSelect].Color3;
		hairColorIndex = hairSelect;
	}
	
	/// <summary>
	/// Color1, Color2 and Color4 go to sb, sh and lb; Color3 is not read.
	/// </summary>
	private void SelectRandomSkinColour()
	{
		int skinSetSelect = UnityEngine.Random.Range(0, skinTypes.colorPackages.Length);
		
		config.characterColors.colors["sb"] = skinTypes.colorPackages[skinSetSelect].Color1;
		config.characterColors.colors["sh"] = skinTypes.colorPackages[skinSetSelect].Color2;
		config.characterColors.colors["lb"] = skinTypes.colorPackages[skinSetSelect].Color4;
		skinIndex = skinSetSelect;	
	}
	
	private void SelectRandomEyeColour()	
	{
		int eyeSetSelect = UnityEngine.Random.Range(0, eyeTypes.colorPackages.Length);
		
		config.characterColors.colors["eye"] = eyeTypes.colorPackages[eyeSetSelect].Color1;
		eyeIndex = eyeSetSelect;	
	}
	
	/// <summary>
	/// Tints the Body attachment's material directly with Color2 and Color3 rather than writing
	/// into config.
	/// </summary>
	private void SelectRandomOutfitColour()
	{
		int outfitSelect = UnityEngine.Random.Range(0, outfitTypes.colorPackages.Length);
		avatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Body, outfitTypes.colorPackages[outfitSelect].Color2, outfitTypes.colorPackages[outfitSelect].Color3);
	}
	
	public void SelectNextHair()
	{
		++hairIndex;
		
		UpdateHair(hairIndex);
	}
	
	/// <summary>
	/// A pick equal to the current hair is shifted by one. UpdateHair then wraps a result of Count
	/// to 0, or -1 to the last entry.
	/// </summary>
	private void SelectRandomHair()
	{
        int hairSelect = UnityEngine.Random.Range(0, hairKinds.Count);
        if (hairSelect == hairIndex)
        {
            hairSelect += (UnityEngine.Random.Range(0, 1) == 0 ? 1 : -1);
        }
        UpdateHair(hairSelect);
	}
	
	/// <summary>
	/// Wraps once in either direction: with 4 hair kinds an index of 4 becomes 0 and -1 becomes 3.
	/// It then equips that item and stores the wrapped index.
	/// </summary>
	private void UpdateHair(int index)
	{
		if( index > hairKinds.Count - 1 )
		{
			index = 0;
		} 
		else if( index < 0)
		{
			index = hairKinds.Count - 1;
		}
		
		SelectHair( hairKinds[index] );
		hairIndex = index;
	}
	
	/// <summary>
	/// Wraps hairIndex itself before indexing, instead of going through UpdateHair.
	/// </summary>
	public void SelectPreviousHair()
	{
		--hairIndex;
		
		if( hairIndex < 0 )
		{
			hairIndex = hairKinds.Count - 1;
		} 
		
		UserItem kind = hairKinds[hairIndex];
		
		SelectHair( kind );
	}
	
	public void SelectNextFace()
	{
		faceIndex++;
		
		if( faceIndex > faceKinds.Count - 1 )
		{
			faceIndex = 0;
		}
		
		UserItem kind =  faceKinds[faceIndex];
		
		SelectFace( kind );
		
	}

	public void SelectPreviousFace()
	{
		faceIndex--;
		
		if( faceIndex < 0 )
		{
			faceIndex = faceKinds.Count - 1;
		} 
		
		UserItem kind = faceKinds[faceIndex];
		
		SelectFace( kind );

	}

	/// <summary>
	/// Colour steps wrap around the package array: with 5 packages, skinIndex 4 advances to 0, and
	/// 0 steps back to 4.
	/// </summary>
	public void SelectNextSkinColour()
	{
		skinIndex++;
		
		if( skinIndex > skinTypes.colorPackages.Length - 1 )
		{
			skinIndex = 0;
		}
		
		SelectSkinColour( skinTypes.colorPackages[skinIndex] );
	}
	
	public void SelectPreviousSkinColour()
	{
		skinIndex--;
		
		if( skinIndex < 0 )
		{
			skinIndex = skinTypes.colorPackages.Length - 1;
		} 
		
		SelectSkinColour( skinTypes.colorPackages[skinIndex] );

	}

	public void SelectNextEyeColour()
	{
		eyeIndex++;
		
		if( eyeIndex > eyeTypes.colorPackages.Length - 1 )
		{
			eyeIndex = 0;
		}
		
		SelectEyeColour( eyeTypes.colorPackages[eyeIndex] );
	}
	
	public void SelectPreviousEyeColour()
	{
		eyeIndex--;
		
		if( eyeIndex < 0 )
		{
			eyeIndex = eyeTypes.colorPackages.Length - 1;
		} 
		
		SelectEyeColour( eyeTypes.colorPackages[eyeIndex] );
	}
	
	public void SelectNextHairColour()
	{
		hairColorIndex++;
		
		if( hairColorIndex > hairTypes.colorPackages.Length - 1 )
		{
			hairColorIndex = 0;
		}
		
		SelectHairColour( hairTypes.colorPackages[hairColorIndex] );
	}
	
	public void SelectPreviousHairColour()
	{
		hairColorIndex--;
		
		if( hairColorIndex < 0 )
		{
			hairColorIndex = hairTypes.colorPackages.Length - 1;
		} 
		
		SelectHairColour( hairTypes.colorPackages[hairColorIndex] );
	}

    /// <summary>
    /// Picks a random dye instead of stepping through a list. The first two Color32 values become
    /// the primary and secondary colours; they tint the body material, become the static clothes
    /// presets, and the avatar is saved. A new BODY_StarterRags item is then equipped with clr1 and
    /// clr2 detail attributes holding the same colours, so the config carries them as well.
    /// </summary>
    public void SelectNextClothesColor()
    {
        clothesColorIndex++;
        List<Color32> colours = WardrobeColorHelper.ReturnRandomDye();

        Color primaryColor = WardrobeColorHelper.convertFrom32ColortoColor(colours[0]);
        Color secondaryColor = WardrobeColorHelper.convertFrom32ColortoColor(colours[1]);
        Debug.Log(primaryColor + " " + secondaryColor);
        avatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Body, primaryColor, secondaryColor);
        AvatarConfig.presetClothes1 = primaryColor;
        AvatarConfig.presetClothes2 = secondaryColor;
        Debug.Log(colours[0].ToString());
        Singleton<GameCore>.Instance.SaveAvatar();

        AvatarConfig.EquipableSlots slot = AvatarConfig.EquipableSlots.Body;
        UserItem item = new UserItem("BODY_StarterRags", 0);
        XMLNode details = item.Details;
        details.SetAttribute("clr1", WardrobeColorHelper.convertFrom32ColortoColor(colours[0]).ToString());
        details.SetAttribute("clr2", WardrobeColorHelper.convertFrom32ColortoColor(colours[1]).ToString());
        item.SetDetails(details);
        ChangeAvatar(slot, item);
    }

	private void SelectHair( UserItem item )
	{
		AvatarConfig.EquipableSlots slot = AvatarConfig.EquipableSlots.Hair;
		ChangeAvatar( slot, item );
	}

	private void SelectFace( UserItem item )
	{
		AvatarConfig.EquipableSlots slot = AvatarConfig.EquipableSlots.Head;
		ChangeAvatar( slot, item );
	}
	
	private void SelectSkinColour(ColorPackage color)
	{
		config.characterColors.colors["sb"] = color.Color1;
		config.characterColors.colors["sh"] = color.Color2;
		config.characterColors.colors["lb"] = color.Color4;
		avatar.ChangePc(config);
	}
	
	private void SelectEyeColour(ColorPackage color)
	{
		config.characterColors.colors["eye"] = color.Color1;
		avatar.ChangePc(config);
	}
	
	private void SelectHairColour(ColorPackage color)
	{
		config.characterColors.colors["hb"] = color.Color1;
		config.characterColors.colors["ha"] = color.Color2;
		config.characterColors.colors["hh"] = color.Color3;
		avatar.ChangePc(config);
	}
	
	/// <summary>
	/// Shared route for item changes: the assignment replaces whatever the slot held, then the
	/// avatar is rebuilt from config.
	/// </summary>
	private void ChangeAvatar( AvatarConfig.EquipableSlots slot, UserItem item )
	{
		config.itemSlots[ slot ] = item;
		avatar.ChangePc( config );
	}
	/// <summary>
	/// Clears the name history, then sets the gender and gives a new random look. A new last name
	/// is drawn only when switching from female; otherwise the shown name stays while the history
	/// restarts.
	/// </summary>
	public void SetGenderMale()
	{
		bool reloadLastName = !isMale;

		nameStore.Clear();
		namesBuilt = -1;
		currentIndexPosition = -1;

		isMale = true;
		config.gender = Gender.MALE;
		avatar.ChangePc(config);
		mainMenu.gender = Gender.MALE.name;
		RandomAvatar();

		if(reloadLastName) { NextName(); }
	}

	public void SetGenderFemale()
	{
		bool reloadLastName = isMale;
		
		nameStore.Clear();
		namesBuilt = -1;
		currentIndexPosition = -1;

		isMale = false;
		config.gender = Gender.FEMALE;
		avatar.ChangePc(config);
		mainMenu.gender = Gender.FEMALE.name;
		RandomAvatar();

		if(reloadLastName) { NextName(); }
	}

	/// <summary>
	/// Applies one package to one tinted part. Head maps Color1, Color2 and Color4 to sb, sh and
	/// lb; Hair maps Color1, Color2 and Color4 to hb, ha and hh.
	/// </summary>
	public void UpdateColorTint(ColorTintedItem tintedItem, ColorPackage color)
	{
		Debug.Log("Bluesetting  "+color.Color1.b);
		switch (tintedItem) {
		case ColorTintedItem.Head:
			config.characterColors.colors["sb"] = color.Color1;
			config.characterColors.colors["sh"] = color.Color2;
			config.characterColors.colors["lb"] = color.Color4;
		break;
		case ColorTintedItem.Eyes:
			config.characterColors.colors["eye"] = color.Color1;
		break;
		case ColorTintedItem.Hair:
			config.characterColors.colors["hb"] = color.Color1;
			config.characterColors.colors["ha"] = color.Color2;
		    config.characterColors.colors["hh"] = color.Color4;
		break;
		}
		avatar.ChangePc(config);
	}

	/// <summary>
	/// Copies the current text of the first-name input into MainMenu.
	/// </summary>
	public void SetFirstname()
	{
		mainMenu.firstName = firstnameField.value;
	}

	/// <summary>
	/// Replays the next stored name while the shown entry is behind the newest; otherwise it
	/// appends a new prefix+suffix name. Example: from (-1, -1) the first call stores one name and
	/// both counters become 0. After three calls both are 2; PreviousName moves to 1, and NextName
	/// then replays entry 2 without drawing a new one.
	/// </summary>
	public void NextName()
	{
		if(currentIndexPosition < namesBuilt)
		{
			currentIndexPosition++;
			lastnameField.text = nameStore[currentIndexPosition];
			mainMenu.lastName = nameStore[currentIndexPosition];
		}
		else
		{
			string newName = string.Empty;
			int index = UnityEngine.Random.Range(0, namePreList.Count);
			newName += namePreList[index];
			index = UnityEngine.Random.Range(0, namePostList.Count);
			newName += namePostList[index];
			lastnameField.text = newName;
			nameStore.Add(newName);
			namesBuilt++;
			currentIndexPosition++;
			checkIndexPositionAndWhetherPreviousNameButtonShouldShow();
			mainMenu.lastName = newName;
		}
	}

	
	/// <summary>
	/// The previous-name control is switched through its collider, enabled only when an earlier
	/// stored name exists, that is, when the position is above 0.
	/// </summary>
	public void checkIndexPositionAndWhetherPreviousNameButtonShouldShow()
	{
		if(currentIndexPosition > 0)
		{
			EnablePreviousNameButton(true);
		}
		else
		{
			EnablePreviousNameButton(false);
		}
	}

	/// <summary>
	/// Steps back one entry whenever more than one name has been built, then refreshes the
	/// previous-name control.
	/// </summary>
	public void PreviousName()
	{
		Debug.Log("Previous name called");
		if(namesBuilt > 0)
		{
			currentIndexPosition--;
			lastnameField.text = nameStore[currentIndexPosition];
			mainMenu.lastName = nameStore[currentIndexPosition];
		}
		checkIndexPositionAndWhetherPreviousNameButtonShouldShow();
	}

	private void EnablePreviousNameButton(bool state)
	{
		NameBoxCollider.enabled = state;
	}

	/// <summary>
	/// Expects at least four newline-separated rows: male, female, prefix and suffix names, each a
	/// CSV line. With fewer rows the indexing throws.
	/// </summary>
	void BuildNamesList()
	{
		string[] lines = namesList.text.Split('\n');

		string[] maleNames = CsvUtility.SplitCsvLine(lines[0]);
		string[] femaleNames = CsvUtility.SplitCsvLine(lines[1]);
		string[] preNames = CsvUtility.SplitCsvLine(lines[2]);
		string[] postNames = CsvUtility.SplitCsvLine(lines[3]);
  		nameMaleList = new List<string>(maleNames);
		nameFemaleList = new List<string>(femaleNames);
		namePreList = new List<string>(preNames);
		namePostList = new List<string>(postNames);
	}
}
