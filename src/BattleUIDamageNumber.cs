/*
 * One floating battle number. Set displays the absolute amount and picks the element icon. Healing
 * amounts are tinted purple or green and tween back to the origin. Damage is drawn red, sized by a
 * magnitude bucket, and tweened sideways to the vertical lane chosen by the cycle index.
 * OnFinished hands that index to the stored callback.
 */
using System;
using UnityEngine;



public class BattleUIDamageNumber : MonoBehaviour
{
    public const int DAMAGE_NUMBER_HORIZONTAL_OFFSET = 60;
    public const float DAMAGE_NUMBER_SIZE_SCALE = 2.5f;

    public UILabel amountLabel;

    public TweenPosition tweenPosition;

    /// <summary>
    /// Vertical targets for lanes 0–4, so cycle must lie in that range when damage is shown.
    /// </summary>
    private int[] destinationCycles = new int[] { -60, 0, 60, 120, 180 };
    private Action<int> oncompleteFunction;
    private int cycleNumber;

    public ParticleSystem particles;

    public Color redTop, redBottom, purpleTop, purpleBottom, greenTop, greenBottom;

    public GameObject fireIcon;
    public GameObject waterIcon;
    public GameObject electricIcon;

    public void Set(int amount, int cycle, Action<int> onComplete, bool moveWest, string damageType)
    {
        amountLabel.text = Math.Abs(amount).ToString();

        // Any string other than "Fire", "Water" or "Electric" hides all three icons. A matching
        // string turns on its own icon and leaves the other two as they were.
        switch (damageType)
        {
            default:
                fireIcon.gameObject.SetActive(false);
                waterIcon.gameObject.SetActive(false);
                electricIcon.gameObject.SetActive(false);
                break;
            case "Fire":
                fireIcon.gameObject.SetActive(true);
                break;
            case "Water":
                waterIcon.gameObject.SetActive(true);
                break;
            case "Electric":
                electricIcon.gameObject.SetActive(true);
                break;
        }

        // For a heal, moveWest chooses the purple gradient and particle colour, and otherwise
        // green. The label height is left as it is.
        if (amount < 0) // Restore
        {
            tweenPosition.to = Vector3.zero;
            tweenPosition.PlayForward();
            oncompleteFunction = onComplete;
            cycleNumber = cycle;
            amountLabel.gradientTop = moveWest ? purpleTop : greenTop;
            amountLabel.gradientBottom = moveWest ? purpleBottom : greenBottom;
            if (particles)
            {
                particles.startColor = moveWest ? purpleTop : greenTop;
            }
        }
        else // Damage
        {
            amountLabel.gradientTop = redTop;
            amountLabel.gradientBottom = redBottom;
            var magnitude = SetMagnitude(amount);
            amountLabel.height = (int) (magnitude * DAMAGE_NUMBER_SIZE_SCALE);
            // For 20 damage the magnitude is 26, so the label is 65 high (26 × 2.5) and the number
            // moves to x = ±86 (60 + 26), with y taken from the lane.
            tweenPosition.to = moveWest ? new Vector3(-(DAMAGE_NUMBER_HORIZONTAL_OFFSET + magnitude), destinationCycles[cycle])
                                        : new Vector3(DAMAGE_NUMBER_HORIZONTAL_OFFSET + magnitude, destinationCycles[cycle]);
            tweenPosition.PlayForward();
            oncompleteFunction = onComplete;
            cycleNumber = cycle;

            if (particles)
            {
                particles.startColor = redTop;
            }
        }
    }

    /// <summary>
    /// Maps damage to a size bucket, with bounds included: 0–5 → 16, 6–10 → 18, 11–15 → 21, 16–25 →
    /// 26, 26–40 → 32 and anything larger → 39.
    /// </summary>
    int SetMagnitude (int amount)
    {
        
        if (Between(amount, 0, 5))
        {
            return 16;
        }
        else if (Between(amount, 6, 10))
        {
            return 18;
        }
        else if (Between(amount, 11, 15))
        {
            return 21;
        }
        else if (Between(amount, 16, 25))
        {
            return 26;
        }
        else if (Between(amount, 26, 40))
        {
            return 32;
        }
        else
        {
            return 39;
        }
    }

    /// <summary>
    /// Set must run first, because it stores both the callback and the cycle passed here.
    /// </summary>
    public void OnFinished()
    {
        oncompleteFunction(cycleNumber);
    }

    static bool Between(int value, int left, int right)
    {
        return value >= left && value <= right;
    }
}
