/*
 * One coloured wedge of the spinner wheel. Initialise sets its colour, label and action type.
 * UpdateWedge stores its angular span, rotates it to the start angle, sizes the background fill to
 * the span and switches between its normal and hidden looks. IsInWedge tests whether a spinner
 * angle falls within the stored span, and FadeOutWedge plays or resets its fade tween.
 */
using UnityEngine;

using static Battle.SpinnerData;

namespace Battle
{
    public class WedgeController : MonoBehaviour
    {
        [SerializeField]
        private UISprite background;
        [SerializeField]
        private UILabel label;

        public string ActionType { get; private set; }
        public GameObject WedgeEdge;

        /// <summary>
        /// Kept so Normal mode can restore the colour after Hidden has turned the background black.
        /// </summary>
        private Color32 color;
        private float startAngle;
        private float endAngle;

        public TweenAlpha fadeOutTween;
        
        public void Initialise(string actionType, string name, Color32 color)
        {
            this.color = color;
            
            if (background)
            {
                background.color = this.color;
            }

            if (label)
            {
                label.text = name;
            }

            ActionType = actionType;
        }

        public bool IsInWedge(float angle)
        {
            // The angle is shifted by 90 degrees and wrapped into 0..360, since C# % keeps the
            // sign; 100 becomes 10 and 30 becomes 300. Start is inclusive and end exclusive.
            angle = (angle - 90) % 360;
            if (angle < 0)
            {
                angle += 360;
            }

            return angle >= startAngle && angle < endAngle;
        }

        public void UpdateWedge(float startAngle, float endAngle, WedgeModeType mode)
        {
            UpdateWedgePosition(startAngle, endAngle);
            UpdateBackgroundAndLabel(mode);
        }

        public void OnFinishedSpinning()
        {
            UpdateBackgroundAndLabel(WedgeModeType.Normal);
        }

        /// <summary>
        /// Passing false resets the tween to its beginning instead of playing it.
        /// </summary>
        public void FadeOutWedge(bool fade)
        {
            if (fade == true)
            {
                fadeOutTween.Play();
            }
            else
            {
                fadeOutTween.ResetToBeginning();
            }
        }

        private void UpdateWedgePosition(float sAngle, float eAngle)
        {
            // Both angles are wrapped below 360, and an end near 0 is treated as 360 so a wedge
            // ending at the top still spans to the full circle. For example, 270 to 360 gives a
            // fill of 90/360 = 0.25.
            startAngle = sAngle % 360;
            endAngle = eAngle % 360;

            if (Mathf.Abs(endAngle) < 0.1f)
            {
                endAngle = 360f;
            }

            // Set the center of the wedge
            transform.rotation = Quaternion.AngleAxis(-startAngle, Vector3.forward);
            if (background)
            {                
                background.fillAmount = Mathf.Abs(startAngle - endAngle) / 360f;
            }
        }

        private void UpdateWedgeEdge(float eAngle, WedgeModeType mode)
        {
            // Set the edge of the wedge
            WedgeEdge.transform.localRotation = Quaternion.AngleAxis(-eAngle, Vector3.forward);
            Debug.Log("Setting as - ///: - " + eAngle);
        }

        private void UpdateBackgroundAndLabel(WedgeModeType mode)
        {
            // Modes other than Normal and Hidden leave the wedge unchanged; each reference is
            // null-checked so unassigned parts are skipped.
            switch(mode)
            {
                case WedgeModeType.Normal:
                    if (background)
                    {
                        background.color = color;
                    }

                    if (WedgeEdge)
                    {
                        WedgeEdge.SetActive(true);
                    }

                    if (label)
                    {
                        label.gameObject.SetActive(true);
                    }

                    
                    break;

                case WedgeModeType.Hidden:                    
                    if (background)
                    {
                        background.color = Color.black;
                    }
                    
                    if (WedgeEdge)
                    {
                        WedgeEdge.SetActive(false);
                    }

                    if (label)
                    {
                        label.gameObject.SetActive(false);
                    }

                    break;
            }
        }
    }
}
