/*
 * Drives the Racing Pit air pump each frame from the pump prop's state: while the pump is on, it
 * raises the selected ship's gauge needle, and when the pump is switched off it checks whether
 * that needle stopped inside the target band. A successful stop sets the ship's quest fuel
 * variable and moves the quest-manager prop to a "done" state. Switch position, ship presence and
 * quest state are read from cached prop XML through PropManager, and changes are sent back through
 * QuestManager events and CommandManager. Animator bools, leak particles and the hose and pump
 * sounds are all set again on every Update. The sound helpers skip calls that would repeat the
 * current state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuestSystem;

/// <summary>
/// thus script controls the air pump in the Racing Pit which can be used to pump up the hot air balloons so the player can choose which brother wins
/// </summary>
public class AirPumpScript : MonoBehaviour {
    private const string SuccessSound = "SND_Scene_NML-RacingPit_AirPump-Bing";
    private const string FailureSound = "SND_Scene_NML-RacingPit_AirPump-Fail";
    private const string HoseSound = "SND_Scene_NML-RacingPit_AirPump-Hose";
    private const string AirReleaseSound = "SND_Scene_NML-RacingPit_AirPump-AirRelease";
    private const string PumpIdleSound = "SND_Scene_NML-RacingPit_AirPump-Idle";

    /// <summary>
    /// Tracks which pump sound is active, so PlayPumpSound can skip calls that repeat the current
    /// one.
    /// </summary>
    private enum PumpSoundState { None, Pump, AirRelease }

    public enum brother { Julian, Edmund }
    /// <summary>
    /// Mapped from the switch prop's state strings in GetAirPumpSetting; the two Transitioning
    /// values each cover the "E" and "J" variants.
    /// </summary>
    public enum airPumpSetting { Julian, Edmund, JulianOff, EdmundOff, TransitioningOn, TransitioningOff }
    [SerializeField] Transform needleEdmund;
    [SerializeField] Transform needleJulian;
    /// <summary>
    /// Pressure added per second while pumping. From startPressure it takes about 1.365 / 5.25 ≈
    /// 0.26 s to reach targetPressureMin.
    /// </summary>
    float airflowSpeed = 5.25f;
    float julianAirPressure = -1.126319f;
    float edmundAirPressure = -1.126319f;
    /// <summary>
    /// The pressure values double as the needles' local y positions, so resetting pressure also
    /// moves a needle back to this height.
    /// </summary>
    float startPressure = -1.126319f;
    /// <summary>
    /// Live gauge readings. MoveNeedle raises them, ResetNeedle restores them, and the off branch
    /// of Update tests them.
    /// </summary>
    float currentJulianPressure = -1.126319f;
    float currentEdmundPressure = -1.126319f;
    /// <summary>
    /// Target band for a successful stop: 0.9324255 − 0.2386125 ≈ 0.694 wide, which is about 0.13 s
    /// of pumping, or roughly 8 frames at 60 fps.
    /// </summary>
    float targetPressureMin = 0.2386125f;
    float targetPressureMax = 0.9324255f;
    /// <summary>
    /// When a reading reaches this value, MoveNeedle wraps it back to startPressure; a full sweep
    /// from the start takes about 2.763 / 5.25 ≈ 0.53 s.
    /// </summary>
    float maxPressure = 1.636671f;
    /// <summary>
    /// The stateMachine state compared against in Update; any state other than onState counts as
    /// the pump being off.
    /// </summary>
    string onState = "On";
    string offState = "Default";
    [SerializeField] ParticleSystem airLeakParticles;
    [SerializeField] ParticleSystem juliansAirLeakParticles;
    [SerializeField] ParticleSystem edmundsAirLeakParticles;
    [SerializeField] Animator juliansAirPipeAnimator;
    [SerializeField] Animator edmundsAirPipeAnimator;
    /// <summary>
    /// Quest variable names on the quest keyed by questKey; IsShipFueled treats a value of "1" as
    /// fueled.
    /// </summary>
    string edmundQuestFuelVariable = "EdmundFuel";
    string julianQuestFuelVariable = "JulianFuel";
    string questKey = "MQ22b_TeamEdmund";
    /// <summary>
    /// Cache paths looked up through PropManager each time a reading is needed; a prop missing from
    /// the cache gives the default result of each query method.
    /// </summary>
    string airPumpSwitchPropPath = "NML_RacingPit.PRP_AirPipeSwitch";
    string juliansShipPropPath = "NML_RacingPit.PRP_JuliansRacer";
    string edmundsShipPropPath = "NML_RacingPit.PRP_EdmundsRacer";
    string questManagerPropPath = "NML_RacingPit.MQ22b_QuestManager";
    /// <summary>
    /// Target states for the quest-manager prop. "Done" is used when the other ship has not
    /// finished yet, and "DoneSuccess" when the other ship already has.
    /// </summary>
    string questManagerEdmundDoneState = "MQ22b_T02_PumpBalloons_EdmundDone";
    string questManagerJulianDoneState = "MQ22b_T02_PumpBalloons_JulianDone";
    string questManagerJulianDoneSuccessState = "MQ22b_T02_PumpBalloons_JulianDoneSuccess";
    string questManagerEdmundDoneSuccessState = "MQ22b_T02_PumpBalloons_EdmundDoneSuccess";
    /// <summary>
    /// Set on the first off-frame after a stop inside the band. The next off-frame takes the else
    /// branch, which clears it again and resets the needle, so the quest state change runs once per
    /// successful stop.
    /// </summary>
    bool julianPumpedUp = false;
    bool edmundPumpedUp = false;
    /// <summary>
    /// True after any frame in the on state. It stays true through the first off-frame, so the stop
    /// sounds started in that frame pass the check in PlayPumpStoppedSound; it is cleared at the
    /// end of that frame.
    /// </summary>
    bool airPumpTurnedOn = false;

    [SerializeField] private Transform audioPoint;
    [SerializeField] private Transform julianHoseAudioPoint;
    [SerializeField] private Transform edmundHoseAudioPoint;
    private PumpSoundState currentPumpSoundState = PumpSoundState.None;
    /// <summary>
    /// Last play/stop request per ship's hose, so PlayHoseSound only calls the audio manager when
    /// the request changes; InitialiseAudio adds both keys.
    /// </summary>
    private Dictionary<brother, bool> hoseSoundState = new Dictionary<brother, bool>();

    /// <summary>
    /// Uses the Prop on this object if there is one, otherwise the nearest one up the hierarchy.
    /// </summary>
    public Prop prop
    {
        get
        {
            Prop prop = gameObject.GetComponent<Prop>();
            if (!prop)
                prop = NGUITools.FindInParents<Prop>(transform);

            return prop;
        }
    }

    /// <summary>
    /// Searched up the hierarchy on every access, which means once or more each Update.
    /// </summary>
    PropStateMachine stateMachine
    {
        get
        {
            return NGUITools.FindInParents<PropStateMachine>(gameObject);
        }
    }

    /// <summary>
    /// Puts both needles at rest and loads the sounds before the first Update, which needs the
    /// hoseSoundState keys.
    /// </summary>
    void Start () {
        ResetNeedle(brother.Edmund);
        ResetNeedle(brother.Julian);
        InitialiseAudio();
    }


    /// <summary>
    /// Handles the pump-on and pump-off cases every frame. The off case is where a stop inside the
    /// target band is judged.
    /// </summary>
    void Update () {
        if (stateMachine.CurrentState.StateName == onState)
        {
            // Pumping into the first ship is possible only while that ship's prop reports it is
            // present.
            if (GetAirPumpSetting() == airPumpSetting.Julian)
            {
                if (IsJuliansShipHere())
                {
                    MoveNeedle(brother.Julian);
                    ResetNeedle(brother.Edmund);
                    // Clears the fuel flag while pumping, so stopping outside the band leaves the
                    // ship unfueled; SetShipFueled only sends an event when the flag actually
                    // changes.
                    SetShipFueled(false, julianQuestFuelVariable);
                    juliansAirPipeAnimator.SetBool("JulianPump", true);
                    edmundsAirPipeAnimator.SetBool("EdmundFin", true);
                    juliansAirPipeAnimator.SetBool("JulianOn", false);
                    juliansAirPipeAnimator.SetBool("JulianFin", false);
                    edmundsAirPipeAnimator.SetBool("EdmundOn", false);
                    edmundsAirPipeAnimator.SetBool("EdmundPump", false);

                    // The hose sound calls repeat every frame, but PlayHoseSound ignores requests
                    // that match the recorded state.
                    PlayHoseSound(brother.Julian);
                    PlayHoseSound(brother.Edmund, false);
                    PlayPumpSound(PumpSoundState.Pump);

                    juliansAirLeakParticles.gameObject.SetActive(false);
                    juliansAirLeakParticles.Stop();
                    edmundsAirLeakParticles.gameObject.SetActive(false);
                    edmundsAirLeakParticles.Stop();
                }
                else
                {
                    // Ship absent: the pipes go idle and this ship's leak particles play, so the
                    // air is shown escaping instead of being pumped.
                    juliansAirPipeAnimator.SetBool("JulianPump", false);
                    edmundsAirPipeAnimator.SetBool("EdmundFin", false);
                    juliansAirPipeAnimator.SetBool("JulianOn", false);
                    juliansAirPipeAnimator.SetBool("JulianFin", false);
                    edmundsAirPipeAnimator.SetBool("EdmundOn", false);
                    edmundsAirPipeAnimator.SetBool("EdmundPump", false);

                    if (!juliansAirLeakParticles.gameObject.activeSelf)
                        juliansAirLeakParticles.gameObject.SetActive(true);
                    if (!juliansAirLeakParticles.isPlaying)
                        juliansAirLeakParticles.Play();
                }
                // The shared leak effect is only for the pump being on with no ship selected, so
                // it is turned off in both ship branches.
                if (airLeakParticles.gameObject.activeSelf)
                    airLeakParticles.gameObject.SetActive(false);
                if (airLeakParticles.isPlaying)
                        airLeakParticles.Stop();
            }
            else if (GetAirPumpSetting () == airPumpSetting.Edmund)
            {
                if (IsEdmundsShipHere())
                {
                    MoveNeedle(brother.Edmund);
                    ResetNeedle(brother.Julian);
                    SetShipFueled(false, edmundQuestFuelVariable);
                    edmundsAirPipeAnimator.SetBool("EdmundPump", true);
                    juliansAirPipeAnimator.SetBool("JulianFin", true);
                    juliansAirPipeAnimator.SetBool("JulianOn", false);
                    juliansAirPipeAnimator.SetBool("JulianPump", false);
                    edmundsAirPipeAnimator.SetBool("EdmundFin", false);
                    edmundsAirPipeAnimator.SetBool("EdmundOn", false);

                    PlayHoseSound(brother.Edmund);
                    PlayHoseSound(brother.Julian, false);
                    PlayPumpSound(PumpSoundState.Pump);

                    juliansAirLeakParticles.gameObject.SetActive(false);
                    juliansAirLeakParticles.Stop();
                    edmundsAirLeakParticles.gameObject.SetActive(false);
                    edmundsAirLeakParticles.Stop();
                }
                else
                {
                    edmundsAirPipeAnimator.SetBool("EdmundPump", false);
                    juliansAirPipeAnimator.SetBool("JulianFin", false);
                    juliansAirPipeAnimator.SetBool("JulianOn", false);
                    juliansAirPipeAnimator.SetBool("JulianPump", false);
                    edmundsAirPipeAnimator.SetBool("EdmundFin", false);
                    edmundsAirPipeAnimator.SetBool("EdmundOn", false);

                    if (!edmundsAirLeakParticles.gameObject.activeSelf)
                        edmundsAirLeakParticles.gameObject.SetActive(true);
                    if (!edmundsAirLeakParticles.isPlaying)
                        edmundsAirLeakParticles.Play();
                }
                if (airLeakParticles.gameObject.activeSelf)
                    airLeakParticles.gameObject.SetActive(false);
                if (airLeakParticles.isPlaying)
                        airLeakParticles.Stop();
            }
            else if (GetAirPumpSetting() != airPumpSetting.TransitioningOn)
            {
                juliansAirPipeAnimator.SetBool("JulianFin", true);
                edmundsAirPipeAnimator.SetBool("EdmundFin", true);
                edmundsAirPipeAnimator.SetBool("EdmundPump", false);
                juliansAirPipeAnimator.SetBool("JulianOn", false);
                juliansAirPipeAnimator.SetBool("JulianPump", false);
                edmundsAirPipeAnimator.SetBool("EdmundOn", false);

                PlayHoseSound(brother.Edmund, false);
                PlayHoseSound(brother.Julian, false);
                PlayPumpSound(PumpSoundState.AirRelease);

                // Any setting other than EdmundOff, including TransitioningOff, resets the first
                // ship's needle.
                if(GetAirPumpSetting() == airPumpSetting.EdmundOff)
                    ResetNeedle(brother.Edmund);
                else
                    ResetNeedle(brother.Julian);

                if (!airLeakParticles.gameObject.activeSelf)
                    airLeakParticles.gameObject.SetActive(true);
                if (!airLeakParticles.isPlaying)
                    airLeakParticles.Play();

                juliansAirLeakParticles.gameObject.SetActive(false);
                juliansAirLeakParticles.Stop();
                edmundsAirLeakParticles.gameObject.SetActive(false);
                edmundsAirLeakParticles.Stop();
            }
            airPumpTurnedOn = true;
        }
        else
        {
            // Pump off: all pipe and sound effects stop, then each ship's needle reading is
            // judged.
            juliansAirPipeAnimator.SetBool("JulianFin", true);
            edmundsAirPipeAnimator.SetBool("EdmundFin", true);
            edmundsAirPipeAnimator.SetBool("EdmundPump", false);
            juliansAirPipeAnimator.SetBool("JulianOn", false);
            juliansAirPipeAnimator.SetBool("JulianPump", false);
            edmundsAirPipeAnimator.SetBool("EdmundOn", false);

            PlayHoseSound(brother.Edmund, false);
            PlayHoseSound(brother.Julian, false);
            PlayPumpSound(PumpSoundState.None);

            airLeakParticles.gameObject.SetActive(false);
            airLeakParticles.Stop();
            juliansAirLeakParticles.gameObject.SetActive(false);
            juliansAirLeakParticles.Stop();
            edmundsAirLeakParticles.gameObject.SetActive(false);
            edmundsAirLeakParticles.Stop();

            // Success needs a reading inside the band, the ship present, and no success already
            // recorded on the previous frame. For example, 0.5 passes, but a reading that wrapped
            // back to −1.126319 fails.
            if (!julianPumpedUp && IsPressureAtTargetLevel(currentJulianPressure) && IsJuliansShipHere())
            {
                SetShipFueled(true, julianQuestFuelVariable);
                // The success sound is only requested when the switch still points at this ship;
                // PlayPumpStoppedSound then plays it only on the frame the pump turned off.
                if(GetAirPumpSetting() == airPumpSetting.Julian)
                    StartCoroutine(PlayPumpStoppedSound(true));
                julianPumpedUp = true;

                // Example: from "MQ22b_T02_PumpBalloons" the first finished ship moves to its Done
                // state; if the other ship's Done state is already set, this one moves to
                // DoneSuccess. Any other state is left as it is.
                switch (GetQuestManagerState())
                {
                    case ("MQ22b_T02_PumpBalloons"):
                        {
                            ChangeQuestManagerState(questManagerJulianDoneState);
                            break;
                        }
                    case ("MQ22b_T02_PumpBalloons_EdmundDone"):
                        {
                            ChangeQuestManagerState(questManagerJulianDoneSuccessState);
                            break;
                        }
                    default:
                        break;
                }
            }
            else
            {
                // Runs on every other off-frame, so needles rest at the start once the pump is
                // off.
                ResetNeedle(brother.Julian);
                // Failure sound for stopping outside the band while the switch points at a present
                // ship; on later off-frames airPumpTurnedOn is already false, so it stays silent.
                if (GetAirPumpSetting() == airPumpSetting.Julian && IsJuliansShipHere() && !IsPressureAtTargetLevel(currentJulianPressure))
                    StartCoroutine(PlayPumpStoppedSound());

                julianPumpedUp = false;
            }
            // Same evaluation as above, with Edmund's reading, ship and quest states.
            if (!edmundPumpedUp && IsPressureAtTargetLevel(currentEdmundPressure) && IsEdmundsShipHere())
            {
                SetShipFueled(true, edmundQuestFuelVariable);
                if (GetAirPumpSetting() == airPumpSetting.Edmund)
                    StartCoroutine(PlayPumpStoppedSound(true));
                edmundPumpedUp = true;

                switch (GetQuestManagerState())
                {
                    case ("MQ22b_T02_PumpBalloons"):
                        {
                            ChangeQuestManagerState(questManagerEdmundDoneState);
                            break;
                        }
                    case ("MQ22b_T02_PumpBalloons_JulianDone"):
                        {
                            ChangeQuestManagerState(questManagerEdmundDoneSuccessState);
                            break;
                        }
                    default:
                        break;
                }
            }
            else
            {
                ResetNeedle(brother.Edmund);
                if (GetAirPumpSetting() == airPumpSetting.Edmund && IsEdmundsShipHere() && !IsPressureAtTargetLevel(currentEdmundPressure))
                    StartCoroutine(PlayPumpStoppedSound());

                edmundPumpedUp = false;
            }
            // Cleared last so the coroutines started in this first off-frame still saw the pump as
            // on.
            airPumpTurnedOn = false;
        }
    }


    /// <summary>
    /// resets a needle back to minimum
    /// </summary>
    public void ResetNeedle(brother whichBrother)
    {
        // Restores the stored pressure and the needle's y to startPressure, leaving x and z
        // unchanged.
        Transform needleTransform = null;
        if (whichBrother == brother.Julian)
        {
            needleTransform = needleJulian;
            currentJulianPressure = startPressure;
        }
        else
        {
            needleTransform = needleEdmund;
            currentEdmundPressure = startPressure;
        }
        Vector3 newPosition = needleTransform.transform.localPosition;
        newPosition.y = startPressure;
        needleTransform.transform.localPosition = newPosition;
    }


    /// <summary>
    /// moves a needle according to the amount of air being pumped in
    /// </summary>
    public void MoveNeedle (brother whichBrother)
    {
        // Each call adds airflowSpeed × deltaTime. At 60 fps that is about 0.0875 per frame, so
        // the band is crossed in about 8 frames.
        if (whichBrother == brother.Julian)
        {
            Vector3 newPosition = needleJulian.transform.localPosition;
            if (currentJulianPressure < maxPressure)
            {
                currentJulianPressure += (airflowSpeed * Time.deltaTime);
            }
            else
            {
                // Once the reading reaches maxPressure it wraps to the start instead of clamping,
                // so pumping too long starts the climb again.
                currentJulianPressure = startPressure;
            }
            newPosition.y = currentJulianPressure;
            needleJulian.transform.localPosition = newPosition;
        }
        else
        {
            Vector3 newPosition = needleEdmund.transform.localPosition;
            if (currentEdmundPressure < maxPressure)
            {
                currentEdmundPressure += (airflowSpeed * Time.deltaTime);
            }
            else
            {
                currentEdmundPressure = startPressure;
            }
            newPosition.y = currentEdmundPressure;
            needleEdmund.transform.localPosition = newPosition;
        }
    }


    /// <summary>
    /// sets a ship as either fueled or not fueled
    /// </summary>
    public void SetShipFueled (bool setFueled, string questFuelVariable)
    {
        // Adds +1 to set or −1 to clear, and only when the flag differs from the wanted value, so
        // repeated calls every frame send no extra events.
        bool shipFueled = IsShipFueled(questFuelVariable);
        if (setFueled != shipFueled)
        {
            QuestEvent questEvent = new QuestEvent("AddToQuestVar", questFuelVariable);
            questEvent.Path = questFuelVariable;
            questEvent.parameters["amount"] = setFueled ? 1 : -1;
            QuestManager.Instance.ProcessEvent(questEvent);
        }

    }


    /// <summary>
    /// returns whether a ship is fueled
    /// </summary>
    public bool IsShipFueled(string questFuelVariable)
    {
        // A missing quest or variable, or any value other than "1", counts as not fueled.
        bool shipFueled = false;
        Quest fuelQuest = QuestManager.Instance.GetQuest(questKey);
        if (fuelQuest != null && fuelQuest.Variables.ContainsKey(questFuelVariable))
        {
            string fuelValue = fuelQuest.Variables[questFuelVariable];
            if (fuelValue.Equals("1"))
            {
                shipFueled = true;
            }
        }
        return shipFueled;
    }


    /// <summary>
    /// returns what what state the quest manager is in (Useful for when players cheat the position of the pressure gague, rather than just putting the power switch on position)
    /// </summary>
    public string GetQuestManagerState()
    {
        // Returns an empty string when the prop is not cached, which matches no case in Update's
        // switches.
        XMLNode questManagerProp = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(questManagerPropPath);
        if (questManagerProp != null)
            return questManagerProp.GetString("state");

        return string.Empty;
    }


    public void ChangeQuestManagerState(string state)
    {
        // Updates go through CommandManager, while reads come from PropManager's cache.
        CommandManager.Instance.ChangePropState(questManagerPropPath, state);
    }


    /// <summary>
    /// returns bool as to whether Julian's ship has arrived in the Pit
    /// </summary>
    public bool IsJuliansShipHere ()
    {
        // Present means a null state, or "default" or "waitingforair" compared case-insensitively;
        // any other state, or a prop missing from the cache, means the ship is absent.
        XMLNode juliansShipProp = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(juliansShipPropPath);
        if (juliansShipProp != null)
        {
            string juliansShipState = juliansShipProp.GetString("state");
            if (juliansShipState == null || juliansShipState.ToLower().Equals("default") || juliansShipState.ToLower().Equals("waitingforair"))
            {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// returns bool as to whether Edmund's ship has arrived in the Pit
    /// </summary>
    public bool IsEdmundsShipHere()
    {
        // Same rules as IsJuliansShipHere, applied to Edmund's racer prop.
        XMLNode edmundsShipProp = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(edmundsShipPropPath);
        if (edmundsShipProp != null)
        {
            string edmundsShipState = edmundsShipProp.GetString("state");
            if (edmundsShipState == null || edmundsShipState.ToLower().Equals("default") || edmundsShipState.ToLower().Equals("waitingforair"))
            {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// returns which ship the pump is currently left in place for
    /// </summary>
    public airPumpSetting GetAirPumpSetting ()
    {
        XMLNode airPumpSwitchProp = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(airPumpSwitchPropPath);
        if (airPumpSwitchProp != null)
        {
            switch (airPumpSwitchProp.GetString("state"))
            {
                case ("Edmund"):
                    return airPumpSetting.Edmund;
                case ("Julian"):
                    return airPumpSetting.Julian;
                case ("JulianOff"):
                    return airPumpSetting.JulianOff;
                case ("EdmundOff"):
                    return airPumpSetting.EdmundOff;
                case ("ETransitionOff"):
                case ("JTransitionOff"):
                    return airPumpSetting.TransitioningOff;
                case ("ETransitionOn"):
                case ("JTransitionOn"):
                    return airPumpSetting.TransitioningOn;
            }
        }
        // An uncached prop or an unrecognised state falls back to EdmundOff.
        return airPumpSetting.EdmundOff;
    }


    /// <summary>
    /// returns the boolean to say whether the pressure is at the target level for pumping up the balloons
    /// </summary>
    public bool IsPressureAtTargetLevel (float pressure)
    {
        // Both bounds are inclusive.
        return (pressure >= targetPressureMin && pressure <= targetPressureMax);
    }


    /// <summary>
    /// Initialises audio manager sound effects pool.
    /// </summary>
    private void InitialiseAudio()
    {
        // Pools every clip used here before any Play or Stop call refers to it.
        AR_AudioManager.Instance.AddToSoundEffectsPool(SuccessSound, Requests.RequestType.SoundEffectBundleDefault);
        AR_AudioManager.Instance.AddToSoundEffectsPool(FailureSound, Requests.RequestType.SoundEffectBundleDefault);
        AR_AudioManager.Instance.AddToSoundEffectsPool(HoseSound, Requests.RequestType.SoundEffectBundleDefault);
        AR_AudioManager.Instance.AddToSoundEffectsPool(AirReleaseSound, Requests.RequestType.SoundEffectBundleDefault);
        AR_AudioManager.Instance.AddToSoundEffectsPool(PumpIdleSound, Requests.RequestType.SoundEffectBundleDefault);
        // If a transform is not set for playing sounds, use object transform.
        if (audioPoint == null) audioPoint = transform;
        // Both keys must exist before the first PlayHoseSound call, because its indexer reads them
        // without checking.
        hoseSoundState.Add(brother.Julian, false);
        hoseSoundState.Add(brother.Edmund, false);
    }

    /// <summary>
    /// Plays the air pump sound loops of the pump switched off, using a delay to allow for the particle effects to play.
    /// This delay should also be used when playing the "pump balloon" sound so it syncs better with the balloon particle effect.
    /// </summary>
    private IEnumerator PlayPumpStoppedSound(bool success = false)
    {
        // StartCoroutine runs this check at once, within the calling Update, so it reads the flag
        // before the end of that Update clears it.
        if (!airPumpTurnedOn)
            yield break;

        // This short wait runs before the result sound plays.
        yield return new WaitForSeconds(0.1f);
        AR_AudioManager.Instance.PlaySound(success ? SuccessSound : FailureSound, audioPoint);
    }

    /// <summary>
    /// Plays hose sounds for the specified target.
    /// </summary>
    private void PlayHoseSound(brother target, bool play = true)
    {
        // Skips the call when the request matches the last one for this ship.
        if (hoseSoundState[target] == play)
            return;

        Transform targetTransform = null;
        if (target == brother.Julian)
            targetTransform = julianHoseAudioPoint;
        else if (target == brother.Edmund)
            targetTransform = edmundHoseAudioPoint;

        // A play request with no hose transform falls through to the stop call, and the state is
        // still recorded as playing.
        if (play && targetTransform != null)
            AR_AudioManager.Instance.PlaySound(HoseSound, targetTransform);
        else
            AR_AudioManager.Instance.StopSoundOnTransform(HoseSound, targetTransform);

        hoseSoundState[target] = play;
    }

    /// <summary>
    /// Plays the appropriate first and one-off sound for the passed state - 
    /// 1) stops ambient "idle" looping sound for "AirRelease" state
    /// 2) stops "air release" sound for "Pump" state (almost always redundant)
    /// Sound used with the None state plays until finished with a short fade
    /// </summary>
    private void PlayPumpSound(PumpSoundState state)
    {
        // Calls with the current state are ignored, so the sounds start only when the state
        // changes.
        if (currentPumpSoundState == state)
            return;

        switch (state)
        {
            case PumpSoundState.Pump:
                AR_AudioManager.Instance.PlaySound(PumpIdleSound, audioPoint);
                AR_AudioManager.Instance.StopSoundOnTransform(AirReleaseSound, audioPoint);
                break;
            case PumpSoundState.AirRelease:
                AR_AudioManager.Instance.PlaySound(AirReleaseSound, audioPoint);
                AR_AudioManager.Instance.StopSoundOnTransform(PumpIdleSound, audioPoint);
                break;
            case PumpSoundState.None:
                AR_AudioManager.Instance.StopSoundOnTransform(PumpIdleSound, audioPoint);
                // Only the air-release stop is given the extra 0.1 argument.
                AR_AudioManager.Instance.StopSoundOnTransform(AirReleaseSound, audioPoint, 0.1f);
                break;

        }

        // Recorded after the switch, so the next call with the same state returns early.
        currentPumpSoundState = state;
    }
}
