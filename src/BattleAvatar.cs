/*
 * Extends the visual avatar for battle: it keeps the transforms that effects and weapons attach
 * to, spawns held items into attachment slots, switches the animator into battle mode and manages
 * passive status effects. Bind points arrive by one of two routes: the player path
 * (AssignAnimator) scans child transforms by name, while the NPC path (CreateNpcFromBundle)
 * prefers an AvatarBindPointMapper and otherwise does the same kind of scan. Weapon-specific
 * points are then read from a WeaponBindPointMapper on the spawned item or on the NPC itself.
 * Passive effects are recorded at once but only initialised after the avatar reports Ready.
 */
using System.Collections;
using System.Collections.Generic;
using Battle;
using System.Linq;
using UnityEngine;

public class BattleAvatar : VisualAvatar
{

    /// <summary>
    /// Shared store of attachment transforms, filled by the bind-point search or mapper methods
    /// below and read back through GetBindPointTransform.
    /// </summary>
    public AvatarBindPoints bindPoints = new AvatarBindPoints();
    
    /// <summary>
    /// Holds at most one effect per status type, because AddPassiveStatusEffect returns early when
    /// the type is already present; entries are added before they are initialised.
    /// </summary>
    List<PassiveStatusEffect> passiveStatusEffects = new List<PassiveStatusEffect>();

    /// <summary>
    /// Looks the effect up on a PassiveStatusEffectMapper when one is attached, otherwise asks
    /// PassiveStatusEffect.GetFallback; roundsLeft is used only on that fallback path. If neither
    /// yields an effect, nothing is added.
    /// </summary>
    public void AddPassiveStatusEffect(Battle.StatusEffectType type, bool isPlayer, int roundsLeft)
    {
        //check if this already exists
        if (passiveStatusEffects.Find(p => p.statusType == type) != null)
        {
            return;
        }

        var mapper = GetComponent<PassiveStatusEffectMapper>();
        PassiveStatusEffect pse;
        if (!mapper)
        {
            pse = PassiveStatusEffect.GetFallback(type, roundsLeft);
        }
        else
        {
            pse = mapper.passiveStatusEffects.Find(p => p.statusType == type);
        }

        if (pse == null)
        {
            return;
        }

        StartCoroutine(InitialisePassiveStatusEffectWhenReady(pse, isPlayer));
    }

    /// <summary>
    /// Adding to the list before waiting means a second request for the same type is refused while
    /// this one is still pending.
    /// </summary>
    IEnumerator InitialisePassiveStatusEffectWhenReady(PassiveStatusEffect pse, bool isPlayer)
    {
        passiveStatusEffects.Add(pse);
        
        while (!Ready)
        {
            yield return null;
        }

        // RemovePassiveStatusEffect may have taken the effect out while the avatar was not yet
        // Ready; in that case it is never initialised.
        if (!passiveStatusEffects.Contains(pse))
        {
            yield break;
        }

        StartCoroutine(pse.Initialise(this, isPlayer));
    }

    /// <summary>
    /// Finishes and removes every tracked effect of the given type, including one still waiting for
    /// Ready.
    /// </summary>
    public void RemovePassiveStatusEffect(StatusEffectType type)
    {
        var foundPses = passiveStatusEffects.FindAll(p => p.statusType == type);
        if (foundPses == null)
        {
            return;
        }
        foreach (var pse in foundPses)
        {
            pse.FinishAndDestroy();
            passiveStatusEffects.Remove(pse);
        }
    }

    /// <summary>
    /// Either spawns the item and hands the spawned object to onComplete once its bundle is cached,
    /// or calls onComplete(null) straight away when the item is null or any of the three attachment
    /// slots is missing.
    /// </summary>
    public override void HoldItem(Item.ItemDefn item, System.Action<GameObject> onComplete = null)
    {
        var success = true;

        if (item == null)
        {
            DropAllWeapons();
            success = false;
        }
        else
        {
            // Both weapon bind-point sets are replaced before the slot checks, so earlier weapon
            // points are discarded even when spawning does not happen.
            bindPoints.Weapon = new AvatarWeaponBindPoints();
            bindPoints.Offhand = new AvatarWeaponBindPoints();

            if (!attachmentSlots.ContainsKey(AttachmentSlot.PrimaryWeapon))
            {
                success = false;
            }
            else if (!attachmentSlots.ContainsKey(AttachmentSlot.OffhandWeapon))
            {
                success = false;
            }
            else if (!attachmentSlots.ContainsKey(AttachmentSlot.Gauntlet))
            {
                success = false;
            }
            else
            {
                var bundleKey = Item.ItemDefn.CreateMediaBundleKey(item.key, item.IsGendered, avConfig.gender);
                // Spawning waits for the bundle, so onComplete runs later and success stays true;
                // the null callback below does not fire on this path.
                StartCoroutine(Bundles.BundleManager.Instance.CacheAndDo(bundleKey, () =>
                {
                    GameObject weapon;
                    // Gauntlets are matched against the enum member's name as a string; they go
                    // into the Gauntlet slot but fill the primary weapon points.
                    if (item.subCategory.Equals(AvatarConfig.EquipableSlots.Gauntlet.ToString()))
                    {
                        weapon = SpawnItem(attachmentSlots[AttachmentSlot.Gauntlet], item);
                        AssignWeaponBindPoints(weapon, bindPoints.Weapon);
                    }
                    else if (item.subCategory.Equals("Pistol")) //dual-wielding
                    {
                        // The offhand copy is spawned first, so weapon ends up holding the primary
                        // copy and that is what onComplete receives.
                        weapon = SpawnItem(attachmentSlots[AttachmentSlot.OffhandWeapon], item);
                        AssignWeaponBindPoints(weapon, bindPoints.Offhand);
                        weapon = SpawnItem(attachmentSlots[AttachmentSlot.PrimaryWeapon], item);
                        AssignWeaponBindPoints(weapon, bindPoints.Weapon);
                    }
                    else
                    {
                        weapon = SpawnItem(attachmentSlots[AttachmentSlot.PrimaryWeapon], item);
                        AssignWeaponBindPoints(weapon, bindPoints.Weapon);
                    }

                    if (onComplete != null)
                    {
                        onComplete(weapon);
                    }

                }));

           }
        }

        if (!success && onComplete != null)
        {
            onComplete(null);
        }
    }
    
    /// <summary>
    /// Does nothing without a characterAnim. When the NPC has a battle idle clip, it replaces the
    /// Idle clip before the StartBattle trigger is set.
    /// </summary>
    public void EnterBattleState()
    {
        if (!characterAnim)
        {
            return;
        }
        var bcm = characterAnim.GetComponent<NPCBattleClipMapper>();
        if (bcm != null && bcm.battleIdleClip != null) 
        {
            characterAnim.animator.SwitchOverrideAnimation(bcm.battleIdleClip, "Idle");
        }
        characterAnim.animator.SetTrigger("StartBattle");
    }
    
    /// <summary>
    /// The explicit cast throws if the current controller is not an AnimatorOverrideController. The
    /// new override shares the base controller and clip list, so later overrides on this avatar do
    /// not change the original object.
    /// </summary>
    public void CreateAnimatorController()
    {
        //get the existing override controller from the PC
        var eoc = (AnimatorOverrideController)characterAnim.animator.runtimeAnimatorController;

        //create a new override from the baseController of the existing one
        var oc = new AnimatorOverrideController();
        oc.runtimeAnimatorController = eoc.runtimeAnimatorController;
        
        //re-use the animation clips, rather than duplicating them
        oc.clips = eoc.clips; 
        
        //set the new ones name
        oc.name = "(Instance)" + eoc.name;

        //set the animator to use the new animator
        characterAnim.animator.runtimeAnimatorController = oc;
    }

    /// <summary>
    /// Player path: loads the battle override controller from Resources, which leaves null on the
    /// animator if the asset does not load as a RuntimeAnimatorController, then scans children for
    /// bind points.
    /// </summary>
    protected override void AssignAnimator()
    {
        if(characterAnim == null)
        {
            Debug.LogError("[BATTLE.AVATAR] Character anim on PC was not created properly");
            return;
        }
        //main character specific override controller
        characterAnim.animator.runtimeAnimatorController = Resources.Load("Animations/Battle/PlayerBattleOverrideController") as RuntimeAnimatorController;

        SearchForBindPointsAndAssign();
    }

    /// <summary>
    /// Each point the mapper leaves unset falls back to the avatar's own transform; the mapper is
    /// destroyed afterwards, so it can be read only once.
    /// </summary>
    private void AssignBindPointsFromMapperAndDestroyMapper(AvatarBindPointMapper mapper)
    {
        bindPoints.Head = mapper.Head ?? transform;
        bindPoints.Centre = mapper.Centre ?? transform;


        bindPoints.Weapon.WeaponHand = mapper.Weapon ?? transform;
        bindPoints.Offhand.WeaponHand = mapper.Offhand ?? transform;


        bindPoints.Alt_BP_A = mapper.Alt_BP_A ?? transform;
        bindPoints.Alt_BP_B = mapper.Alt_BP_B ?? transform;
        bindPoints.Alt_BP_C = mapper.Alt_BP_C ?? transform;

        bindPoints.BeneathSlot = transform.parent;

        Destroy(mapper);
    }

    /// <summary>
    /// GetComponentsInChildren includes this transform itself. Each point is filled only while
    /// still null, so the first match in traversal order wins and points set earlier are kept; the
    /// Alt points are not searched.
    /// </summary>
    private void SearchForBindPointsAndAssign()
    {
        Transform[] componentsInChildren = transform.GetComponentsInChildren<Transform>();
        foreach (Transform child in componentsInChildren)
        {
            if (bindPoints.Head == null)
            {
                if (child.name == "ATTACH_HEAD")
                {
                    bindPoints.Head = child.transform;
                }
            }
            if (bindPoints.Centre == null)
            {
                if (child.name == "chest")
                {
                    bindPoints.Centre = child.transform;
                }
            }
            if (bindPoints.Weapon.WeaponHand == null)
            {
                if (child.name == "ATTACH_HAND_WP_EQUIP")
                {
                    bindPoints.Weapon.WeaponHand = child.transform;
                }
            }
            if (bindPoints.Offhand.WeaponHand == null)
            {
                if (child.name == "hand_L")
                {
                    bindPoints.Offhand.WeaponHand = child.transform;
                }
            }
        }

        bindPoints.BeneathSlot = transform.parent;
    }

    /// <summary>
    /// Has effect only when the object carries a WeaponBindPointMapper: the weapon root then
    /// becomes WeaponHand, replacing any hand found by the search, and the mapper is destroyed
    /// after its five points are copied.
    /// </summary>
    protected void AssignWeaponBindPoints(GameObject weapon, AvatarWeaponBindPoints weaponBindPoints)
    {
        if (weapon == null)
        {
            return;
        }

        var mapper = weapon.GetComponent<WeaponBindPointMapper>();
        if (mapper != null)
        {
            weaponBindPoints.WeaponHand = weapon.transform;
            weaponBindPoints.W_BP_01 = mapper.W_BP_01;
            weaponBindPoints.W_BP_02 = mapper.W_BP_02;
            weaponBindPoints.W_BP_03 = mapper.W_BP_03;
            weaponBindPoints.W_BP_04 = mapper.W_BP_04;
            weaponBindPoints.W_BP_05 = mapper.W_BP_05;
            Destroy(mapper);
        }
    }

    /// <summary>
    /// Weapon and Offhand return null here; every other listed value returns the stored transform,
    /// and an unlisted value throws NotImplementedException.
    /// </summary>
    public Transform GetBindPointTransform(Battle.AvatarBindPoint bindPoint)
    {
        switch (bindPoint)
        {
            case AvatarBindPoint.Head:
                return bindPoints.Head;
            case AvatarBindPoint.Centre:
                return bindPoints.Centre;
            case AvatarBindPoint.Weapon:
                return null;
            case AvatarBindPoint.Offhand:
                return null;
            case AvatarBindPoint.Alt_BP_A:
                return bindPoints.Alt_BP_A;
            case AvatarBindPoint.Alt_BP_B:
                return bindPoints.Alt_BP_B;
            case AvatarBindPoint.Alt_BP_C:
                return bindPoints.Alt_BP_C;
            case AvatarBindPoint.BeneathSlot:
                return bindPoints.BeneathSlot;
        }
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// Bind points are assigned only when the base creation produced a characterAnim.
    /// </summary>
    protected override void CreateNpcFromBundle(Bundles.BundleKey key)
    {
        base.CreateNpcFromBundle(key);

        if (characterAnim == null)
        {
            return;
        }

        NPCAssignBindPoints();
    }
    /// <summary>
    /// A mapper on the character takes priority over the name scan. The final call picks up weapon
    /// points only if the character itself carries a WeaponBindPointMapper.
    /// </summary>
    public void NPCAssignBindPoints()
    {
        var mapper = characterAnim.gameObject.GetComponent<AvatarBindPointMapper>();

        if (mapper == null)
        {
            NPCSearchForBindPointsAndAssign();
        }
        else
        {
            AssignBindPointsFromMapperAndDestroyMapper(mapper);
        }

        //HACK: sometimes NPC characters come with weapons already attached, but with no bindpoints
        AssignWeaponBindPoints(characterAnim.gameObject, bindPoints.Weapon);

    }

    /// <summary>
    /// Same name matching as SearchForBindPointsAndAssign, but BeneathSlot is left unchanged.
    /// </summary>
    private void NPCSearchForBindPointsAndAssign()
    {
        Transform[] componentsInChildren = transform.GetComponentsInChildren<Transform>();
        foreach (Transform child in componentsInChildren)
        {
            if (bindPoints.Head == null)
            {
                if (child.name == "ATTACH_HEAD")
                {
                    bindPoints.Head = child.transform;
                }
            }
            if (bindPoints.Centre == null)
            {
                if (child.name == "chest")
                {
                    bindPoints.Centre = child.transform;
                }
            }
            if (bindPoints.Weapon.WeaponHand == null)
            {
                if (child.name == "ATTACH_HAND_WP_EQUIP")
                {
                    bindPoints.Weapon.WeaponHand = child.transform;
                }
            }
            if (bindPoints.Offhand.WeaponHand == null)
            {
                if (child.name == "hand_L")
                {
                    bindPoints.Offhand.WeaponHand = child.transform;
                }
            }
        }
    }
}

/// <summary>
/// Weapon and Offhand start non-null so their WeaponHand can be read before anything is assigned.
/// </summary>
public class AvatarBindPoints
{
    public Transform Head;
    public Transform Centre;
    public Transform Alt_BP_A;
    public Transform Alt_BP_B;
    public Transform Alt_BP_C;
    public Transform BeneathSlot;
    public AvatarWeaponBindPoints Weapon = new AvatarWeaponBindPoints();
    public AvatarWeaponBindPoints Offhand = new AvatarWeaponBindPoints();
}
/// <summary>
/// WeaponHand is the hand, or the weapon root once a mapper is read; W_BP_01 to W_BP_05 come only
/// from a WeaponBindPointMapper.
/// </summary>
public class AvatarWeaponBindPoints
{
    public Transform WeaponHand;
    public Transform W_BP_01;
    public Transform W_BP_02;
    public Transform W_BP_03;
    public Transform W_BP_04;
    public Transform W_BP_05;
}
