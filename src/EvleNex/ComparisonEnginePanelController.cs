/*
 * Panel that downloads a comparison engine asset bundle for an activity and mounts it under
 * enginesParent. It also builds the conveyor belt's pickets, orders the surrounding panels by
 * depth and links the background tweens to the engine's scroll view. ShowEngine unloads any
 * current engine before starting LoadEngine, and Hide also unloads. OpenBible reads the definition
 * stored by the last LoadEngine. OnBridgeButtonPress sends the engine's user data before hiding
 * the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bundles;

/// <summary>
/// This GUI panel controls the comparison engine GUI panel
/// </summary>
namespace EvleNex
{
	public class ComparisonEnginePanelController : UIGamePanel
	{
		[SerializeField] GameObject enginesParent;
		[SerializeField] ItemHover draggableAnswerPrefab;
		[SerializeField] ConveyorBeltController conveyorBeltController;
		[SerializeField] UIPanel[] behindEnginePanels;
		[SerializeField] UIPanel[] inFrontEnginePanels;
		[SerializeField] GameObject loadingUIParent;

		public GameObject BibleControllerLink;	//This is a convenient place to store this, even though it isn't ideal
		
		public ComparisonEngineController CurrentEngine { get; private set; } //readonly so nobody can set the current engine from outside

		ActivityDefinition currentActivityDef;

		public ConveyorBeltController ConveyorBelt
		{
			get { return conveyorBeltController; }
		}

		ItemHover draggableAnswer;
		public ItemHover DraggableAnswer
		{
			get
			{
				// Unity's object test also treats a destroyed instance as missing, so the hover
				// item is recreated on the next access. The getter returns null when there is no
				// prefab.
				if (!draggableAnswer && draggableAnswerPrefab)
				{
					draggableAnswer = Instantiate(draggableAnswerPrefab) as ItemHover;
					draggableAnswer.transform.parent = transform;
					draggableAnswer.transform.Reset();
				}
				return draggableAnswer;
			}
		}
		/// <summary>
		/// Used as the y component of the background tweens' xySpeed. The x component is always
		/// zero.
		/// </summary>
		public float backgroundBackSpeed = -20;
		public float backgroundFrontSpeed = -45;
		
		public TweenUVRect backgroundBack;
		public TweenUVRect backgroundFront;

		public override void Hide()
		{
			UnloadCurrentEngine();
			base.Hide();
		}

		public void ShowEngine( ActivityData activity )
		{
			// Null input is ignored silently and leaves any current engine in place.
			if( activity == null || activity.ActivityDefinition == null )
			{
				return;
			}

			UnloadCurrentEngine();

			StartCoroutine(LoadEngine(activity));
		}

		public void OpenBible()
		{
			if( currentActivityDef != null )
			{
				var vCEDef = (currentActivityDef as ComparisonEngineDefinition);
				int[] vChaptersToDisplay = null;
				// BibleChapters is a comma-separated list, for example "3,4,10" becomes [3,4,10].
				// int.Parse accepts surrounding spaces but throws on any non-numeric entry.
				if(( vCEDef != null ) && (!string.IsNullOrEmpty(vCEDef.BibleChapters)))
				{
					string[] vBibleChapters = vCEDef.BibleChapters.Split(',');
					vChaptersToDisplay = new int[vBibleChapters.Length];
					for( int i =0; i < vBibleChapters.Length; i++ )
					{
						vChaptersToDisplay[i] = int.Parse( vBibleChapters[i] );
					}
				}
				else
				{
					Debug.Log("Bible reader missing chapter info!!");
				}
				// The Bible window opens even without chapter info. SetChapters is called only
				// when the parse succeeded.
				BibleWindowController vBWC = UIGamePanelManager.Instance.Show<BibleWindowController>(false);
				if( vChaptersToDisplay != null )
				{
					vBWC.SetChapters( vChaptersToDisplay );
				}
			}
		}

		void ShowLoadingUI( bool show )
		{
			if( loadingUIParent == null )
				return;

			loadingUIParent.SetActive( show );
		}

		IEnumerator LoadEngine(ActivityData activity)
		{
			// UserActivity must also be set here, because the user save data is needed below.
			if( activity == null || activity.ActivityDefinition == null || activity.UserActivity == null )
			{
				yield break;
			}

			// Both parts must be comparison-engine types. Otherwise the method logs and stops
			// before any state changes.
			if( !(activity.UserActivity is UserComparisonEngineData) ||
				!(activity.ActivityDefinition is ComparisonEngineDefinition)  )
			{
				Debug.LogError("[RESISTANCE.CE] Could not load comparison engine, config contains data for wrong type of activity!");
				yield break;
			}

			// Stored before the download, so OpenBible uses this definition even if the bundle
			// yields no object.
			currentActivityDef = activity.ActivityDefinition;

			ShowLoadingUI( true );

			BundleKey vBundleKey = ActivityDefinition.CreateBundleKey( activity.ActivityDefinition.Key, ActivityType.ComparisonEngine );
			// The coroutine waits for DownloadAndDo, which passes the loaded GameObject to the
			// callback. The loading UI is hidden first, so it also disappears when nothing loaded.
			yield return StartCoroutine( BundleManager.Instance.DownloadAndDo<GameObject>
			                            ( vBundleKey, (engineGO)=>
			                             {
				ShowLoadingUI( false );

                // Mounting is skipped when the bundle yielded nothing or when there is no parent
                // to mount it under.
                if( engineGO == null || enginesParent == null )
                    return;

				//	Setup the movable assets		

				CurrentEngine = engineGO.GetComponentInChildren<ComparisonEngineController>();
				engineGO.transform.parent = enginesParent.transform;
                engineGO.transform.Reset();

				// Only the root object's layer changes here, not its children's.
				engineGO.gameObject.layer = gameObject.layer;

				ComparisonEngineDefinition ce = (activity.ActivityDefinition as ComparisonEngineDefinition);
				UserComparisonEngineData userSave = (activity.UserActivity as UserComparisonEngineData);

				//  Setup the conveyor belt
				if( conveyorBeltController )
				{
                    conveyorBeltController.BuildPickets( ce, userSave );
                }
                
                // The engine's depth of 201 sits between the 200 of the panels behind and the 202
                // of the panels in front.
                foreach (UIPanel panel in behindEnginePanels)
                {
                    panel.depth = 200;
                }
                
                CurrentEngine.Initialize(userSave, 201);
                
                foreach (UIPanel panel in inFrontEnginePanels)
                {
                    panel.depth = 202;
                }
                
                //	Create references for the backgrounds

                UIScrollView scrollView = engineGO.GetComponentInChildren<UIScrollView>();
                // The backgrounds use the first UIScrollView found in the engine as their momentum
                // source.
                if( scrollView != null )
                {
                    if( backgroundBack != null )
					{
                        backgroundBack.scrollviewForMomentum = scrollView;
						backgroundBack.xySpeed = new Vector2(0, backgroundBackSpeed);
					}
                    if( backgroundFront != null )
					{
                        backgroundFront.scrollviewForMomentum = scrollView;
						backgroundFront.xySpeed = new Vector2(0, backgroundFrontSpeed);
					}
                }


            }, Requests.RequestType.EvleNexActivityBundle, false
					 ) );
		}

		void UnloadCurrentEngine()
		{
			if( enginesParent == null )
			{
				return;
			}

			// Destroys every child of enginesParent, not only engines mounted by LoadEngine.
			foreach( Transform engineRoot in enginesParent.transform )
			{
				Destroy( engineRoot.gameObject );
			}
		}

		public void OnBridgeButtonPress()
		{
			// The user data is read before Hide, because Hide destroys the engine. A loaded
			// CurrentEngine is needed here.
			UserActivityData userActivityData = CurrentEngine.UserData;
			TAExtensionRequestUtility.UpdateRAUserActivity( Singleton<GameCore>.Instance.SmartFox, null, userActivityData );
			
			if( Overwatch.instance != null )
			{
				Overwatch.instance.ShowBridgePanel(true);
			}
			
			Hide();
		}
	}
}
