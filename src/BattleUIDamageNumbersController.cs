/*
 * Spawns damage numbers under a shared parent and gives each one a random free lane out of five.
 * The lane is kept in usedSlots until the number's completion callback frees it, so numbers shown
 * at the same time land on different heights.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleUIDamageNumbersController : MonoBehaviour 
{
    public GameObject DamageNumberPrefab;
    public GameObject spawnOffset;
    /// <summary>
    /// Used as a set of busy lanes (0–4); each key maps to itself.
    /// </summary>
    public Dictionary<int, int> usedSlots = new Dictionary<int, int>();
	
	public void GenerateHit(int amount, bool moveWest, string damageType) 
    {
		GameObject newNumberObject = NGUITools.AddChild(spawnOffset, DamageNumberPrefab);
		BattleUIDamageNumber newNumber = newNumberObject.GetComponent<BattleUIDamageNumber>();

        newNumber.Set(amount, (ProvideRandomUnusedSlot()), RemoveNumberFromSlot, moveWest, damageType);
	}

    public void RemoveNumberFromSlot(int i)
    {
        if (usedSlots.ContainsKey(i))
        {
            usedSlots.Remove(i);
        }
    }

    public int ProvideRandomUnusedSlot()
    {
        var failsafe = 0;
        // Random.Range with int bounds excludes the upper bound, so lanes are 0–4. After about
        // twenty redraws that all hit busy lanes, the loop stops and the busy lane is reused.
        int randomSlot = UnityEngine.Random.Range(0, 5);
        while (usedSlots.ContainsKey(randomSlot))
        {
            randomSlot = UnityEngine.Random.Range(0, 5);
            if (failsafe == 20)
                break;//BREAK THE LOOP BEFORE FREEZE
            if (usedSlots.ContainsKey(randomSlot))
                failsafe++;
            else
                break;
        }   
        usedSlots[randomSlot] = randomSlot;
        return randomSlot;
    }
}
