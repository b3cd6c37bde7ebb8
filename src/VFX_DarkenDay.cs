/*
 * Dims the main camera's background colour at darkVariationSpeed per second toward minDarkScale
 * times its starting colour. It then returns to normal, instantly when instantReturn is set or
 * otherwise at the same rate, and destroys its own GameObject once fully bright. Setting
 * returnToNormal beforehand skips the dimming.
 */
using UnityEngine;
public class VFX_DarkenDay : MonoBehaviour
{
    public bool returnToNormal;

    public Camera myCamera;

    public bool instantReturn = true;

    public Color skyColor = Color.white;

    public float DarkScale = 1.0f, darkVariationSpeed = 2.0f;

    public float minDarkScale = 0.33f;

    void Start()
    {
        myCamera = Camera.main;
        skyColor = myCamera.backgroundColor;
    }

    void Update()
    {
        if (returnToNormal && instantReturn)
        {
            DarkScale = 1.0f;
        }
        else
        {
            if (!returnToNormal)
            {
                // With the defaults, dropping from 1 to 0.33 at 2 per second takes about a third
                // of a second.
                DarkScale -= Time.deltaTime * darkVariationSpeed;
                if (DarkScale < minDarkScale)
                {
                    DarkScale = minDarkScale;
                    returnToNormal = true;
                }  
            }
            else
            {
                DarkScale += Time.deltaTime * darkVariationSpeed;
                if (DarkScale >= 1.0f)
                {
                    DarkScale = 1.0f;
                }
            }
        }

        myCamera.backgroundColor = new Color(skyColor.r * DarkScale, skyColor.g * DarkScale, skyColor.b * DarkScale);

        if (returnToNormal)
        {
            if (DarkScale >= 1.0f)
            {
                Destroy(gameObject);
            }
        }
    }
}
