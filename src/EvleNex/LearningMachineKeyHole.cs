/*
 * Lets the player insert a chapter key item into the learning machine. While any inventory item is
 * selected, Update runs the cogs and a looping sound. Dropping a dragged item, or pressing after
 * selecting one by click, starts KeyInserted, which reads the item's chapter key, plays the door
 * frames and tweens in order, then asks the machine controller to load that chapter. Reset plays
 * the same steps backwards and sends the key texture toward the inventory on a drop icon, which
 * IconFinishedDrop then clears.
 */
using Bundles;
using UnityEngine;
using System.Collections;

namespace EvleNex
{
	public class LearningMachineKeyHole : MonoBehaviour
	{

		private const string keyInsertedSound = "SND_UI_RA_Unlocking";
		private const string spinningSound = "SND_UI_RA_KeyholeCogTurn";
		private const string removeKeySound = "SND_UI_RA_Unlocking-Close";

		public LearningMachineController learningMachineController;
		public RotateObject[] spinnyCogs;
		public ParticleSystem[] steam;

		public UITexture keyIcon;
		public UITexture keyIconDrop;
		public GameObject[] doorFrames;
		public TweenScale tweenCloseStagger;
		public TweenScale tweenResizeForHeader;
		public TweenPosition tweenToHeader;
		public TweenPosition tweenToInventory;
		
		/// <summary>
		/// Set only once the machine has been loaded, and cleared by RemoveKey; while true, further
		/// keys are refused.
		/// </summary>
		private bool keyInserted = false;

		/// <summary>
		/// Tracks the cog state so the cogs and the sound are toggled only when the selection
		/// changes, not every frame.
		/// </summary>
		private bool spinning = false;



		void Start()
		{
			if(learningMachineController == null)
			{
				// Falls back to a controller on a parent object when none is assigned.
				learningMachineController = gameObject.GetComponentInParent<LearningMachineController>();
			}
		}


		// Update is called once per frame
		void Update ()
		{
			if(spinnyCogs != null)
			{
				if(InventoryPanelTouchManager.Instance.IsItemSelected && !spinning)
				{
					spinning = true;
					for(int i = 0; i < spinnyCogs.Length; i++)
					{
						spinnyCogs[i].enabled = true;
					}
					AR_AudioManager.Instance.PlaySound(spinningSound, transform);
				}
				else if(!InventoryPanelTouchManager.Instance.IsItemSelected && spinning)
				{
					spinning = false;
					for(int i = 0; i < spinnyCogs.Length; i++)
					{
						spinnyCogs[i].enabled = false;
					}
					AR_AudioManager.Instance.StopSoundOnTransform(spinningSound, transform);
				}
			}
		}

		private void OnDrop(GameObject go)
		{

			// Handles only items picked up by dragging; items selected by click go through
			// OnPress.
			if(!InventoryPanelTouchManager.Instance.IsItemSelected) return;

			if(InventoryPanelTouchManager.Instance.SelectedByClick) return;

			StartCoroutine(KeyInserted(InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem.ItemKey));
		}

		private void OnPress(bool isDown)
		{
			if(isDown)
			{
				if(!InventoryPanelTouchManager.Instance.IsItemSelected) return;
				
				// Only a press that follows a click selection inserts the key; a drag selection is
				// handled by OnDrop.
				if(!InventoryPanelTouchManager.Instance.SelectedByClick) return;

				StartCoroutine(KeyInserted(InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem.ItemKey));
			}
		}

		private IEnumerator KeyInserted(string key)
		{

			// Once a chapter is loaded or a key is already in, the insert is ignored and the
			// selection is kept.
			if(learningMachineController.IsChapterLoaded || keyInserted) yield break;

			// The selection is cleared before the key is checked, so an item without a chapter key
			// is also dropped from the selection.
			InventoryPanelTouchManager.Instance.Deselect();

			string chapterKey = Item.ItemManager.Instance.GetItemDefinition(key).details.GetAttribute("chpkey");

			if(!string.IsNullOrEmpty(chapterKey))
			{
				Debug.Log("Inserted chapter key: " + chapterKey);
				BundleKey npcBundleKey = new BundleKey(BundleType.Item, key, "ICN");
				
				StartCoroutine(BundleManager.Instance.DownloadAndSetUITexture(keyIcon, npcBundleKey));

				AR_AudioManager.Instance.PlaySound(keyInsertedSound, transform);

				// Steps through the door frames, showing each for 0.05 s while hiding the one
				// before; with 4 frames that is 3 steps, about 0.15 s.
				for(int i = 1; i < doorFrames.Length; i++)
				{
					doorFrames[i - 1].SetActive(false);
					doorFrames[i].SetActive(true);
					yield return new WaitForSeconds(.05f);
				}


				// Each tween starts only after the previous one's duration has passed, and the
				// machine loads half a second after the steam starts.
				tweenCloseStagger.PlayForward();
				yield return new WaitForSeconds(tweenCloseStagger.Duration);
				tweenToHeader.PlayForward();
				yield return new WaitForSeconds(tweenToHeader.Duration);
				tweenResizeForHeader.PlayForward();
				yield return new WaitForSeconds(tweenResizeForHeader.Duration);
				for(int i = 0; i < steam.Length; i++)
				{
					steam[i].Play();
				}
				yield return new WaitForSeconds(.5f);

				learningMachineController.LoadMachine(chapterKey);
				keyInserted = true;
				yield break;
			}
			else 
			{
				Debug.Log("ChapterKey is null");
				yield break;
			}
		}

		public void Reset()
		{
			StartCoroutine(RemoveKey());
		}

		private IEnumerator RemoveKey()
		{
			AR_AudioManager.Instance.PlaySound(removeKeySound, transform);

			// Undoes the insert in the opposite order: resize, header move, stagger, then the door
			// frames back to the first.
			tweenResizeForHeader.PlayReverse();
			yield return new WaitForSeconds(tweenResizeForHeader.Duration);
			tweenToHeader.PlayReverse();
			yield return new WaitForSeconds(tweenToHeader.Duration);
			tweenCloseStagger.PlayReverse();
			yield return new WaitForSeconds(tweenCloseStagger.Duration);

			for(int i = doorFrames.Length - 1; i > 0; i--)
			{
				doorFrames[i].SetActive(false);
				doorFrames[i - 1].SetActive(true);
				yield return new WaitForSeconds(.05f);
			}
			
			// The key texture moves to the drop icon, which tweens toward the inventory while the
			// slot icon is cleared.
			keyIconDrop.mainTexture = keyIcon.mainTexture;
			keyIcon.mainTexture = null;
			tweenToInventory.PlayForward();

			keyInserted = false;

		}

		public void IconFinishedDrop()
		{
			// Returns the drop icon and its tween to their starting state so the next removal
			// plays from the beginning.
			keyIconDrop.mainTexture = null;
			keyIconDrop.transform.localPosition = Vector3.zero;
			tweenToInventory.ResetToBeginning();
		}

	}
}
