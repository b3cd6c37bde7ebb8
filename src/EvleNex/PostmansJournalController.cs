/*
 * Shows a paged journal built from template prefabs inside an NGUI scroll view. Each TemplateAsset
 * supplies two pages, slot A on even indices and slot B on odd ones, and currentIndex picks the
 * page. The page-turn buttons move the index and start PlayPageChangeTween, which tweens out,
 * rebuilds the page through UpdatePostmansJournal and tweens back in. One page instance is kept in
 * JournalPage and is destroyed and recreated on each rebuild.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace EvleNex
{
	public class PostmansJournalController : LearningToolPanel
	{
		[SerializeField]
		GameObject parentObject;
	
		[SerializeField]
		UILabel ChapterLabel;
		[SerializeField]
		UILabel bibleTextLabel;
		
		[SerializeField]
		UIScrollView journalScrollview;
	
		[SerializeField]
		UIPlayTween pageTweener;	
	
		/// <summary>
		/// Prefabs indexed by the slot template ID of the current page.
		/// </summary>
		[SerializeField]
		List< GameObject > JournalTemplates;
	
		/// <summary>
		/// One entry per pair of pages, so there are Count * 2 pages.
		/// </summary>
		[SerializeField]
		List< TemplateAsset > TemplateAssets;

		[SerializeField]
		UIPanel ScrollviewPanel;
		
		/// <summary>
		/// Guards the one-time retiming in PlayPageChangeTween; without it the delay cut would
		/// repeat on every turn.
		/// </summary>
		bool setUpTweens					= false;

		int currentIndex					= 0;
		
		BibleBookInfo bibleData				= null;
		GameObject JournalPage				= null;

		private TemplateAsset TemplateDataForCurrentIndex
		{
			get
			{
				// Maps a page index to its pair: an odd index drops to the even one below, then
				// halves. Index 5 becomes 4 then 2; index 1 becomes 0 and stays 0.
				int tempIndex = currentIndex;
				
				if ( tempIndex % 2 != 0 ) tempIndex--;
				if ( tempIndex != 0 ) tempIndex /= 2;
				
				return TemplateAssets[ tempIndex ];
			}
		}
		
		
		
		protected override ToolType Tool { get { return ToolType.PostmansJournal; } }
		

		void Awake()
		{
			currentIndex = 0;
			
			if ( journalScrollview != null ) journalScrollview.ResetPosition();
		}


		// Use this for initialization
		void Start()
		{						
			panel.depth = 900;
			// Builds the first page 0.56 seconds after Start rather than immediately.
			Invoke( "UpdatePostmansJournal", 0.56f );
	    }
	
			
		public void SetChapters( int[] chapters )
		{
			UpdatePostmansJournal();
		}
		
		
		public override void Show()
		{			
			base.Show();
			
			AR_AudioManager.Instance.PlaySound( "SND_UI_RA_ThemeMachine-QuestionIn", this.transform, 1.0f, 0.0f );
			AR_AudioManager.Instance.PlayUIAudio( "BibleReaderChangePage", string.Empty, false, 0.4f );
		}


		void UpdatePostmansJournal()
		{
			NGUITools.Destroy( JournalPage );

			int templateID					= GetTemplateIDForCurrentIndex();
			List< ModuleData > moduleData	= GetModuleDataForCurrentIndex();

			if ( journalScrollview != null ) journalScrollview.ResetPosition();

			// The scroll view is reset both before and after the new page is added under
			// parentObject, so the page begins at the reset scroll position.
			JournalPage 				= NGUITools.AddChild( parentObject, JournalTemplates[ templateID ] );
			
			// Every template prefab needs a JournalViewerTemplate component on its root.
			JournalPage.GetComponent< JournalViewerTemplate >().Fill( moduleData );
		
			if ( journalScrollview != null ) journalScrollview.ResetPosition();

			if ( ChapterLabel != null ) ChapterLabel.text = GetChapterHeaderForCurrentPageset();
		}
		
		
		void RemoveCurrentJournalPage()
		{
			if ( JournalPage != null ) NGUITools.Destroy( JournalPage );
		}
		
		
		int GetTemplateIDForCurrentIndex()
		{
			if ( currentIndex % 2 == 0 ) return TemplateDataForCurrentIndex.SlotATemplateID;
			return TemplateDataForCurrentIndex.SlotBTemplateID;
		}
		
		
		List< ModuleData > GetModuleDataForCurrentIndex()
		{
			if ( currentIndex % 2 == 0 ) return TemplateDataForCurrentIndex.SlotA;
			return TemplateDataForCurrentIndex.SlotB;
		}


		string GetChapterHeaderForCurrentPageset()
		{
			// Both pages of a pair share the header of slot A's first module; an empty header
			// falls back to a fixed title.
			string headerString = TemplateDataForCurrentIndex.SlotA[0].Header;
			
			if ( headerString.Length <= 0 ) headerString = "Postmans Journal";
			
			return headerString;
		}
		
		
		void UpdatePostmansJournal( int chapter )
		{
			int tempInt = chapter;
		}
		
		
		IEnumerator PlayPageChangeTween()
		{
			if ( pageTweener != null )
			{
				RemoveCurrentJournalPage();
				
				if ( !setUpTweens )
				{
					// The first turn retimes every tween in the page tweener's group: its delay is
					// cut by half a second and its duration set to 0.25 seconds.
					UIValueTweener[] tweens = GetComponentsInChildren< UIValueTweener >();
					for ( int i = 0; i < tweens.Length; i++ ) 
					{
						if ( tweens[i].tweenGroup == pageTweener.tweenGroup )
						{
							tweens[i].delay -= 0.5f;
							tweens[i].Duration = 0.25f;
						}
					}
					setUpTweens = true;
				}
				
				
				// The label is clamped while the page changes; SetLabelOverflowToResizeHeight
				// switches it back.
				if ( bibleTextLabel != null ) bibleTextLabel.overflowMethod = UILabel.Overflow.ClampContent;

				pageTweener.Play( false );
				AR_AudioManager.Instance.PlayUIAudio( "BibleReaderChangePage", string.Empty, false, 0.4f );

				// Waits for the outgoing tween before the page is rebuilt and the tween is played
				// forward again.
				yield return new WaitForSeconds( 0.54f );
				
				UpdatePostmansJournal();
				
				pageTweener.Play( true );
			}
			else
			{
				Debug.Log( "Page tweener = null" );
				UpdatePostmansJournal();
			}
		}
		
		
		//----------------------------------------------------------------------------
		//----------------------------------------------------------------------------
		//----------------------------------------------------------------------------
		// Input methods

		//-----------------------------------
		// Page turn buttons
		public void NextPagePress()
		{
			// The last valid index is Count * 2 - 1; with three assets, pages run from 0 to 5.
			if ( currentIndex < TemplateAssets.Count * 2 - 1 )
			{
				currentIndex++;
				StartCoroutine( PlayPageChangeTween() );
			}
		}
		
		public void PreviousPagePress()
		{
			if ( currentIndex > 0 ) 
			{
				currentIndex--;
				StartCoroutine( PlayPageChangeTween() );
			}
		}

		
		public void OnBibleButtonPress()
		{
			if ( parentObject != null ) parentObject.SetActive( !parentObject.activeSelf );
		}
		
		
		public void GoToFirstPage()
		{
			if( currentIndex != 0 )
			{
				currentIndex = 0;
				StartCoroutine( PlayPageChangeTween() );
			}
		}
		
		public void GoToLastPage()
		{
			if( currentIndex < TemplateAssets.Count * 2 - 1 )
			{
				currentIndex = TemplateAssets.Count * 2 - 1;
				StartCoroutine( PlayPageChangeTween() );
			}
		}
		
		public void SetLabelOverflowToResizeHeight()
		{
			// Only labels taller than 10 pixels are switched to grow with their text and get their
			// collider resized.
			if ( bibleTextLabel != null && bibleTextLabel.height > 10 )
			{
				bibleTextLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
				bibleTextLabel.ResizeCollider();
			}
		}
	}
}
