/*
 * Drives a ripple shader's level from the "aetherLevel" and "maxAetherLevel" variables of the last
 * joined SmartFox room. Start reads the maximum once, sets the ripple to zero and applies the
 * current level straight away. Later room-variable updates that name "aetherLevel" re-apply it
 * through a short coroutine tween. With the GlobalFog mechanic on, the ripple follows the ratio of
 * level to maximum; with it off, the ripple shows only a fixed floor, and only while some aether
 * is present.
 */
using System.Collections;
using UnityEngine;
using Sfs2X.Entities.Variables;
using Sfs2X.Core;

public class AetherLevelShieldMeter : MonoBehaviour
{
    public RippleShader ripple;

    private float aetherLevel;
    private float maxAetherLevel;

	private void Start ()
	{
        Singleton<GameCore>.Instance.SmartFox.AddEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, this.OnRoomVarsUpdate);
        RoomVariable roomVar = Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom.GetVariable("maxAetherLevel");
        if (roomVar != null)
        {
            // The maximum is read only here, so later changes to "maxAetherLevel" never reach the
            // ratio.
            this.maxAetherLevel = float.Parse(roomVar.GetDoubleValue().ToString());
        }
        ripple.level = 0f;
        this.RefreshAetherLevels(false);
	}

    private void OnRoomVarsUpdate(BaseEvent sfsEvt)
    {
        if (sfsEvt.Params.Contains("changedVars"))
        {
            System.Collections.ArrayList changedVars = sfsEvt.Params["changedVars"] as System.Collections.ArrayList;

            // Each changed name is compared by its string form, and only "aetherLevel" triggers a
            // refresh.
            foreach (object item in changedVars)
            {
                if (item.ToString() == "aetherLevel")
                {
                    this.RefreshAetherLevels(true);
                }
            }
        }
    }

    private void RefreshAetherLevels(bool tween)
    {
        RoomVariable roomVar = Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom.GetVariable("aetherLevel");
        if (roomVar != null)
        {
            float roomLevel = float.Parse(roomVar.GetDoubleValue().ToString());
            // Negative server values are treated as zero.
            this.aetherLevel = Mathf.Max(roomLevel, 0f);
        }

        if (this.ripple != null)
        {
            if (Singleton<GameCore>.Instance.IsMechanicEnabled(GameMechanic.GlobalFog))
            {
                if (tween)
                {
                    this.SetAetherLevelToChangeOverTime(this.aetherLevel / this.maxAetherLevel, 0.25f);
                }
                else
                {
                    this.ripple.level = this.GetRippleLevel(this.aetherLevel / this.maxAetherLevel);
                }
            }
            else
            {
                //disable mechanic, but still show the base level
                if (this.aetherLevel > 0f)
                {
                    // 0.01 raised to 0.65 is about 0.05, which GetRippleLevel lifts to its 0.15
                    // floor, so any positive aether shows the minimum ripple.
                    this.ripple.level = this.GetRippleLevel(0.01f); 
                }
                else
                {
                    this.ripple.level = 0f;
                }
            }
        }
    }

    public void SetAetherLevelToChangeOverTime(float newValue, float speed)
    {
        // Stops every coroutine on this component, including an earlier tween, so two tweens never
        // write the ripple level at once.
        StopAllCoroutines();
        StartCoroutine(AetherLevelInterpolation(newValue, speed));
    }

    IEnumerator AetherLevelInterpolation(float newValue, float speed)
    {
        float startValue = this.ripple.level;
        float endValue = this.GetRippleLevel(newValue);
        float t = 0f;
        // Time.deltaTime is sampled once, so every frame advances t by the same step; at speed
        // 0.25 and 60 frames per second that is about 0.0042, roughly 240 frames to finish.
        float transSpeed = speed * Time.deltaTime;
        while (t <= 1f)
        {
            t += transSpeed;
            Mathf.Clamp(t, 0f, 1f);
            // Mathf.Lerp clamps t to 0..1, so the last frame, where t passes 1, lands exactly on
            // endValue.
            this.ripple.level = Mathf.Lerp(startValue, endValue, t);
            yield return 0;
        }
    }

    /// <summary>
    /// Maps a ratio to a shader level: 0 stays 0, and anything else is raised to the power 0.65 and
    /// clamped to 0.15..1. For example, 0.5 becomes about 0.64 and 2 becomes 1.
    /// </summary>
    private float GetRippleLevel(float level)
    {
        if (level == 0)
        {
            return 0f;
        }
        else
        {
            level = Mathf.Pow(level, 0.65f);
            return Mathf.Clamp(level, 0.15f, 1f);
        }
    }
}
