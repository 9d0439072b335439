/*
 * Holds the stateless rules for mining a whole ore vein: whether a pass may start, whether a
 * strike really took health, which objects count as mineable deposits or rock, whether a new face
 * continues an old one, and how much work to do per step. Callers pass in every flag and number,
 * so each rule can be checked on its own.
 */
using System;

namespace CyriBex.Cheats;

/// <summary>Pure vein rules: repeated ore remains mineable, rock and wood do not.</summary>
public static class VeinMiningRules
{
    /// <summary>
    /// PiecesPerFrame is the per-frame work limit, and PiecesPerRemoteBatch caps BatchSize whenever
    /// the caller does not own the object.
    /// </summary>
    public const int PiecesPerFrame = 8;
    public const int PiecesPerRemoteBatch = 2;
    public const float ReceiptSeconds = 3;

    public static bool CanStart(bool primary, bool tier, bool access, float pickaxe, float damage, float health)
    {
        // All six inputs must hold, so a zero pickaxe value, zero damage or an already destroyed
        // target each stop the pass before it begins.
        return primary && tier && access && pickaxe > 0 && damage > 0 && health > 0;
    }

    public static bool Accepted(float before, float after, float expected)
    {
        // A strike counts only if health fell and the fall reaches the expected damage within
        // 0.001. For example, 50 to 40 with 10 expected passes, but 50 to 40.5 fails.
        return after < before && before - after >= expected - .001f;
    }

    public static bool NearSwing(float distanceSquared)
    {
        // The input is a squared distance, so 36 means a radius of 6 units.
        return distanceSquared <= 36f;
    }

    public static bool CanSend(bool access, float health)
    {
        return access && health > 0;
    }

    public static int BatchSize(int budget, bool localOwner)
    {
        // An owner keeps its whole budget, and anyone else gets at most 2. A budget of 8 gives 8
        // locally and 2 remotely.
        return localOwner ? budget : Math.Min(budget, PiecesPerRemoteBatch);
    }

    /// <summary>Deposits own their ore faces. Their broad rock layer must not remove the face.</summary>
    public static bool MineableDeposit(
        bool protectedObject,
        bool dropsItems,
        HitData.DamageModifier pickaxe,
        HitData.DamageModifier chop)
    {
        // The pickaxe must not be Immune or Ignore. The deposit then qualifies if chopping is
        // blocked, the two modifiers differ, or it drops nothing. For example, pickaxe Weak and
        // chop Weak with drops gives false.
        return !protectedObject && !Blocks(pickaxe) &&
            (Blocks(chop) || pickaxe != chop || !dropsItems);
    }

    /// <summary>Ordinary rock writes the mine key on the impact sphere. Other tools block that node.</summary>
    public static bool MineableSolid(
        bool protectedObject,
        bool defaultDamageType,
        bool splits,
        bool dropsItems,
        HitData.DamageModifier pickaxe,
        HitData.DamageModifier chop,
        HitData.DamageModifier pierce)
    {
        // After the protection, damage-type and pickaxe checks, any one of three cases is enough:
        // the object splits; the pickaxe is Normal, chopping is blocked, and either pierce is not
        // Normal or the object drops items; or the pickaxe is Weak and either chop is Weak or
        // pierce is Resistant.
        return !protectedObject && defaultDamageType && !Blocks(pickaxe) &&
            (splits || (pickaxe == HitData.DamageModifier.Normal && Blocks(chop) &&
                (pierce != HitData.DamageModifier.Normal || dropsItems)) ||
            (pickaxe == HitData.DamageModifier.Weak && (chop == HitData.DamageModifier.Weak ||
                pierce == HitData.DamageModifier.Resistant)));
    }

    /// <summary>A newly created face must pass the same proximity and facing test; an incidental
    /// strike near an old mine cannot reset its reel.</summary>
    public static bool IsSuccessor(bool seenBefore, bool sameCreator, bool samePrefab,
        float distanceSquared, float degrees)
    {
        // Both limits are tight: 0.0004 is squared, so the new face must lie within 0.02 units and
        // turn at most one degree.
        return !seenBefore && sameCreator && samePrefab &&
            distanceSquared <= 0.0004f && degrees <= 1f;
    }

    public static float SolidBonus(float health, float damage)
    {
        // Returns the damage still missing plus a margin of at least 0.001. Health 100 and damage
        // 30 give 70 + max(0.001, 0.0001) = 70.001, and health at or below damage gives 0.
        return health > damage ? health - damage + Math.Max(.001f, health * 1e-6f) : 0;
    }

    private static bool Blocks(HitData.DamageModifier modifier)
    {
        return modifier is HitData.DamageModifier.Immune or HitData.DamageModifier.Ignore;
    }
}
