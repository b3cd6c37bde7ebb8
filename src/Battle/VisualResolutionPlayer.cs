/*
 * Plays one recorded battle move as timed visuals, for example animation, movement, particles,
 * sounds, camera shake and hit triggers. The constructor turns the move's event lists into a
 * single buffer with a fired flag per event. GetReadyCoroutine starts and waits for the referenced
 * bundles, then overrides the attack animation clip. Play calls GetReadyCoroutine first if the
 * player is not ready. It then advances a local clock every frame, moves and turns the attacker,
 * and fires each event once its time is reached. Effect coroutines run on the attacker's
 * MonoBehaviour and read the shared ended flag to know when to clean up.
 */
using System.Collections.Generic;
using Bundles;
using UnityEngine;
using Sfs2X.Core;
using Sfs2X.Entities;
using System.Linq;
using System.Collections;
using System;
using Requests;
namespace Battle {

  public class VisualResolutionPlayer {

    //  SAMPLE EVENT TO TEST CORRECT IMPLEMENTATION
    public bool testMode = false;

    /// <summary>
    /// Self is the acting combatant and Other is its target. The party lists feed GetPoints and the
    /// impact triggers.
    /// </summary>
    MoveCombatants combatants;
    /// <summary>
    /// The move being played. It supplies the visuals and receives the hit and status effect
    /// triggers.
    /// </summary>
    MoveRecord move;

    /// <summary>
    /// Counts the impacts fired so far. The first impact gets hit number 0, the next gets 1, and so
    /// on.
    /// </summary>
    int currentHitNum = 0;
    /// <summary>
    /// Set by OnAbortLoading. It only stops the download wait loop in GetReadyCoroutine.
    /// </summary>
    bool aborted = false;
    /// <summary>
    /// Set at the end of GetReadyCoroutine, so Play knows whether it still has to prepare.
    /// </summary>
    bool ready = false;
    /// <summary>
    /// Set by Play once the clock passes endTime. StayInWorldSpace and FollowSpawnPoint effects
    /// poll it to know when to destroy their particles.
    /// </summary>
    bool ended = false;
    /// <summary>
    /// Seconds since Play entered its loop. Event times and curve inputs are measured against it.
    /// </summary>
    float currentTime = 0;
    /// <summary>
    /// Length of the move in seconds, taken from the visuals. Move and Jump divide the clock by it
    /// to get the curve input.
    /// </summary>
    float endTime = 0;

    VisualResolution visuals;

    /// <summary>
    /// The point Move interpolates from. Play records it once, and MoveToPositionOnBattleField
    /// resets it after a reposition.
    /// </summary>
    Vector3 moveStartPosition;

    /// <summary>
    /// Records whether each combatant was alive when Play began. GetPoints uses it to skip
    /// combatants that were dead or are missing from the snapshot.
    /// </summary>
    Dictionary<CombatantViewController, bool> combatantAliveStates = new Dictionary<CombatantViewController, bool>();

    /// <summary>
    /// Maps each event to whether it has fired. Every event starts as false.
    /// </summary>
    Dictionary<IVisualEvent, bool> eventsDictionary = new Dictionary<IVisualEvent, bool>();
    /// <summary>
    /// Holds the same events as a separate list, so IterateThroughEvents can set dictionary flags
    /// while it loops.
    /// </summary>
    List<IVisualEvent> eventsBuffer = new List<IVisualEvent>();


    /// <summary>
    /// Collects the impact, effect, sound, object, camera shake and footstep events into the
    /// fired-flag dictionary, in that order.
    /// </summary>
    public VisualResolutionPlayer(MoveCombatants combatants, MoveRecord move, bool testMode = false) {
      this.testMode = testMode;
      this.combatants = combatants;
      this.move = move;
      currentHitNum = 0;
      aborted = false;

      if (move != null) {
        visuals = move.Visuals;
        endTime = move.Visuals.endTime;
      }

      //create buffer
      foreach (ImpactEvent vEvent in visuals.impactPoints) {
        // Dictionary.Add throws if the same event object appears twice, including when it appears
        // in two of these lists.
        eventsDictionary.Add(vEvent, false);
      }
      foreach (EffectEvent vEvent in visuals.effectEvents) {
        eventsDictionary.Add(vEvent, false);
      }
      foreach (SoundEvent vEvent in visuals.soundEvents) {
        eventsDictionary.Add(vEvent, false);
      }
      foreach (ObjectEvent vEvent in visuals.objectEvents) {
        eventsDictionary.Add(vEvent, false);
      }
      foreach (CameraShakeEvent vEvent in visuals.cameraShakeEvents) {
        eventsDictionary.Add(vEvent, false);
      }
      foreach (FootstepEvent vEvent in visuals.footStepEvents) {
        eventsDictionary.Add(vEvent, false);
      }

      // The buffer copies the dictionary keys once. Events are checked in this order whenever
      // several become due in the same frame.
      eventsBuffer = new List<IVisualEvent>(eventsDictionary.Keys);
    }

    public bool Ready { get { return ready; } }
    public bool Ended { get { return ended; } }

    /// <summary>
    /// Gathers every bundle the move needs, starts loading them in batches of 25 and waits for each
    /// batch until it is loaded, the load is aborted or the time limit passes. After that it
    /// assigns the attack clip, waits for the end of the frame and sets Ready. The time limit is
    /// measured from the start of the whole coroutine, not from the start of each batch.
    /// </summary>
    public IEnumerator GetReadyCoroutine(float maxTimeToWaitForDownload = 30f) {

      float startTime = Time.time;
      List<BundleKey> bundleKeys = new List<BundleKey>();

      //for avatars gather animations too
      if (visuals.resolutionType == VisualResolution.ResolutionType.Avatar) {
        // Only avatar resolutions load an animation bundle. NPC clips come from a component on the
        // model instead (see AssignAnimationClip).
        bundleKeys.Add(visuals.avatarAnimationKey);
      }

      foreach (IVisualEvent vEvent in eventsBuffer) {
        if (vEvent.ReferencedBundles == null || vEvent.ReferencedBundles.Count == 0) {
          continue;
        } else {
          foreach (BundleKey key in vEvent.ReferencedBundles) {
            bundleKeys.Add(key);
          }
        }
      }

      var bundleKeyLists = new List<List<BundleKey>>();
      // Splits the keys into batches of 25. For example, 60 keys give batches of 25, 25 and 10
      // keys (the last is Math.Min(25, 60 - 50)).
      for (int i = 0; i < bundleKeys.Count; i += 25) {
        bundleKeyLists.Add(bundleKeys.GetRange(i, Math.Min(25, bundleKeys.Count - i)));
      }

      foreach (List<BundleKey> list in bundleKeyLists) {

        List<BundleKey> dontNeedToDownload = new List<BundleKey>();
        foreach (BundleKey key in list) {
          // Null keys, and keys whose text equals the literal here, count as already handled and
          // are never waited on.
          if (key == null || key.ToString() == "???-") {
            dontNeedToDownload.Add(key);
          } else if (key.Type == BundleType.Audio) {
            // Each audio key yields one frame after it is queued, so a batch with many sounds
            // spends one frame per sound before waiting starts.
            AR_AudioManager.Instance.AddToSoundEffectsPool(key.InnerKey, RequestType.BattleEffectBundle);
            //might need to wait for audio to download, so yield here to ensure we don't 
            //immediatly try to get the sound below which will still be null
            yield return null;

            //get sound incase we already have it downloaded
            var effect = AR_AudioManager.Instance.ExistsInSoundEffectsPool(key.InnerKey);
            if (effect)
              dontNeedToDownload.Add(key);
            else {
              // A sound that is neither pooled nor loading is logged and dropped. One that is
              // still loading stays in the batch to be waited on.
              if (!AR_AudioManager.Instance.IsInProcessOfBeingLoaded(key.InnerKey)) {
                Debug.LogError("[BATTLE.VISUALS] Can't download audio bundle \"" + key + "\", skipping");
                dontNeedToDownload.Add(key);
              } else {
                //must be in progress of downloading, wait for it
              }
            }
          } else {
            // Non-audio keys are handed to the bundle manager. A key it neither has nor is
            // fetching is logged and dropped, so the batch cannot stall on it.
            BundleManager.Instance.StartDownload(key, RequestType.BattleEffectBundle, true, false);

            if (!BundleManager.Instance.IsAssetDownloadedOrDownloading(key)) {
              Debug.LogError("[BATTLE.VISUALS] Can't download bundle \"" + key + "\", skipping");
              dontNeedToDownload.Add(key);
            }
          }
        }

        foreach (BundleKey key in dontNeedToDownload) {
          // The batch is a copy made by GetRange, so removing keys here leaves bundleKeys as it
          // is.
          list.Remove(key);
        }

        bool loaded = false;
        // Checks every frame until all remaining keys are present. Audio keys are checked in the
        // sound pool, particle keys are not checked, and all other keys must be fully downloaded.
        while (!loaded && aborted == false) {
          yield return null;
          loaded = true;
          foreach (BundleKey key in list) {
            if (key.Type == BundleType.Audio) {
              //get sound incase we already have it downloaded
              var effect = AR_AudioManager.Instance.ExistsInSoundEffectsPool(key.InnerKey);
              if (!effect) {
                loaded = false;
                break;
              }
            } else if (key.Type != BundleType.Particle) { //particles aren't part of the asset bundle system
              if (!BundleManager.Instance.IsAssetDownloaded(key)) {
                loaded = false;
                break;
              }
            }
          }

          //if we've been waiting here to checkf if everything is downloaded, but the network
          //is being dodgy after a certain amount of time we should just abort
          if (Time.time - startTime > maxTimeToWaitForDownload) {
            // Once the overall limit has passed, each later batch still starts its downloads and
            // waits one frame, then gives up at this check.
            Debug.LogWarning("[BATTLE.VISUALS] Giving up on downloading effects, reached max time to wait of " + maxTimeToWaitForDownload + "s!");
            break;
          }
        }
      }

      // This runs after the waiting ends, even on timeout or abort. AssignAnimationClip checks for
      // a downloaded clip and does nothing if the clip is absent.
      AssignAnimationClip();

      //we're using everything as one stateMachine, which meant we were some times trying to assign
      //an animation clip to the animation state before it was active. Wait here to ensure no dodgyness occurs :)
      yield return new WaitForEndOfFrame();

      // Ready is set whether or not every bundle arrived.
      ready = true;
      Debug.Log("[BATTLE.VISUALS] Took " + (Time.time - startTime) + "s to get ready");



    }

    /// <summary>
    /// Puts the move's attack clip into the animator's "Attack" slot. Avatars use the downloaded
    /// clip asset. NPCs use a clip picked from the NPCBattleClipMapper in their children. Any
    /// missing piece along the avatar path makes it return without a change.
    /// </summary>
    private void AssignAnimationClip() {
      if (this.combatants.Self.Avatar == null || this.combatants.Self.Avatar.characterAnim == null)
        return;
      //if our resolution is for an avatar

      if (visuals.resolutionType == VisualResolution.ResolutionType.Avatar) {
        if (this.combatants.Self.Avatar.characterAnim.animator == null)
          return;

        if (visuals.avatarAnimationKey == null) {
          return;
        }
        if (!BundleManager.Instance.IsAssetDownloaded(visuals.avatarAnimationKey)) {
          return;
        }

        //try get clip
        AnimationClip clip = null;
        var clipAsset = BundleManager.Instance.GetSingleAsset<AnimationClipAsset>(visuals.avatarAnimationKey);
        if (clipAsset == null || clipAsset.animationClip == null)
          return;
        clip = clipAsset.animationClip;

        //add to animator override
        var animator = this.combatants.Self.Avatar.characterAnim.animator;
        // This explicit cast throws if the controller is some other controller type. It gives null
        // only when no controller is assigned.
        var overrideController = (AnimatorOverrideController)animator.runtimeAnimatorController;
        if (overrideController == null) {
          return;
        }

        // Hands the clip to the "Attack" override, which Play then cross-fades into.
        this.combatants.Self.Avatar.characterAnim.animator.SwitchOverrideAnimation(clip, "Attack");
      }
      //if our resolution is for an NPC
      else if (visuals.resolutionType == VisualResolution.ResolutionType.NPC) {
        //try and find clip

        AnimationClip clip;
        var clipMapper = combatants.Self.Avatar.GetComponentInChildren<NPCBattleClipMapper>();
        if (clipMapper != null && clipMapper.attackAnimationClips.Count > 0) {
          // An index past the end falls back to the first clip. For example, with 3 clips and
          // npcAnimationIndex 5, clip 0 plays.
          if (visuals.npcAnimationIndex < clipMapper.attackAnimationClips.Count) {
            clip = clipMapper.attackAnimationClips[visuals.npcAnimationIndex];
          } else {
            clip = clipMapper.attackAnimationClips[0];
          }

          this.combatants.Self.Avatar.characterAnim.animator.SwitchOverrideAnimation(clip, "Attack");

        }
      }
    }

    /// <summary>
    /// Runs the move to completion. It prepares first if needed, snapshots who is alive, faces the
    /// target and starts the attack animation. Then, each frame, it applies facing, movement and
    /// jump and fires due events, until the clock passes endTime.
    /// </summary>
    public IEnumerator Play(float maxTimeToWaitForDownload = 30f) {

      if (ready == false) {
        Debug.Log("Resolution was not ready to play. Will play when it is ready.");
          // Runs the preparation on the attacker's MonoBehaviour and waits for it to finish.
          yield return combatants.Self.StartCoroutine(GetReadyCoroutine(maxTimeToWaitForDownload));
      }

      // This snapshot is taken before any impact fires, so combatants killed by this move still
      // get effect and sound points.
      CreateCombatantsAliveStatesDic();
      FaceTarget();

      // Move interpolates from this position, so it must be recorded before the loop starts.
      moveStartPosition = combatants.Self.Avatar.transform.position;

      if (combatants.Self.Avatar != null && combatants.Self.Avatar.characterAnim != null) {

        //play the attack anim, so that it can be overriden later
        if (visuals.resolutionType == VisualResolution.ResolutionType.Avatar) {
          // Jumps into the "Attack" state with no blend, so the clip assigned during preparation
          // plays from the start.
          combatants.Self.Avatar.characterAnim.animator.CrossFade("Attack", 0.0f);
        }

        if (visuals.resolutionType == VisualResolution.ResolutionType.NPC) {
          combatants.Self.Avatar.characterAnim.animator.CrossFade("Attack", 0.0f);
        }
      }

      // Each pass moves and fires events first, then checks the clock, then advances it. With
      // endTime 2 and 0.5 s frames, the passes run at 0, 0.5, 1, 1.5, 2 and 2.5, and ended is set
      // on the 2.5 pass after that pass's events have fired.
      while (!Ended) {
        //every loop we need to apply transforms to the main object
        FaceTarget();
        Move();
        Jump();

        IterateThroughEvents();

        // Events whose time is later than the last pass's clock never fire.
        if (currentTime > endTime) {
          ended = true;
        }

        currentTime += Time.deltaTime;
        yield return null;
      }

    }

    /// <summary>
    /// Overwrites the entry for each combatant in All with its current IsAlive value.
    /// </summary>
    private void CreateCombatantsAliveStatesDic() {
      foreach (CombatantViewController combatant in this.combatants.All) {
        combatantAliveStates[combatant] = combatant.IsAlive;
      }
    }

    /// <summary>
    /// Walks Self toward a point 5 units from Other, on the side facing Self, at 5 units per
    /// second.
    /// </summary>
    private IEnumerator MoveCloseEnoughToHit() {
      //we should move close to hit some number of feet away
      combatants.Self.Avatar.characterAnim.animator.SetFloat("Speed", 1.0f);
      float distance = 5f;
      // Points from Other toward Self, so adding it to Other's position gives a point 5 units in
      // front of Other.
      Vector3 AB = combatants.Self.transform.position - combatants.Other.transform.position;
      AB.Normalize();
      Vector3 endPosition = combatants.Other.transform.position + distance * AB;
      yield return combatants.Self.StartCoroutine(MoveToPositionOnBattleField(endPosition, 5f));
    }

    private IEnumerator MoveBackToStart() {
      combatants.Self.Avatar.characterAnim.animator.SetFloat("Speed", -1.0f);
      Vector3 endPosition = combatants.Self.transform.position;
      yield return combatants.Self.StartCoroutine(MoveToPositionOnBattleField(endPosition, 5f));
    }

    /// <summary>
    /// Moves the avatar in a straight line at a fixed speed over a number of frames, then snaps it
    /// to the target point.
    /// </summary>
    IEnumerator MoveToPositionOnBattleField(Vector3 endPosition, float speed) {
      Vector3 startPosition = combatants.Self.Avatar.transform.position;
      // The travel time is distance divided by speed. For example, 10 units at speed 5 takes 2
      // seconds.
      float time = Vector3.Distance(startPosition, endPosition) / speed;
      float t = 0.0f;
      while (t < time) {
        float x = t / time;
        combatants.Self.Avatar.transform.position = Vector3.Lerp(startPosition, endPosition, x);
        t += Time.deltaTime;
        yield return null;
      }

      // The loop stops just short of x = 1, so the avatar is set to the end point exactly.
      combatants.Self.Avatar.transform.position = endPosition;

      combatants.Self.Avatar.characterAnim.animator.SetFloat("Speed", 0.0f);
      // Moves the origin for Move to the new position, so later per-frame movement starts from
      // here.
      moveStartPosition = combatants.Self.Avatar.transform.position;
    }

    /// <summary>
    /// Turns the attacker's avatar toward the target's avatar. It does nothing when there is no
    /// Other.
    /// </summary>
    void FaceTarget() {
      if (combatants.Other == null)
        return;
      combatants.Self.Avatar.transform.LookAt(combatants.Other.Avatar.transform);
    }


    /// <summary>
    /// Fires every unfired event whose time has come, in buffer order. Each event is flagged before
    /// it runs, so it fires only once.
    /// </summary>
    void IterateThroughEvents() {
      foreach (IVisualEvent vEvent in eventsBuffer) {
        if (eventsDictionary[vEvent])
          continue;
        else {
          // Several events can become due in one frame, for example after a long frame, and all of
          // them fire together.
          if (currentTime >= vEvent.Time) {
            eventsDictionary[vEvent] = true;
            DoEvent(vEvent);
          }
        }
      }
    }

    /// <summary>
    /// Moves the avatar horizontally from moveStartPosition toward Other along movementCurve. It
    /// reads the target's current position every frame, so the avatar tracks a moving target.
    /// </summary>
    void Move() {

      if (visuals.move) {
        if (combatants.Self != null && combatants.Other != null) //this occurs if the player is testing the particle type dynamically
        {
          // The curve maps the fraction of the move elapsed to a fraction of the path. For
          // example, a value of 0.5 with a start x of 0 and a target x of 10 gives x = 5, and a
          // value of 1 puts the avatar on the target.
          float completion = visuals.movementCurve.Evaluate(currentTime / endTime);
          //translate self x to timepoint

          float x = Mathf.Lerp(moveStartPosition.x, combatants.Other.transform.position.x, completion);

          float z = Mathf.Lerp(moveStartPosition.z, combatants.Other.transform.position.z, completion);

          //DO NOT TOUCH Y, UNITY MOVES CHARACTERS UP AND DOWN OVER TIME NATURALLY
          combatants.Self.Avatar.transform.SetXPos(x);
          combatants.Self.Avatar.transform.SetZPos(z);
        }
      }
    }

    /// <summary>
    /// Raises the avatar above Self's transform height by jumpHeight times the jump curve value.
    /// </summary>
    void Jump() {
      if (visuals.jump) {
        if (combatants.Self != null) //if not testing for this
        {

          // For example, with jumpHeight 2 and a curve value of 0.25, y is the base height plus
          // 0.5. The base is read from Self's transform while the avatar's transform is written.
          float completion = visuals.jumpingCurve.Evaluate(currentTime / endTime);
          //translate self x to timepoint

          float y = Mathf.Lerp(combatants.Self.transform.position.y, visuals.jumpHeight + combatants.Self.transform.position.y, completion);
          combatants.Self.Avatar.transform.SetYPos(y);
        }
      }
    }

    /// <summary>
    /// The event argument is ignored. It only sets aborted, which ends the download waiting early.
    /// </summary>
    public void OnAbortLoading(BaseEvent evt) {
      aborted = true;
    }

    /// <summary>
    /// Dispatches on the concrete event type. Sound and effect events run as coroutines on the
    /// attacker and the others run at once. Any other type throws.
    /// </summary>
    void DoEvent(IVisualEvent vEvent) {
      if (vEvent is ImpactEvent) {
        if (testMode) {
          combatants.Other.DEBUG_ApplyDamage();
        } else {
          // In test mode, impacts call the target's debug damage method instead of the move's hit
          // triggers and do not advance the hit counter.
          DoImpactEvent(currentHitNum++);
        }
        return;
      }
      if (vEvent is SoundEvent) {
        combatants.Self.StartCoroutine(DoSoundEvent(vEvent as SoundEvent));
        return;
      }
      if (vEvent is EffectEvent) {
        combatants.Self.StartCoroutine(DoSingleEffectEvent(vEvent as EffectEvent));
        return;
      }
      if (vEvent is ObjectEvent) {
        DoObjectEvent(vEvent as ObjectEvent);
        return;
      }

      if (vEvent is CameraShakeEvent) {
        DoCameraShakeEvent(vEvent as CameraShakeEvent);
        return;
      }

      if (vEvent is FootstepEvent) {
        DoFootStepEvent(vEvent as FootstepEvent);
        return;
      }
      // Reached only by an event type not checked above.
      throw new NotImplementedException();
    }

    /// <summary>
    /// Triggers the given hit number on the move for every combatant in All.
    /// </summary>
    void DoImpactEvent(int hitNum) {
      foreach (var combatant in combatants.All) {
        this.move.TriggerHitEvent(combatant.Id, hitNum);
        // Status effects are applied once per combatant, on the first impact only.
        if (hitNum == 0) {
          this.move.TriggerAllApplyStatusEffectEvents(combatant.Id);
        }
      }
    }

    /// <summary>
    /// Plays the sound once at every point the event resolves to. The coroutine then ends after one
    /// frame.
    /// </summary>
    IEnumerator DoSoundEvent(SoundEvent soundEvent) {
      List<Transform> worldSpawnPoints = GetPoints(soundEvent.spawnSoundPoint);
      foreach (Transform spawnPoint in worldSpawnPoints) {
        AR_AudioManager.Instance.PlaySound(soundEvent.soundBundleKey.InnerKey, spawnPoint);
      }
      yield return 0;
    }

    /// <summary>
    /// Spawns the effect's particles in one of three ways. They can travel from spawn points to end
    /// points, stay where they spawned, or follow their spawn points. Each way cleans up its
    /// particles when its time runs out or the move ends.
    /// </summary>
    IEnumerator DoSingleEffectEvent(EffectEvent particleEvent) {
      switch (particleEvent.moveType) {
        case MoveType.MoveToEndPoint: // for moving objects, handled via InMoveToEndPoint
          float timer = 0;
          List<Transform> spawnPoints = GetPoints(particleEvent.spawnEffectPoint);
          List<Transform> endPoints = GetPoints(particleEvent.endEffectPoint);

          List<TransformLerper> particleLerpers = new List<TransformLerper>();

          // One particle is made for every spawn and end point pair. For example, 2 spawn points
          // and 3 end points give 6 particles. A null point or a missing asset stops the whole
          // coroutine.
          foreach (Transform spawnPoint in spawnPoints) {
            if (spawnPoint == null) {
              yield break;
            }

            foreach (Transform endPoint in endPoints) {
              if (endPoint == null) {
                yield break;
              }

              GameObject particle = BundleManager.Instance.GetSingleAsset<GameObject>(particleEvent.particleBundleKey);
              if (particle == null) {
                yield break;
              }

              // The particle is placed while inactive and switched on after, so it starts at the
              // spawn point's position and rotation.
              particle.SetActive(false);
              particle.transform.position = spawnPoint.position;
              particle.transform.rotation = spawnPoint.rotation;

              // Each lerper keeps the spawn position as it was at this moment, but follows the end
              // point as it moves.
              particleLerpers.Add(new TransformLerper(particle.transform, spawnPoint, endPoint));
              particle.SetActive(true);
            }
          }

          // The timer advances before the lerp, so the final step passes a fraction of 1 or a
          // little above it.
          while (timer < particleEvent.moveTime) {
            timer += Time.deltaTime;
            foreach (TransformLerper lerper in particleLerpers) {
              lerper.Lerp(timer / particleEvent.moveTime, particleEvent, particleEvent.spawnEffectPoint.offset, particleEvent.endEffectPoint.offset);
            }
            yield return 0;
          }

          // Put stuff to be done on endTime for InMove events here (e.g. DestroyGameObject())
          foreach (TransformLerper lerper in particleLerpers) {
            // Travelling particles are destroyed as soon as their flight ends, not when the move
            // ends.
            lerper.DestroyMovingTransform();
          }

          break;

        // Places each particle at the spawn point's offset in that point's local space, then
        // detaches it so it stays fixed in the world.
        case MoveType.StayInWorldSpace:

          List<Transform> worldSpawnPoints = GetPoints(particleEvent.spawnEffectPoint);

          List<GameObject> worldParticles = new List<GameObject>();

          foreach (Transform spawnPoint in worldSpawnPoints) {
            // Null spawn points are skipped here, while a missing asset still ends the coroutine.
            if (spawnPoint == null) continue;

            GameObject worldParticle = BundleManager.Instance.GetSingleAsset<GameObject>(particleEvent.particleBundleKey);
            if (worldParticle == null) {
              yield break;
            }

            worldParticles.Add(worldParticle);
            worldParticle.SetActive(false);
            // Parenting first makes the offset relative to the spawn point's position and
            // rotation.
            worldParticle.transform.parent = spawnPoint.transform;
            worldParticle.transform.localPosition = Vector3.zero;
            worldParticle.transform.localRotation = Quaternion.identity;
            worldParticle.transform.localPosition += particleEvent.spawnEffectPoint.offset;
            // Detaching keeps the world position, so the particle no longer moves with the
            // combatant.
            worldParticle.transform.parent = null;

            worldParticle.SetActive(true);
          }

          while (!ended) {
            // With durationOverride set, particles are destroyed early once the clock passes the
            // event time plus duration. For example, with time 0.4 and duration 1, that happens
            // after 1.4 s.
            if (particleEvent.durationOverride && currentTime > particleEvent.duration + particleEvent.Time) {
              foreach (GameObject particleObject in worldParticles) {
                FindAndFinishParticles(particleObject);
              }
            }

            yield return 0;
          }

          // Any particles still present when the move ends are destroyed here.
          foreach (GameObject worldPar in worldParticles) {
            FindAndFinishParticles(worldPar);
          }

          break;

        // Like StayInWorldSpace, but the particles stay parented, so they move with their spawn
        // point until they are destroyed.
        case MoveType.FollowSpawnPoint:

          List<Transform> followSpawnPoints = GetPoints(particleEvent.spawnEffectPoint);

          List<GameObject> followParticles = new List<GameObject>();

          foreach (Transform spawnPoint in followSpawnPoints) {
            if (spawnPoint == null) continue;

            GameObject followParticle = BundleManager.Instance.GetSingleAsset<GameObject>(particleEvent.particleBundleKey);
            if (followParticle == null) {
              yield break;
            }

            followParticles.Add(followParticle);
            followParticle.SetActive(false);
            followParticle.transform.parent = spawnPoint.transform;
            followParticle.transform.localPosition = Vector3.zero;
            followParticle.transform.localRotation = Quaternion.identity;
            followParticle.transform.localPosition += particleEvent.spawnEffectPoint.offset;

            followParticle.SetActive(true);
          }

          // Destroyed objects compare equal to null in Unity, so later calls to
          // FindAndFinishParticles on them return at once.
          while (!ended) {
            if (particleEvent.durationOverride && currentTime > particleEvent.duration + particleEvent.Time) {
              foreach (GameObject particleObject in followParticles) {
                FindAndFinishParticles(particleObject);
              }
            }

            yield return 0;
          }

          foreach (GameObject particleObject in followParticles) {
            FindAndFinishParticles(particleObject);
          }

          break;
      }
    }

    /// <summary>
    /// Sets equipment visibility on the avatar's NPCEquipmentHolder, if one is present on the
    /// characterAnim object.
    /// </summary>
    void DoObjectEvent(ObjectEvent objectEvent) {
      NPCEquipmentHolder equipmentHolder = combatants.Self.Avatar.characterAnim.GetComponent<NPCEquipmentHolder>();
      if (equipmentHolder != null) {
        equipmentHolder.SetActiveFromValues(objectEvent.equipmentValues);
      }
    }

    /// <summary>
    /// Adds a shake built from the event's values to the battle room camera, or logs an error and
    /// does nothing if there is no camera.
    /// </summary>
    void DoCameraShakeEvent(CameraShakeEvent cameraShakeEvent) {
      if (Singleton<BattleRoomLogic>.Instance.battleRoomCamera == null) {
        Debug.LogError("No Battle Room Camera found. Not shaking.");
        return;
      }

      Singleton<BattleRoomLogic>.Instance.battleRoomCamera.AddShake(new CameraShakeDetails(cameraShakeEvent.shake, cameraShakeEvent.shakeAmount, cameraShakeEvent.decreaseFactor));
    }

    /// <summary>
    /// Plays a footstep sound at every point the event resolves to.
    /// </summary>
    void DoFootStepEvent(FootstepEvent footstepEvent) {
      List<Transform> worldSpawnPoints = GetPoints(footstepEvent.spawnSoundPoint);
      foreach (Transform spawnPoint in worldSpawnPoints) {
        AR_AudioManager.Instance.PlayFootStepSound(spawnPoint, string.Empty);
      }
    }

    /// <summary>
    /// Resolves an effect point to transforms. It picks combatants by the parent setting, drops
    /// those not alive in the snapshot, then takes the chosen bind point from each one. World
    /// returns an empty list, so world-anchored events produce nothing here. An unknown parent or
    /// avatar bind point throws.
    /// </summary>
    List<Transform> GetPoints(EffectPoint effectPoint) {
      List<Transform> trans = new List<Transform>();
      List<CombatantViewController> combatantList = new List<CombatantViewController>();

      switch (effectPoint.parent) {
        case (PointParent.Self):
          combatantList = CopySelf();
          break;
        case (PointParent.SelfParty):
          combatantList = CopySelfParty();
          break;
        case (PointParent.AllSelfPartyExceptSelf):
          combatantList = CopyAllSelfPartyExceptSelf();
          break;
        case (PointParent.Other):
          combatantList = CopyOther();
          break;
        case (PointParent.OtherParty):
          combatantList = CopyOtherParty();
          break;
        case (PointParent.AllOtherPartyExceptOther):
          combatantList = CopyAllOtherPartyExceptOther();
          break;
        case (PointParent.AllCombatants):
          combatantList = CopyAllCombatants();
          break;
        case (PointParent.AllCombatantsExceptSelf):
          combatantList = CopyAllCombatantsExceptSelf();
          break;
        case (PointParent.World):
          //do nothing
          break;
        default:
          throw new NotImplementedException();
      }

      if (effectPoint.parent != PointParent.World) {
        // Checks against the snapshot taken at Play, not each combatant's current state.
        foreach (CombatantViewController combatant in combatantList) {
          //dont try and get points on combatants who died this poor sods already gone just children
          if (!combatantAliveStates.ContainsKey(combatant) || !combatantAliveStates[combatant]) {
            continue;
          }
          switch (effectPoint.avatarBindPoint) {
            case (AvatarBindPoint.Head):
              trans.Add(combatant.Avatar.bindPoints.Head);
              break;
            case (AvatarBindPoint.Centre):
              trans.Add(combatant.Avatar.bindPoints.Centre);
              break;
            case (AvatarBindPoint.Weapon):
              // Weapon and Offhand use weaponBindPoint to pick one of five slots. An unmatched
              // slot adds nothing for that combatant.
              switch (effectPoint.weaponBindPoint) {
                case (WeaponBindPoint.W_BP_01):
                  trans.Add(combatant.Avatar.bindPoints.Weapon.W_BP_01);
                  break;
                case (WeaponBindPoint.W_BP_02):
                  trans.Add(combatant.Avatar.bindPoints.Weapon.W_BP_02);
                  break;
                case (WeaponBindPoint.W_BP_03):
                  trans.Add(combatant.Avatar.bindPoints.Weapon.W_BP_03);
                  break;
                case (WeaponBindPoint.W_BP_04):
                  trans.Add(combatant.Avatar.bindPoints.Weapon.W_BP_04);
                  break;
                case (WeaponBindPoint.W_BP_05):
                  trans.Add(combatant.Avatar.bindPoints.Weapon.W_BP_05);
                  break;
              }
              break;
            case (AvatarBindPoint.Offhand):
              switch (effectPoint.weaponBindPoint) {
                case (WeaponBindPoint.W_BP_01):
                  trans.Add(combatant.Avatar.bindPoints.Offhand.W_BP_01);
                  break;
                case (WeaponBindPoint.W_BP_02):
                  trans.Add(combatant.Avatar.bindPoints.Offhand.W_BP_02);
                  break;
                case (WeaponBindPoint.W_BP_03):
                  trans.Add(combatant.Avatar.bindPoints.Offhand.W_BP_03);
                  break;
                case (WeaponBindPoint.W_BP_04):
                  trans.Add(combatant.Avatar.bindPoints.Offhand.W_BP_04);
                  break;
                case (WeaponBindPoint.W_BP_05):
                  trans.Add(combatant.Avatar.bindPoints.Offhand.W_BP_05);
                  break;
              }
              break;
            case (AvatarBindPoint.Alt_BP_A):
              trans.Add(combatant.Avatar.bindPoints.Alt_BP_A);
              break;
            case (AvatarBindPoint.Alt_BP_B):
              trans.Add(combatant.Avatar.bindPoints.Alt_BP_B);
              break;
            case (AvatarBindPoint.Alt_BP_C):
              trans.Add(combatant.Avatar.bindPoints.Alt_BP_C);
              break;
            case (AvatarBindPoint.BeneathSlot):
              trans.Add(combatant.Avatar.bindPoints.BeneathSlot);
              break;
            // Reached only by a bind point value not listed above.
            default:
              throw new NotImplementedException();
          }
        }
      }

      return trans;
    }

    /// <summary>
    /// Destroys the particle object. Null and already destroyed objects are ignored, so repeated
    /// calls do nothing.
    /// </summary>
    void FindAndFinishParticles(GameObject particleObject) {
      if (particleObject == null) {
        return;
      }
      GameObject.Destroy(particleObject);
    }

    #region List Generators
    /// <summary>
    /// Each generator returns a new list, so the Remove calls below never change the combatants'
    /// own collections.
    /// </summary>
    List<CombatantViewController> CopySelf() {
      List<CombatantViewController> list = new List<CombatantViewController>() { combatants.Self };
      return list;
    }

    List<CombatantViewController> CopySelfParty() {

      List<CombatantViewController> list = new List<CombatantViewController>(combatants.SelfParty);
      return list;
    }

    List<CombatantViewController> CopyAllSelfPartyExceptSelf() {
      List<CombatantViewController> list = CopySelfParty();
      // List.Remove drops only the first match and does nothing if Self is absent.
      list.Remove(combatants.Self);
      return list;
    }

    List<CombatantViewController> CopyOther() {
      return new List<CombatantViewController>() { combatants.Other };
    }

    List<CombatantViewController> CopyOtherParty() {
      return new List<CombatantViewController>(combatants.OtherParty);
    }

    List<CombatantViewController> CopyAllOtherPartyExceptOther() {
      List<CombatantViewController> list = CopyOtherParty();
      list.Remove(combatants.Other);
      return list;
    }

    /// <summary>
    /// Self's party followed by Other's party. A combatant listed in both parties appears twice.
    /// </summary>
    List<CombatantViewController> CopyAllCombatants() {
      List<CombatantViewController> list = CopySelfParty();
      list.AddRange(combatants.OtherParty);
      return list;
    }

    List<CombatantViewController> CopyAllCombatantsExceptSelf() {
      List<CombatantViewController> list = CopyAllCombatants();
      list.Remove(combatants.Self);
      return list;
    }

    #endregion

  }

  /// <summary>
  /// Moves one particle transform from a fixed start toward a live end transform, shaped by an
  /// effect event's curves, and turns it to face slightly ahead along the path.
  /// </summary>
  public class TransformLerper {

    Transform _movingTransform;
    Vector3 _startPosition;
    Transform _endTransform;

    public TransformLerper(Transform movingTransform, Transform startTransform, Transform endTransform) {
      _movingTransform = movingTransform;
      // Only the start position is copied, so later movement of the spawn point has no effect,
      // while the end is re-read on every Lerp.
      _startPosition = startTransform.position;

      _endTransform = endTransform;
    }

    /// <summary>
    /// Takes completion as a 0 to 1 fraction of the flight. It positions the transform by
    /// moveCurve, then adds the X and Y curve offsets.
    /// </summary>
    public void Lerp(float completion, EffectEvent particleEvent, Vector3 spawnOffset, Vector3 endOffset) {

      float moveCompletion = particleEvent.moveCurve.Evaluate(completion);
      float xOffsetCompletion = particleEvent.moveCurveX.Evaluate(completion);
      float yOffsetCompletion = particleEvent.moveCurveY.Evaluate(completion);

      _movingTransform.position = Vector3.Lerp(_startPosition + spawnOffset, _endTransform.position + endOffset, moveCompletion);
      // The Y offset is added in world space, while the X offset is added in local space.
      _movingTransform.SetYPos(_movingTransform.position.y + yOffsetCompletion);
      _movingTransform.SetXPosLocal(_movingTransform.localPosition.x + xOffsetCompletion);

      // The aim point samples the curves 0.05 further along, for example at 0.55 when completion
      // is 0.5, without the spawn or end offsets.
      Vector3 toLookAt = new Vector3();
      //get the currentAndFutureCompletion
      float currentAndFutureCompletion = particleEvent.moveCurve.Evaluate(completion + 0.05f);
      float xCurrentAndFutureCompletion = particleEvent.moveCurveX.Evaluate(completion + 0.05f);
      float yCurrentAndFutureCompletion = particleEvent.moveCurveY.Evaluate(completion + 0.05f);

      toLookAt = Vector3.Lerp(_startPosition, _endTransform.position, currentAndFutureCompletion);
      toLookAt.y += yCurrentAndFutureCompletion;
      toLookAt.x += xCurrentAndFutureCompletion;

      _movingTransform.LookAt(toLookAt);
    }

    /// <summary>
    /// Destroys the whole GameObject that carries the moving transform.
    /// </summary>
    public void DestroyMovingTransform() {
      UnityEngine.Object.Destroy(_movingTransform.gameObject);
    }
  }

  
}
