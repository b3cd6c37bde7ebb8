/*
 * Shows a move's charge progress as a row of pips next to a charging icon. SetCharges is the entry
 * point and redraws only when the charge value changes. A positive charge reveals the icon and
 * carriers on first use, lights one more pip with an optional flash, and plays the icon's scale
 * tween and particles once the charge is full. A charge of zero or less hides and resets
 * everything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleUICharging : MonoBehaviour
{
    public GameObject flashPrefab;
    public GameObject chargingIcon;
    public ParticleSystem chargeIconParticle;
    public BattleUIResultantController chargingResult;
    TweenScale chargeIconScale;
    public List<GameObject> charges = new List<GameObject>();
    public List<GameObject> chargeCarriers = new List<GameObject>();
	private int currentCharge = -1;
    private int totalCharge = -1;

	private void Start()
	{
        chargeIconScale = chargingIcon.GetComponent<TweenScale>();
	}

	/// <summary>
	/// totalCharge is stored as total - 1, the number of pips used. currentCharge starts at -1, so
	/// the first call always redraws, even with 0.
	/// </summary>
	public void SetCharges(int charge, int total)
    {
        totalCharge = total - 1;
        if (currentCharge != charge)
        {
            UpdateCharge(charge);
        }
    }
	
	void UpdateCharge (int charge) 
    {
		this.currentCharge = charge;

        if (this.currentCharge > 0)
        {
            if(!chargingIcon.gameObject.activeSelf)
            {
                // Carriers are enabled only when the icon is first shown, up to the pip count or
                // the list length, whichever is smaller.
                for (int i = 0; i < totalCharge && i < chargeCarriers.Count; ++i)
                    chargeCarriers[i].SetActive(true);

                chargingIcon.gameObject.SetActive(true);
                ResetChargeIconTweens();
            }

            if (this.currentCharge <= charges.Count)
            {
                // Pips fill from the end: with total 4 (totalCharge 3), charge 1 lights index 2,
                // charge 2 index 1 and charge 3 index 0.
                charges[totalCharge - this.currentCharge].SetActive(true);
				if (flashPrefab != null)
				{
					GameObject flash = Instantiate(flashPrefab) as GameObject;
					flash.transform.SetParent(charges[totalCharge - this.currentCharge].transform);
				}
			}

            chargingResult.ShowWithoutSettingType(BattleUIResultantController.TweenDirection.Right);

            // Full charge is reached when currentCharge reaches totalCharge, i.e. total - 1.
            if (this.currentCharge >= totalCharge)
            {
                if (chargeIconScale != null)
                {
                    chargeIconScale.PlayForward();
                }

                if (chargeIconParticle != null)
                {
                    chargeIconParticle.Play();
                }
            }
        }
        else
        {
            // Hides the icon and every pip and carrier, whatever the counts are.
            this.chargingIcon.gameObject.SetActive(false);
            for (int i = 0; i < charges.Count; ++i)
                charges[i].SetActive(false);

            for (int i = 0; i < chargeCarriers.Count; ++i)
                chargeCarriers[i].SetActive(false);

            ResetChargeIconTweens();
        }
	}

    /// <summary>
    /// Disables the scale tween, rewinds it, forces the icon back to unit scale and stops the
    /// particles, so the next full charge replays from the start.
    /// </summary>
    private void ResetChargeIconTweens()
    {
        if (chargeIconScale != null)
        {
            chargeIconScale.enabled = false;
            chargeIconScale.ResetToBeginning();
            chargingIcon.transform.localScale = Vector3.one;
        }

        if (chargeIconParticle != null)
        {
            chargeIconParticle.Stop();
        }
    }
}
