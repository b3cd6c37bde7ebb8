/*
 * Fills a title label and a colour-tagged description label from an ActionInfo. Only the default
 * hit is described: whether it heals or deals damage, its magnitude range, its hit count, its
 * element and who it targets. One "Applies …" line is added per distinct known status effect type,
 * then a line for extra charge turns. Heals from enemies use a different colour from player heals.
 * The label colour is set to white so the inline tags alone decide the colours.
 */
using Battle;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public class BattleUIAttackDescription : MonoBehaviour
{
    /// <summary>
    /// Inline label colour tags in [RRGGBB] form, closed by EndCol ("[-]"). NoCol renders plain
    /// text in black.
    /// </summary>
    private const string HitCol = "[B82603]";
    private const string FogHealCol = "[1F6528]";
    private const string AetherHealCol = "[D36BFF]";
    private const string EndCol = "[-]";
    private const string NoCol = "[000000]";
    private const string ElectricCol = "[FFFB64]";
    private const string FireCol = "[D03F12]";
    private const string WaterCol = "[1265D0]";
    private const string IceCol = "[6FE2DE]";

    public UILabel Title;
    public UILabel Description;

    public void Create([NotNull]ActionInfo actionInfo, string title, bool isEnemy, int chargeAmount = 0)
    {
        this.Title.text = title;
        int min = actionInfo.Hits.DefaultHit.Damage.Min;
        int max = actionInfo.Hits.DefaultHit.Damage.Max;
        int hitCount = actionInfo.Hits.HitCount;
        // A negative maximum marks the hit as a heal, and the sign is dropped below for display.
        bool isHealing = max < 0;
        // Heals use FogHealCol for enemies and AetherHealCol otherwise; damage always uses HitCol.
        string colour = isHealing ? isEnemy ? FogHealCol : AetherHealCol : HitCol;
        // After Abs, the bounds are swapped into order: a heal from -8 to -3 becomes 8 and 3, then
        // min 3 and max 8.
        min = Mathf.Abs(min);
        max = Mathf.Abs(max);
        int lower = Mathf.Min(min, max);
        max = Mathf.Max(min, max);
        min = lower;
        string dealsOrdHeals = NoCol + (isHealing ? "Heals" : "Deals") + EndCol;
        string points = "point" + (min != 1 || max != 1 ? "s" : string.Empty);
        string pointsOrDamage = NoCol + (isHealing ? "points" : "damage") + EndCol;

        string isHealingNumberMin = colour + min + EndCol;
        string isHealingNumberMax = colour + max + EndCol;
        string electricText = string.Empty;
        // Only damaging hits (a raw maximum above 0) name an element, and only Electric, Fire and
        // Water do so. Other types add no word.
        if (actionInfo.Hits.DefaultHit.Damage.Max >0)
        {
            switch (actionInfo.Hits.DefaultHit.Damage.Type)
            {
                case DamageType.Electric:
                    electricText = ElectricCol + "Electric " + EndCol;
                    break;
                case DamageType.Fire:
                    electricText = FireCol + "Fire " + EndCol;
                    break;
                case DamageType.Water:
                    electricText = WaterCol + "Water " + EndCol;
                    break;
            }
        }


        string targetingText = string.Empty;

        switch (actionInfo.Hits.DefaultHit.Target.Party)
        {
            case Target.PartyType.Other:
                switch (actionInfo.Hits.DefaultHit.Target.PartyMember)
                {
                    case Target.PartyMemberType.Primary:
                        targetingText = NoCol + " to target" + EndCol;
                        break;
                    case Target.PartyMemberType.Secondary:
                        targetingText = NoCol + " splash damage" + EndCol;
                        break;
                    case Target.PartyMemberType.All:
                        targetingText = NoCol + " to all enemies" + EndCol;
                        break;
                }
                break;
            case Target.PartyType.Self:
                switch (actionInfo.Hits.DefaultHit.Target.PartyMember)
                {
                    case Target.PartyMemberType.Primary:
                        targetingText = NoCol + " to self" + EndCol;
                        break;
                    case Target.PartyMemberType.Secondary:
                        targetingText = NoCol + " to allies" + EndCol;
                        break;
                    case Target.PartyMemberType.All:
                        targetingText = NoCol + " to all allies" + EndCol;
                        break;
                }
                break;
            // When both sides are hit, only PartyMemberType.All gets a phrase; Primary or
            // Secondary leaves the target text empty.
            case Target.PartyType.All:
                switch (actionInfo.Hits.DefaultHit.Target.PartyMember)
                {
                    case Target.PartyMemberType.Primary:
                        targetingText = string.Empty;
                        break;
                    case Target.PartyMemberType.Secondary:
                        targetingText = string.Empty;
                        break;
                    case Target.PartyMemberType.All:
                        targetingText = NoCol + " to everyone" + EndCol;
                        break;
                }
                break;
        }


        // A damage range of 3–8 hit twice with the Fire type reads "Deals 2x 3 - 8 Fire damage to
        // target". Equal bounds show one number, e.g. "Deals 5 damage to self". A single hit uses
        // a plain space in place of the "Nx" count.
        if (min != max)
        {
            var times = hitCount > 1 ? colour + " " + hitCount + "x" + EndCol : " ";
            this.Description.text = dealsOrdHeals + times + isHealingNumberMin + " " + NoCol + "-" + EndCol + " " +
                                    isHealingNumberMax + " " + electricText + pointsOrDamage + targetingText;
        }
        else
        {
            var times = hitCount > 1 ? colour + " " + hitCount + "x" + EndCol : " ";
            this.Description.text = dealsOrdHeals + times + isHealingNumberMax + " " + electricText + pointsOrDamage +
                                    targetingText;
        }

        // Tracks types already described, so a second effect of the same type adds no line, and
        // values outside the enum are skipped.
        var statusEffectDefnsUsedForTypes = new HashSet<StatusEffectType>();
        foreach (var statusEffect in actionInfo.StatusEffects)
        {
            if (!System.Enum.IsDefined(typeof(StatusEffectType), statusEffect.Defn.Type))
                continue;

            var type = statusEffect.Defn.Type;
            if (!statusEffectDefnsUsedForTypes.Add(type))
                continue;

            // Only Other and Self parties get a phrase here; a status effect aimed at
            // PartyType.All gets no target text.
            var partyText = string.Empty;
            switch (statusEffect.Target.Party)
            {
                case Target.PartyType.Other:
                    switch (statusEffect.Target.PartyMember)
                    {
                        case Target.PartyMemberType.Primary:
                            partyText = " to target";
                            break;
                        case Target.PartyMemberType.Secondary:
                            partyText = " to other enemies";
                            break;
                        case Target.PartyMemberType.All:
                            partyText = " to enemies";
                            break;
                    }
                    break;
                case Target.PartyType.Self:
                    switch (statusEffect.Target.PartyMember)
                    {
                        case Target.PartyMemberType.Primary:
                            partyText = " to self";
                            break;
                        case Target.PartyMemberType.Secondary:
                            partyText = " to allies";
                            break;
                        case Target.PartyMemberType.All:
                            partyText = " to self and allies";
                            break;
                    }
                    break;
            }

            this.Description.text += "\n" + NoCol + "Applies " + type.ToName() + partyText + EndCol;
        }

        // The charge count includes the turn the move fires, so only the turns beyond the first
        // are listed. A charge of 3 gives "2 extra turns to charge", while 1 or the default 0 adds
        // nothing.
        chargeAmount--;

        if (chargeAmount > 0)
        {
            string charges = "turn" + (chargeAmount != 1 ? "s" : string.Empty);
            this.Description.text += "\n" + NoCol + chargeAmount + " extra " + charges + " to charge" + EndCol;
        }

        this.Description.color = Color.white;
    }
}
