/*
 * Animates three containment tanks (A, B, C) and a console tank from prop states held in XML
 * nodes. Start fetches these nodes by path from PropManager's cache, and Update needs them first.
 * Each frame Update moves every tank's shown level, stored in tankAnimator as level/500, one step
 * toward the target that GetTankLevel derives from its state, setting pipe triggers and pipe prop
 * states as it fills, empties or stops. A Burst state makes SetTankAnimator call SetBroked, which
 * plays the explosion, sets the lever prop to Broked and grants Aether; once the lever reads
 * Broked every level is held at 0.
 */
using UnityEngine;
using System.Collections;

public class TankScript : MonoBehaviour
{
    /// <summary>
    /// Amount of CUR_Aether added to the item manager, and the particle count fired, when SetBroked
    /// runs its burst sequence.
    /// </summary>
    private const int GIVE_AETHER_AMOUNT = 20;

    /// <summary>
    /// Each path serves both as the key for PropManager's cache in Start and as the target of
    /// CommandManager.ChangePropState, so the two uses must name the same prop.
    /// </summary>
    private const string PIPE_A_PATH = "NML_IsleContainment.PRP_PipeA";
    private const string PIPE_B_PATH = "NML_IsleContainment.PRP_PipeB";
    private const string PIPE_C_PATH = "NML_IsleContainment.PRP_PipeC";
    private const string TANK_A_PATH = "NML_IsleContainment.PRP_TankA";
    private const string TANK_B_PATH = "NML_IsleContainment.PRP_TankB";
    private const string TANK_C_PATH = "NML_IsleContainment.PRP_TankC";
    private const string VALVE_A_PATH = "NML_IsleContainment.PRP_TankValve1";
    private const string VALVE_B_PATH = "NML_IsleContainment.PRP_TankValve2";
    private const string VALVE_C_PATH = "NML_IsleContainment.PRP_TankValve3";
    private const string TANK_LEVER_PATH = "NML_IsleContainment.PRP_TankLever";
    private const string CONSOLE_TANK_PATH = "NML_IsleContainment.PRP_ConsoleTank";

    /// <summary>
    /// Strings written to and compared with the pipe props' "state"; SetPipeActivity fires a
    /// trigger only when the stored state differs from these, and the idle value also resets the
    /// valves.
    /// </summary>
    private const string PIPE_FILLING_STATE = "Filling";
    private const string PIPE_EMPTYING_STATE = "Emptying";
    private const string PIPE_IDLE_STATE = "Default";
    /// <summary>
    /// Once the lever prop reads this state, UpdateTankLevel pins every level to 0, SetBroked does
    /// nothing, and FlipLid acts only when called with isStart.
    /// </summary>
    private const string TANK_LEVER_BROKED_STATE = "Broked";

    /// <summary>
    /// tankAnimator trigger names; SetPipeActivity fires FILL when a pipe starts filling, EMPTY
    /// when it starts emptying, and STOPFILL or STOPEMPTY when it stops, depending on the state it
    /// was in.
    /// </summary>
    private const string PIPE_A_FILL_TRIGGER = "Pipe_A_Full";
    private const string PIPE_A_STOPFILL_TRIGGER = "Pipe_A_Empty";
    private const string PIPE_A_EMPTY_TRIGGER = "Pipe_A_R_Full";
    private const string PIPE_A_STOPEMPTY_TRIGGER = "Pipe_A_R_Empty";

    private const string PIPE_B_FILL_TRIGGER = "Pipe_B_Full";
    private const string PIPE_B_STOPFILL_TRIGGER = "Pipe_B_Empty";
    private const string PIPE_B_EMPTY_TRIGGER = "Pipe_B_R_Full";
    private const string PIPE_B_STOPEMPTY_TRIGGER = "Pipe_B_R_Empty";

    private const string PIPE_C_FILL_TRIGGER = "Pipe_C_Full";
    private const string PIPE_C_STOPFILL_TRIGGER = "Pipe_C_Empty";
    private const string PIPE_C_EMPTY_TRIGGER = "Pipe_C_R_Full";
    private const string PIPE_C_STOPEMPTY_TRIGGER = "Pipe_C_R_Empty";

    /// <summary>
    /// tankStateAnimator bool names; tank A uses the parameters ending in 3 and tank C those ending
    /// in 1, matching lid3Animator for A and lid1Animator for C in FlipLid.
    /// </summary>
    private const string TANK_A_NORMAL_TRIGGER = "normal_3_bool";
    private const string TANK_B_NORMAL_TRIGGER = "normal_2_bool";
    private const string TANK_C_NORMAL_TRIGGER = "normal_1_bool";

    private const string TANK_A_BULGE_TRIGGER = "bulge_3_bool";
    private const string TANK_B_BULGE_TRIGGER = "bulge_2_bool";
    private const string TANK_C_BULGE_TRIGGER = "bulge_1_bool";

    private const string TANK_A_DESTROY_TRIGGER = "destroy_3_bool";
    private const string TANK_B_DESTROY_TRIGGER = "destroy_2_bool";
    private const string TANK_C_DESTROY_TRIGGER = "destroy_1_bool";

    private const string FLIP_LID_TRIGGER = "lid";

    /// <summary>
    /// FOGFLOW_SPEED times Time.deltaTime is the level step per frame on the 0 to 500 scale.
    /// FOGFLOW_DELAY is the countdown that HasWaitedForDelay must run down before a shown level may
    /// rise.
    /// </summary>
    private const int FOGFLOW_SPEED = 8;
    private const int FOGFLOW_DELAY = 80;

    [SerializeField]
    private Animator tankAnimator;

    [SerializeField]
    private Animator tankStateAnimator;

    [SerializeField]
    private Animator lid1Animator;
    [SerializeField]
    private Animator lid2Animator;
    [SerializeField]
    private Animator lid3Animator;

    [SerializeField]
    private GameObject tankAExplosion;
    [SerializeField]
    private GameObject tankBExplosion;
    [SerializeField]
    private GameObject tankCExplosion;

    [SerializeField]
    private string explosionSoundGroup;

    [SerializeField]
    private Transform explosionAudioPoint;

    /// <summary>
    /// These nodes are fetched once in Start and read for their "state" on every frame. Most reads
    /// call GetString without a null check, so Start needs each path to resolve.
    /// </summary>
    private XMLNode tankAXML;

    private XMLNode tankBXML;

    private XMLNode tankCXML;

    private XMLNode consoleTankXML;

    private XMLNode leverXML;

    private XMLNode pipeAXML;

    private XMLNode pipeBXML;

    private XMLNode pipeCXML;

    private XMLNode valveAXML;

    private XMLNode valveBXML;

    private XMLNode valveCXML;

    /// <summary>
    /// Per-tank countdown keyed "A", "B", "C" and "Console", holding boxed ints. UpdateTankLevel
    /// resets a tank's entry to FOGFLOW_DELAY whenever its shown level equals its target, and
    /// HasWaitedForDelay casts the entry, so the key must exist.
    /// </summary>
    private Hashtable currentDelays = new Hashtable();

    /// <summary>
    /// Returns the Prop on this object, or else one found by NGUITools.FindInParents; the search is
    /// repeated on every read.
    /// </summary>
    public Prop prop
    {
        get
        {
            Prop component = base.gameObject.GetComponent<Prop>();
            if (!component)
            {
                component = NGUITools.FindInParents<Prop>(base.transform);
            }
            return component;
        }
    }

    /// <summary>
    /// Searched for again on every read, starting from this object and going up through its
    /// parents.
    /// </summary>
    private PropStateMachine stateMachine
    {
        get
        {
            return NGUITools.FindInParents<PropStateMachine>(base.gameObject);
        }
    }

    /// <summary>
    /// Order matters: the nodes must be cached before the console state check and the GetTankLevel
    /// calls use them. Shown levels are then set straight to their targets, so Update finds nothing
    /// to move right after loading.
    /// </summary>
    private void Start()
    {
        this.tankAXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(TankScript.TANK_A_PATH);
        this.tankBXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(TankScript.TANK_B_PATH);
        this.tankCXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(TankScript.TANK_C_PATH);
        this.consoleTankXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(TankScript.CONSOLE_TANK_PATH);
        this.leverXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(TankScript.TANK_LEVER_PATH);
        this.pipeAXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(TankScript.PIPE_A_PATH);
        this.pipeBXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(TankScript.PIPE_B_PATH);
        this.pipeCXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(TankScript.PIPE_C_PATH);
        this.valveAXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(TankScript.VALVE_A_PATH);
        this.valveBXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(TankScript.VALVE_B_PATH);
        this.valveCXML = InteractionSystem.Manager.PropManager.Instance.GetCachedProp(TankScript.VALVE_C_PATH);
        // These four keys are the only ones UpdateTankLevel and HasWaitedForDelay ever look up.
        this.currentDelays.Add("A", TankScript.FOGFLOW_DELAY);
        this.currentDelays.Add("B", TankScript.FOGFLOW_DELAY);
        this.currentDelays.Add("C", TankScript.FOGFLOW_DELAY);
        this.currentDelays.Add("Console", TankScript.FOGFLOW_DELAY);
        // A console tank with no stored state is given "0", which GetTankLevel maps to level 0.
        if (this.consoleTankXML.GetString("state") == null)
        {
            CommandManager.Instance.ChangePropState(TankScript.CONSOLE_TANK_PATH, "0");
        }
        // The animator holds level/500; tank A in state "3" targets 280, stored as 280/500 = 0.56.
        this.tankAnimator.SetFloat("Tank_A", this.GetTankLevel("A") / 500f);
        this.tankAnimator.SetFloat("Tank_B", this.GetTankLevel("B") / 500f);
        this.tankAnimator.SetFloat("Tank_C", this.GetTankLevel("C") / 500f);
        this.tankAnimator.SetFloat("MainTank", this.GetTankLevel("Console") / 500f);
        // For a tank already in Burst, SetTankAnimator also calls SetBroked, which does nothing if
        // the lever already reads Broked.
        this.SetTankAnimator("A");
        this.SetTankAnimator("B");
        this.SetTankAnimator("C");
        // isStart lets the lid flip even though the lever is Broked, so a tank that burst before
        // loading still shows an open lid.
        if (this.GetTankState("A") == "Burst")
        {
            this.FlipLid("A", true);
        }
        if (this.GetTankState("B") == "Burst")
        {
            this.FlipLid("B", true);
        }
        if (this.GetTankState("C") == "Burst")
        {
            this.FlipLid("C", true);
        }
        // Every valve is set to Default on start, so a valve left in WaitingForFog does not carry
        // over.
        CommandManager.Instance.ChangePropState(TankScript.VALVE_A_PATH, TankScript.PIPE_IDLE_STATE);
        CommandManager.Instance.ChangePropState(TankScript.VALVE_B_PATH, TankScript.PIPE_IDLE_STATE);
        CommandManager.Instance.ChangePropState(TankScript.VALVE_C_PATH, TankScript.PIPE_IDLE_STATE);
    }

    /// <summary>
    /// Each tank, the console included, moves one step per frame toward its target level.
    /// </summary>
    private void Update()
    {
        this.UpdateTankLevel("A");
        this.UpdateTankLevel("B");
        this.UpdateTankLevel("C");
        this.UpdateTankLevel("Console");
    }

    /// <summary>
    /// Compares the shown level (animator float times 500) with GetTankLevel's target. Above the
    /// target, the pipe is set to emptying and the level drops. Below it, the pipe is set to
    /// filling and the level rises only after the fill delay runs out. When equal, the delay
    /// resets, the pipe stops, and a WaitingForFog valve goes back to Default.
    /// </summary>
    private void UpdateTankLevel(string tank)
    {
        // A Broked lever overrides all tanks: all four floats are zeroed and the rest of the
        // method is skipped.
        if (this.leverXML.GetString("state") == TankScript.TANK_LEVER_BROKED_STATE)
        {
            this.tankAnimator.SetFloat("Tank_A", 0f);
            this.tankAnimator.SetFloat("Tank_B", 0f);
            this.tankAnimator.SetFloat("Tank_C", 0f);
            this.tankAnimator.SetFloat("MainTank", 0f);
            return;
        }
        // The console uses the MainTank parameter; A, B and C use Tank_A, Tank_B and Tank_C.
        string levelParameter = (!(tank == "Console")) ? ("Tank_" + tank) : "MainTank";
        int tankLevel = this.GetTankLevel(tank);
        // Rounding to two decimals before the cast recovers the integer level. A stored 0.56 read
        // back as 279.999 would otherwise truncate to 279 and the tank would never settle at 280.
        int shownLevel = (int)System.Math.Round(this.tankAnimator.GetFloat(levelParameter) * 500.0, 2);
        if (shownLevel > tankLevel)
        {
            if (tank != "Console")
            {
                this.SetPipeActivity(tank, TankScript.pipeActivity.empty);
            }
            // The step is at least 1. At 60 fps, 8 × 0.0167 ≈ 0.13 truncates to 0 and Max lifts it
            // to 1, about 60 units per second. A step of 0 would leave the level stuck.
            float emptyStep = TankScript.FOGFLOW_SPEED * Time.deltaTime;
            int loweredLevel = shownLevel - System.Math.Max(1, (int)System.Math.Round(emptyStep, 2));
            // Clamped at the target so the level cannot overshoot and then flip between emptying
            // and filling.
            loweredLevel = ((loweredLevel >= tankLevel) ? loweredLevel : tankLevel);
            this.tankAnimator.SetFloat(levelParameter, loweredLevel / 500f);
            this.SetTankAnimator(tank);
        }
        else if (shownLevel < tankLevel)
        {
            if (tank != "Console")
            {
                this.SetPipeActivity(tank, TankScript.pipeActivity.fill);
            }
            // Unlike emptying, filling waits for the per-tank delay; the pipe is already set to
            // filling while it waits.
            if (this.HasWaitedForDelay(tank))
            {
                float fillStep = TankScript.FOGFLOW_SPEED * Time.deltaTime;
                int raisedLevel = shownLevel + System.Math.Max(1, (int)System.Math.Round(fillStep, 2));
                raisedLevel = ((raisedLevel <= tankLevel) ? raisedLevel : tankLevel);
                this.tankAnimator.SetFloat(levelParameter, raisedLevel / 500f);
                this.SetTankAnimator(tank);
            }
        }
        else
        {
            // Resetting here makes every later rise wait the full delay again.
            this.currentDelays[tank] = TankScript.FOGFLOW_DELAY;
            if (tank != "Console")
            {
                this.SetPipeActivity(tank, TankScript.pipeActivity.stop);
                XMLNode valveXML = null;
                string valvePath = null;
                if (tank == "A")
                {
                    valveXML = this.valveAXML;
                    valvePath = TankScript.VALVE_A_PATH;
                }
                else if (tank == "B")
                {
                    valveXML = this.valveBXML;
                    valvePath = TankScript.VALVE_B_PATH;
                }
                else if (tank == "C")
                {
                    valveXML = this.valveCXML;
                    valvePath = TankScript.VALVE_C_PATH;
                }
                // A valve is released only if it reads WaitingForFog, and only once its tank's
                // level has settled.
                if (valveXML != null && valvePath != null && valveXML.GetString("state") == "WaitingForFog")
                {
                    CommandManager.Instance.ChangePropState(valvePath, TankScript.PIPE_IDLE_STATE);
                }
            }
        }
    }

    /// <summary>
    /// Each call lowers the tank's delay by max(1, 80 × deltaTime rounded and truncated) and
    /// returns true only once the delay is at or below 0. At 60 fps, 1.33 gives a step of 1, so a
    /// delay of 80 holds filling for about 80 frames. At 30 fps, 2.67 gives 2, about 40 frames,
    /// roughly the same time.
    /// </summary>
    private bool HasWaitedForDelay(string tank)
    {
        float frameStep = 80f * Time.deltaTime;
        int countdownStep = System.Math.Max(1, (int)System.Math.Round(frameStep, 2));
        int delay = (int)this.currentDelays[tank];
        if (delay > 0)
        {
            this.currentDelays[tank] = delay - countdownStep;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Sets one of the normal, bulge and destroy bools for A, B or C and clears the other two.
    /// "Bulging" bulges, "Burst" destroys and calls SetBroked, and any other state is normal.
    /// Console and unknown names match no branch. This runs each frame a level moves, so SetBroked
    /// can be reached many times.
    /// </summary>
    private void SetTankAnimator(string tank)
    {
        string tankState = this.GetTankState(tank);
        if (tank == "A")
        {
            if (tankState == "Bulging")
            {
                this.tankStateAnimator.SetBool(TankScript.TANK_A_DESTROY_TRIGGER, false);
                this.tankStateAnimator.SetBool(TankScript.TANK_A_NORMAL_TRIGGER, false);
                this.tankStateAnimator.SetBool(TankScript.TANK_A_BULGE_TRIGGER, true);
            }
            else if (tankState == "Burst")
            {
                this.tankStateAnimator.SetBool(TankScript.TANK_A_NORMAL_TRIGGER, false);
                this.tankStateAnimator.SetBool(TankScript.TANK_A_BULGE_TRIGGER, false);
                this.tankStateAnimator.SetBool(TankScript.TANK_A_DESTROY_TRIGGER, true);
                // SetBroked checks the lever state itself and does nothing once the lever reads
                // Broked.
                this.SetBroked(tank, false);
            }
            else
            {
                this.tankStateAnimator.SetBool(TankScript.TANK_A_BULGE_TRIGGER, false);
                this.tankStateAnimator.SetBool(TankScript.TANK_A_DESTROY_TRIGGER, false);
                this.tankStateAnimator.SetBool(TankScript.TANK_A_NORMAL_TRIGGER, true);
            }
        }
        if (tank == "B")
        {
            if (tankState == "Bulging")
            {
                this.tankStateAnimator.SetBool(TankScript.TANK_B_DESTROY_TRIGGER, false);
                this.tankStateAnimator.SetBool(TankScript.TANK_B_NORMAL_TRIGGER, false);
                this.tankStateAnimator.SetBool(TankScript.TANK_B_BULGE_TRIGGER, true);
            }
            else if (tankState == "Burst")
            {
                this.tankStateAnimator.SetBool(TankScript.TANK_B_NORMAL_TRIGGER, false);
                this.tankStateAnimator.SetBool(TankScript.TANK_B_BULGE_TRIGGER, false);
                this.tankStateAnimator.SetBool(TankScript.TANK_B_DESTROY_TRIGGER, true);
                this.SetBroked(tank, false);
            }
            else
            {
                this.tankStateAnimator.SetBool(TankScript.TANK_B_BULGE_TRIGGER, false);
                this.tankStateAnimator.SetBool(TankScript.TANK_B_DESTROY_TRIGGER, false);
                this.tankStateAnimator.SetBool(TankScript.TANK_B_NORMAL_TRIGGER, true);
            }
        }
        if (tank == "C")
        {
            if (tankState == "Bulging")
            {
                this.tankStateAnimator.SetBool(TankScript.TANK_C_DESTROY_TRIGGER, false);
                this.tankStateAnimator.SetBool(TankScript.TANK_C_NORMAL_TRIGGER, false);
                this.tankStateAnimator.SetBool(TankScript.TANK_C_BULGE_TRIGGER, true);
            }
            else if (tankState == "Burst")
            {
                this.tankStateAnimator.SetBool(TankScript.TANK_C_NORMAL_TRIGGER, false);
                this.tankStateAnimator.SetBool(TankScript.TANK_C_BULGE_TRIGGER, false);
                this.tankStateAnimator.SetBool(TankScript.TANK_C_DESTROY_TRIGGER, true);
                this.SetBroked(tank, false);
            }
            else
            {
                this.tankStateAnimator.SetBool(TankScript.TANK_C_BULGE_TRIGGER, false);
                this.tankStateAnimator.SetBool(TankScript.TANK_C_DESTROY_TRIGGER, false);
                this.tankStateAnimator.SetBool(TankScript.TANK_C_NORMAL_TRIGGER, true);
            }
        }
    }

    /// <summary>
    /// Picks the pipe prop and trigger names for A, B or C; any other name returns with no effect.
    /// A trigger fires, and the prop state is written, only when the pipe's stored state differs
    /// from the requested one, so per-frame calls do not retrigger the same animation.
    /// </summary>
    private void SetPipeActivity(string tank, TankScript.pipeActivity activity)
    {
        string pipePath = null;
        XMLNode pipeXML = null;
        string fillTrigger = null;
        string stopFillTrigger = null;
        string emptyTrigger = null;
        string stopEmptyTrigger = null;
        if (tank == "A")
        {
            pipePath = TankScript.PIPE_A_PATH;
            pipeXML = this.pipeAXML;
            fillTrigger = TankScript.PIPE_A_FILL_TRIGGER;
            stopFillTrigger = TankScript.PIPE_A_STOPFILL_TRIGGER;
            emptyTrigger = TankScript.PIPE_A_EMPTY_TRIGGER;
            stopEmptyTrigger = TankScript.PIPE_A_STOPEMPTY_TRIGGER;
        }
        else if (tank == "B")
        {
            pipePath = TankScript.PIPE_B_PATH;
            pipeXML = this.pipeBXML;
            fillTrigger = TankScript.PIPE_B_FILL_TRIGGER;
            stopFillTrigger = TankScript.PIPE_B_STOPFILL_TRIGGER;
            emptyTrigger = TankScript.PIPE_B_EMPTY_TRIGGER;
            stopEmptyTrigger = TankScript.PIPE_B_STOPEMPTY_TRIGGER;
        }
        else
        {
            if (tank != "C")
            {
                return;
            }
            pipePath = TankScript.PIPE_C_PATH;
            pipeXML = this.pipeCXML;
            fillTrigger = TankScript.PIPE_C_FILL_TRIGGER;
            stopFillTrigger = TankScript.PIPE_C_STOPFILL_TRIGGER;
            emptyTrigger = TankScript.PIPE_C_EMPTY_TRIGGER;
            stopEmptyTrigger = TankScript.PIPE_C_STOPEMPTY_TRIGGER;
        }
        switch (activity)
        {
            case TankScript.pipeActivity.fill:
                if (pipeXML.GetString("state") != TankScript.PIPE_FILLING_STATE)
                {
                    this.tankAnimator.SetTrigger(fillTrigger);
                    CommandManager.Instance.ChangePropState(pipePath, TankScript.PIPE_FILLING_STATE);
                }
                break;
            case TankScript.pipeActivity.empty:
                if (pipeXML.GetString("state") != TankScript.PIPE_EMPTYING_STATE)
                {
                    this.tankAnimator.SetTrigger(emptyTrigger);
                    CommandManager.Instance.ChangePropState(pipePath, TankScript.PIPE_EMPTYING_STATE);
                }
                break;
            // The stop trigger depends on the pipe's previous state: Filling gets the stop-fill
            // trigger, and any other non-Default state gets the stop-empty one.
            case TankScript.pipeActivity.stop:
                if (pipeXML.GetString("state") != TankScript.PIPE_IDLE_STATE)
                {
                    if (pipeXML.GetString("state") == TankScript.PIPE_FILLING_STATE)
                    {
                        this.tankAnimator.SetTrigger(stopFillTrigger);
                    }
                    else
                    {
                        this.tankAnimator.SetTrigger(stopEmptyTrigger);
                    }
                    CommandManager.Instance.ChangePropState(pipePath, TankScript.PIPE_IDLE_STATE);
                }
                break;
        }
    }

    /// <summary>
    /// Maps a state string to a target level from 0 to 500. The console accepts "0" to "6" (for
    /// example "4" gives 290) and gives 0 for anything else. A, B and C have their own table, where
    /// "2", null or any unlisted string falls to the default 175.
    /// </summary>
    private int GetTankLevel(string tank)
    {
        if (tank == "Console")
        {
            string tankState = this.GetTankState(tank);
            switch (tankState)
            {
                case "0":
                    return 0;
                case "1":
                    return 70;
                case "2":
                    return 150;
                case "3":
                    return 200;
                case "4":
                    return 290;
                case "5":
                    return 360;
                case "6":
                    return 500;
            }
            return 0;
        }
        string tankState2 = this.GetTankState(tank);
        switch (tankState2)
        {
            case "Burst":
                // A Burst tank targets 500 while the lever is not Broked, and 0 once it is.
                return (this.leverXML.GetString("state") != TankScript.TANK_LEVER_BROKED_STATE) ? 500 : 0;
            case "0":
                return 0;
            case "1":
                return 120;
            case "3":
                return 280;
            case "4":
                return 460;
            case "Bulging":
                return 495;
            default:
                return 175;
        }
    }

    /// <summary>
    /// Returns the "state" string of the named tank's node, or "2" for a name with no node, which
    /// sends A/B/C lookups in GetTankLevel to its default 175.
    /// </summary>
    private string GetTankState(string tank)
    {
        XMLNode tankXML = null;
        if (tank == "A")
        {
            tankXML = this.tankAXML;
        }
        else if (tank == "B")
        {
            tankXML = this.tankBXML;
        }
        else if (tank == "C")
        {
            tankXML = this.tankCXML;
        }
        else if (tank == "Console")
        {
            tankXML = this.consoleTankXML;
        }
        if (tankXML != null)
        {
            return tankXML.GetString("state");
        }
        return "2";
    }

    /// <summary>
    /// Fires the lid trigger on lid3Animator for A, lid2Animator for B and lid1Animator for C.
    /// Without isStart it does nothing once the lever reads Broked.
    /// </summary>
    private void FlipLid(string tank, bool isStart = false)
    {
        if (isStart || this.leverXML.GetString("state") != TankScript.TANK_LEVER_BROKED_STATE)
        {
            switch (tank)
            {
                case "A":
                    this.lid3Animator.SetTrigger(TankScript.FLIP_LID_TRIGGER);
                    break;
                case "B":
                    this.lid2Animator.SetTrigger(TankScript.FLIP_LID_TRIGGER);
                    break;
                case "C":
                    this.lid1Animator.SetTrigger(TankScript.FLIP_LID_TRIGGER);
                    break;
            }
        }
    }

    /// <summary>
    /// While the lever is not Broked, runs the burst: it flips the lid, shows the tank's explosion,
    /// plays the explosion sound, sets the lever to Broked, stops all pipe fills, zeroes all levels
    /// and grants Aether with particles and a sound.
    /// </summary>
    private void SetBroked(string tank, bool isStart = false)
    {
        if (this.leverXML.GetString("state") != TankScript.TANK_LEVER_BROKED_STATE)
        {
            // FlipLid checks the same lever state, so it must run before the lever is set to
            // Broked below, or the lid would stay shut.
            this.FlipLid(tank, false);
            // Any name other than A or B picks tank C's explosion object.
            GameObject gameObject = (!(tank == "A")) ? ((!(tank == "B")) ? this.tankCExplosion : this.tankBExplosion) : this.tankAExplosion;
            gameObject.SetActive(true);
            AR_AudioManager.Instance.PlaySound(this.explosionSoundGroup, this.explosionAudioPoint, 1f, 0f);
            // This lever state is what UpdateTankLevel, GetTankLevel, FlipLid and later SetBroked
            // calls check.
            CommandManager.Instance.ChangePropState(TankScript.TANK_LEVER_PATH, TankScript.TANK_LEVER_BROKED_STATE);
            // Stop-fill triggers go to all three pipes, not just the bursting tank's.
            this.tankAnimator.SetTrigger(TankScript.PIPE_A_STOPFILL_TRIGGER);
            this.tankAnimator.SetTrigger(TankScript.PIPE_B_STOPFILL_TRIGGER);
            this.tankAnimator.SetTrigger(TankScript.PIPE_C_STOPFILL_TRIGGER);
            this.tankAnimator.SetFloat("Tank_A", 0f);
            this.tankAnimator.SetFloat("Tank_B", 0f);
            this.tankAnimator.SetFloat("Tank_C", 0f);
            this.tankAnimator.SetFloat("MainTank", 0f);
            Item.ItemManager.Instance.AddItem("CUR_Aether", TankScript.GIVE_AETHER_AMOUNT);
            ParticleController.Fire(ParticleController.ParticleType.Aether, TankScript.GIVE_AETHER_AMOUNT, this.explosionAudioPoint);
            AR_AudioManager.Instance.PlayUIAudio("ReceiveAether", string.Empty, false, 0.5f);
        }
    }

    /// <summary>
    /// Requested pipe state for SetPipeActivity: fill when the shown level is below the target,
    /// empty when above, stop when equal.
    /// </summary>
    private enum pipeActivity
    {
        fill,
        empty,
        stop
    }
}
