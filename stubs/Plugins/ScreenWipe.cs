// Stands in for the community ScreenWipe script's CrossFadePro: the view passes from one camera to the other over time; nothing is drawn.
using System.Collections;
using UnityEngine;

public class ScreenWipe : MonoBehaviour
{
    static ScreenWipe mUse;

    // The scene's ScreenWipe, made on first use when there is none.
    public static ScreenWipe use
    {
        get
        {
            if (mUse == null) mUse = FindObjectOfType<ScreenWipe>();
            if (mUse == null) mUse = new GameObject("ScreenWipe").AddComponent<ScreenWipe>();
            return mUse;
        }
    }

    // How far the running fade has gone, 0..1.
    public float fade { get; private set; }

    // cam2 is turned on at once; cam1 is turned off when the time is up.
    public IEnumerator CrossFadePro(Camera cam1, Camera cam2, float time)
    {
        if (cam2 != null) cam2.enabled = true;
        fade = 0f;
        float elapsed = 0f;
        while (elapsed < time)
        {
            yield return null;
            elapsed += Time.deltaTime;
            fade = Mathf.Clamp01(elapsed / time);
        }
        fade = 1f;
        if (cam1 != null && cam1 != cam2) cam1.enabled = false;
    }
}
