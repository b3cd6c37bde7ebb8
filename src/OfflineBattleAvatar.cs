/*
 * Builds an offline player avatar by downloading item bundles and attaching them to the rig.
 * ChangePc starts a coroutine that raises isChangingPlayerAvatar, loads the body, head, hair and
 * any melee or gauntlet weapon in that order, then lowers the flag. The body must come first,
 * because it replaces the attachment slots and adds the CharacterAnimator, and later items are
 * placed on those slots. Ready is true only when no change is running and a character animator
 * exists.
 */
using Battle;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bundles;

public class OfflineBattleAvatar : BattleAvatar
{
	private bool isChangingPlayerAvatar;

	public bool Ready
	{
		get
		{
			return !isChangingPlayerAvatar && characterAnim != null;
		}
	}

	void Update()
	{
	
	}

	//Updates Player's avatar
	public override void ChangePc(AvatarConfig avatarConfig)
	{
		StartCoroutine(ChangePCAvatarCoroutine(avatarConfig));
	}

	private IEnumerator ChangePCAvatarCoroutine(AvatarConfig avatarConfig)
	{
		Debug.Log("Changing PC Avatar");
		// Set before the first yield, so Ready reads false for the whole change, including the
		// frames spent downloading.
		isChangingPlayerAvatar = true;

		// Yielding on the nested coroutine keeps the flag raised until the whole rig sequence has
		// finished, early exits included.
		yield return StartCoroutine(ChangePlayerRig(avatarConfig));
		Debug.Log("PC Avatar changed successfully");

		isChangingPlayerAvatar = false;
	}


	private IEnumerator ChangePlayerRig(AvatarConfig avatarConfig)
	{
		Debug.Log("Changing Player Rig");

		//DownLoad body and attach to correct position
		if (avatarConfig.itemSlots.ContainsKey(AvatarConfig.EquipableSlots.Body))
		{
			// A missing body, head or hair slot, or a download that does not start, ends the whole
			// sequence at once, so no later item is loaded. Weapons are optional, and for them
			// only a download that fails to start ends the sequence.
			string bodyItemKey = avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Body].ItemKey;
			// Body, head and hair keys are built with true and the config's gender; the weapon
			// keys below use false and no gender.
			BundleKey bodyKey = Item.ItemDefn.CreateMediaBundleKey(bodyItemKey, true, avatarConfig.gender);
			if (BundleManager.Instance.StartDownload(bodyKey))
			{
				while (!BundleManager.Instance.IsAssetDownloaded(bodyKey))
				{
					yield return null;
				}

				GameObject newRig = BundleManager.Instance.GetSingleAsset<GameObject>(bodyKey);

				if (newRig == null)
				{
					yield break;
				}

				newRig.layer = gameObject.layer;
				// Iterating a Transform visits only direct children, so deeper descendants keep
				// their own layer.
				foreach (Transform t in newRig.transform)
				{
					t.gameObject.layer = newRig.layer;
				}

				newRig.transform.parent = transform;
				newRig.transform.localPosition = Vector3.zero;
				newRig.transform.localRotation = Quaternion.identity;

				// Old slots are dropped before the new rig is read, so the head, hair and weapons
				// are placed on this rig's slots.
				attachmentSlots.Clear();
				ExtractAttachSlots(newRig.gameObject);
				characterAnim = newRig.AddComponent<global::CharacterAnimator>();
				AssignAnimator();
			}
			else
			{
				yield break;
			}
		}
		else
		{
			yield break;
		}

			//Head
		if (avatarConfig.itemSlots.ContainsKey(AvatarConfig.EquipableSlots.Head))
		{
			string headItemKey = avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Head].ItemKey;
			BundleKey headKey = Item.ItemDefn.CreateMediaBundleKey(headItemKey, true, avatarConfig.gender);

			if (BundleManager.Instance.StartDownload(headKey))
			{
				while (!BundleManager.Instance.IsAssetDownloaded(headKey))
				{
					yield return null;
				}

				// The rotation is applied after SpawnItemAtSlot has parented and reset the item,
				// so it is relative to the slot.
				GameObject head = SpawnItemAtSlot(headKey, attachmentSlots[VisualAvatar.AttachmentSlot.Head]);
				head.transform.localEulerAngles = new Vector3(0, 0, 90);

				// Also run on the head, before the hair lookup below, so any slots found on the
				// head are added.
				ExtractAttachSlots(head);
			}
			else
			{
				yield break;
			}
		}
		else
		{
			yield break;
		}

			//Hair
		if (avatarConfig.itemSlots.ContainsKey(AvatarConfig.EquipableSlots.Hair))
		{
			string hairItemKey = avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Hair].ItemKey;
			BundleKey hairKey = Item.ItemDefn.CreateMediaBundleKey(hairItemKey, true, avatarConfig.gender);

			if (BundleManager.Instance.StartDownload(hairKey))
			{
				while (!BundleManager.Instance.IsAssetDownloaded(hairKey))
				{
					yield return null;
				}

				GameObject hair = SpawnItemAtSlot(hairKey, attachmentSlots[VisualAvatar.AttachmentSlot.Hair]);
				hair.transform.localEulerAngles = new Vector3(0, 90, 90);
			}
			else
			{
				yield break;
			}
		}
		else
		{
			yield break;
		}

		//Equip a melee weapon if one is loaded
		if (avatarConfig.itemSlots.ContainsKey(AvatarConfig.EquipableSlots.Melee) && avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Melee] != null)
		{
            // Unlike the earlier slots, a null melee item is treated like an empty slot and
            // skipped.
            string meleeWeaponKey = avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Melee].ItemKey;
            BundleKey meleeKey = Item.ItemDefn.CreateMediaBundleKey(meleeWeaponKey, false);

			if (BundleManager.Instance.StartDownload(meleeKey))
			{
				while (!BundleManager.Instance.IsAssetDownloaded(meleeKey))
				{
					yield return null;
				}

				GameObject meleeWeapon = SpawnItemAtSlot(meleeKey, attachmentSlots[VisualAvatar.AttachmentSlot.PrimaryWeapon]);
				meleeWeapon.transform.localEulerAngles = new Vector3(0, 0, 90);
				AssignWeaponBindPoints(meleeWeapon, bindPoints.Weapon);

				//dual wield if this is a pouncer
				string weaponType = meleeWeaponKey.Substring(0, 3);
				// Keys whose first three characters are PST get the same bundle spawned again on
				// the offhand slot, with its own bind points; a key shorter than three characters
				// makes Substring throw.
				if (weaponType == "PST")
				{
					GameObject offhandWeapon = SpawnItemAtSlot(meleeKey, attachmentSlots[VisualAvatar.AttachmentSlot.OffhandWeapon]);
					offhandWeapon.transform.localEulerAngles = new Vector3(0, 0, 90);
					AssignWeaponBindPoints(offhandWeapon, bindPoints.Offhand);
				}
			}
			else
			{
				yield break;
			}
		}

		//Equip a gauntlet weapon if one is loaded
		if (avatarConfig.itemSlots.ContainsKey(AvatarConfig.EquipableSlots.Gauntlet) && avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Gauntlet] != null)
		{
            string gauntletWeaponKey = avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Gauntlet].ItemKey;
            BundleKey gauntletKey = Item.ItemDefn.CreateMediaBundleKey(gauntletWeaponKey, false);

			if (BundleManager.Instance.StartDownload(gauntletKey))
			{
				while (!BundleManager.Instance.IsAssetDownloaded(gauntletKey))
				{
					yield return null;
				}

				// The gauntlet goes on its own slot but registers against the same weapon bind
				// points as a melee weapon.
				GameObject GauntletWeapon = SpawnItemAtSlot(gauntletKey, attachmentSlots[VisualAvatar.AttachmentSlot.Gauntlet]);
				GauntletWeapon.transform.localEulerAngles = new Vector3(0, 0, 90);
				AssignWeaponBindPoints(GauntletWeapon, bindPoints.Weapon);
			}
			else
			{
				yield break;
			}
		}
	}


	//WARNING, note that the itemBundle must be an item downloaded from the item xml (not a player animations bundle etc)
	public GameObject SpawnItemAtSlot(BundleKey key, Transform slot)
	{
		GameObject obj = BundleManager.Instance.GetSingleAsset<GameObject>(key);

		//Set slot as the parent so item inherits its transform on spawn
		obj.transform.parent = slot;
		obj.transform.Reset();
		return obj;
	}
}
