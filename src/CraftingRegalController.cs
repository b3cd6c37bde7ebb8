/*
 * Shows a crafting level as a row of shard sprites with an apprentice or master emblem.
 * SetPreviousExperienceLevel draws the starting state without effects and records recipeLevel.
 * LevelUp then runs a coroutine that raises recipeLevel toward the target every 0.3 seconds,
 * calling SetExperienceLevel for each step. Each step scales up the newly lit shard and spawns an
 * effect; reaching the master level swaps in the master emblem with its own effect. A lock flag
 * keeps two runs from overlapping.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//  Controls the coloring and the bells and whistles of the level shards
public class CraftingRegalController : MonoBehaviour
{
    public UISprite ApprenticeRegal;
    public UISprite MasterRegal;
    public GameObject craftUpgradeBall;
    public GameObject craftUpgradeCompleteBall;
    public GameObject craftUpgradeCompleteMaxBall;

    [SerializeField]
    private List<UISprite> Shards = new List<UISprite>();
    /// <summary>
    /// SetPreviousExperienceLevel shows the master emblem only above 11, while SetExperienceLevel
    /// switches at exactly 11.
    /// </summary>
    private int masterCraftingLevel = 11;
    public int recipeLevel = 0;
    private bool shardsProcessLock = false;


    public void SetPreviousExperienceLevel(int previousLevel)
    {
        recipeLevel = previousLevel;

        int previousTarget = previousLevel;
        // Level 12 or more shows the master emblem with no shards. Otherwise shards with an index
        // below the level are lit, so level 3 lights shards 0 to 2.
        if (previousLevel > masterCraftingLevel)
        {
            MasterRegal.enabled = true;
            ApprenticeRegal.enabled = false;
            for (int i = 0; i < Shards.Count; i++)
            {
                Shards[i].enabled = false;
            }
        }
        else
        {
            MasterRegal.enabled = false;
            ApprenticeRegal.enabled = true;
            for (int i = 0; i < Shards.Count; i++)
            {
                if (i < previousTarget)
                {
                    Shards[i].enabled = true;
                }
                else
                {
                    Shards[i].enabled = false;
                }
            }
        }
    }

    public void SetExperienceLevel(int level)
    {
        int target = level;
        if (level < masterCraftingLevel)
        {
            MasterRegal.enabled = false;
            ApprenticeRegal.enabled = true;
            for (int i = 0; i < Shards.Count; i++)
            {
                // Here shards up to and including the level's index are lit, so level 3 lights 0
                // to 3 and animates shard 3.
                if (i <= target)
                {
                    Shards[i].enabled = true;

                    if (i == level)
                    {
                        Shards[i].GetComponent<TweenScale>().PlayForward();
                        // The effect is parented to the shard and placed at the shard's world
                        // position.
                        GameObject o = Instantiate(craftUpgradeBall) as GameObject;
                        o.transform.parent = (Shards[i].transform);
                        o.transform.position = Shards[i].GetComponent<Transform>().position;
                    }
                }
                else
                {
                    Shards[i].enabled = false;
                }
            }
        }
        else if (level == masterCraftingLevel)
        {
            MasterRegal.enabled = true;
            MasterRegal.GetComponent<TweenScale>().PlayForward();
            for (int i = 0; i < Shards.Count; i++)
            {
                Shards[i].enabled = false;
            }
            ApprenticeRegal.enabled = false;
            GameObject o = Instantiate(craftUpgradeCompleteBall) as GameObject;
            o.transform.parent = (MasterRegal.transform);
            o.transform.position = MasterRegal.GetComponent<Transform>().position;
        }
        else if (level > masterCraftingLevel)
        {
            ApprenticeRegal.enabled = false;
            GameObject o = Instantiate(craftUpgradeCompleteMaxBall) as GameObject;
            o.transform.parent = (MasterRegal.transform);
            o.transform.position = MasterRegal.GetComponent<Transform>().position;
        }

    }


    public void LevelUp(int LevelUpTo)
    {
        // recipeLevel should be set first by SetPreviousExperienceLevel, since the coroutine
        // counts up from it.
        StartCoroutine(ShowShards(LevelUpTo));
    }

	public void ShowFullRegal()
	{
            MasterRegal.enabled = true;
            ApprenticeRegal.enabled = false;
            for (int i = 0; i < Shards.Count; i++)
            {
                Shards[i].enabled = false;
            }
	}
	

    IEnumerator ShowShards(int shards)
	{
        // A call made while a run is in progress is dropped, not queued.
        if(!shardsProcessLock)
        {
            shardsProcessLock = true;
            yield return new WaitForSeconds (.3f);
            while (recipeLevel < shards) 
		    {
			    yield return new WaitForSeconds (.3f);
                // The post-increment passes the current value, so going from 3 to 5 calls
                // SetExperienceLevel with 3 and then 4.
                SetExperienceLevel(recipeLevel++);   //  Steps through each shard in turn
		    }
            shardsProcessLock = false;
        }
	}
}
