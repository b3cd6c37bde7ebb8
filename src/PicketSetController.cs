/*
 * Groups the pickets under one object and judges them as a set. CheckPicketSets walks the pickets
 * in child order. If every picket holds a node whose id equals PicketSetID, the bulb turns on and
 * all pickets are locked. The first mismatch turns the bulb off and stops the walk.
 */
using UnityEngine;

public class PicketSetController : MonoBehaviour
{

    private int numberOfLinkedPickets;
    public int PicketSetID;
    public bool epochBranchState;

    private PicketHandler[] pickets;
    public GameObject AnimationLink;
    private UISprite SpriteLink;

    void Awake()
    {
        epochBranchState = false;
        // Cached once in Awake, so pickets added later are not checked.
        pickets = GetComponentsInChildren<PicketHandler>();
        numberOfLinkedPickets = pickets.Length;

        // AnimationLink must be assigned, because it is used here without a check.
        SpriteLink = AnimationLink.GetComponentInChildren<UISprite>();
    }

    public void CheckPicketSets()
    {
        // Example: ids [5, 5, 5] with PicketSetID 5 reach i = 3 and call CorrectNodesAssigned. [5,
        // 99, 5] stops at the second picket. With no pickets, nothing changes.
        int i = 0;

        foreach (PicketHandler pickie in pickets)
        {
            i++;
            int cache = pickie.ReturnPicketIDOfLinkedNode();

            if (cache == PicketSetID)
            {
                if (i == numberOfLinkedPickets)
                {
                    CorrectNodesAssigned();
                }
            }
            else
            {
                IncorrectNodesAssigned();
                break;
            }
        }
    }

    private void CorrectNodesAssigned()
    {
        epochBranchState = true;
        
        if (SpriteLink != null)
        {
            SpriteLink.spriteName = "BulbOn";
        }
        else
        {
            Debug.LogError("Visual problem; + " + PicketSetID);    
        }


        // Once locked, the pickets refuse further drops and drags, so a completed set stays fixed.
        LockPickets();
    }

    private void IncorrectNodesAssigned()
    {
        epochBranchState = false;
        
        if (SpriteLink != null)
        {
            SpriteLink.spriteName = "BulbOff";
        }
        else
        {
            Debug.LogError("Visual problem; + " + PicketSetID);
        }
        
    }

    private void LockPickets()
    {
        foreach (PicketHandler pickie in pickets)
        {
            pickie.SetLockState(true);
        }
    }
}
