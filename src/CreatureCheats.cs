/*
 * Tames or kills nearby creatures while the creature-controls setting is on. Nearby gathers up to
 * 20 eligible characters within 25 units of the local player and sends their network ids through
 * NearbyCheats.Request, then reports the returned count or a failure. ApplyNearby checks each
 * creature again and acts only when this client owns it. Both paths use the same private Eligible
 * check. The Controls setting is created in Init and cleared through the Ledger entry, after which
 * Enabled reads false.
 */
using System;
using System.Collections.Generic;
using CyriBex.Core;
using UI = CyriBex.UI;
using UnityEngine;

namespace CyriBex.Cheats
{
  /// <summary>Pure eligibility rules.  This intentionally carries no Unity/Valheim object
  /// references.</summary>
  public static class CreatureCheatRules
  {
    public const float Radius = 25f;
    public const int Limit = 20;
    /// <summary>
    /// Players, dead, already tamed and boss creatures are never affected.
    /// </summary>
    public static bool Eligible(bool player, bool dead, bool tamed, bool boss) => !player && !dead && !tamed && !boss;
    public static bool CanKill(bool hasAi, bool enemy, bool passive) => hasAi && SafeRules.IsHostile(false, false, enemy, passive);
  }

  /// <summary>Nearby creature cheats.  Only valid identifiers are mutated on their
  /// network owner.</summary>
  internal static class CreatureCheats
  {
    internal static Setting<bool> Controls { get; private set; }
    /// <summary>
    /// Enabled is false while Controls is null, because both null-conditional reads then come out
    /// false.
    /// </summary>
    internal static bool Enabled =>
      CheatsActions.Ready && CheatPolicyRules.Enabled(Controls?.Value == true, Controls?.Editable == true, false);

    internal static void Init(SettingsPage page)
    {
      Controls = page.Toggle("creature_controls", "Creature controls", false, SettingPolicy.ServerOverride, true);
      Ledger.Add("cheats creature controls", () => Controls = null);
    }

    // Clear the day-despawn and event-creature flags, then use Valheim's native tame path.
    internal static void Tame(Tameable tameable)
    {
      KeepTame(tameable.m_monsterAI);
      tameable.Tame();
    }

    // Keeps a tamed creature from despawning as an event creature.
    private static void KeepTame(MonsterAI ai)
    {
      ai.SetDespawnInDay(false);
      ai.SetEventCreature(false);
    }

    internal static void Nearby(bool tame, Action<string> completed)
    {
      // -1 is passed to Failure when the feature is disabled.
      if (!Enabled) { completed(NearbyCheats.Failure(-1)); return; }
      Player owner = Player.m_localPlayer;
      List<Character> found = new List<Character>(); Character.GetCharactersInRange(owner.transform.position, CreatureCheatRules.Radius, found);
      List<ZDOID> ids = new List<ZDOID>();
      foreach (Character candidate in found)
      {
        if (!Eligible(candidate, owner, tame, out _)) continue;
        // Collection stops at the 20-creature limit, even if more creatures are in range.
        ids.Add(candidate.GetZDOID()); if (ids.Count == CreatureCheatRules.Limit) break;
      }
      NearbyCheats.Request(tame ? NearbyCheats.ActionKind.Tame : NearbyCheats.ActionKind.Kill, ids, count =>
      {
        // A negative count means the request failed; the tame stat goes up only for a positive
        // count.
        if (tame && count > 0) Game.instance.IncrementPlayerStat(PlayerStatType.CreatureTamed, count);
        completed(count < 0 ? NearbyCheats.Failure(count) : tame ? Lang.T("cheats.tamed_nearby", "Tamed: {0}.", count) : Lang.T("cheats.killed_nearby", "Killed: {0}.", count));
      });
    }

    internal static bool ApplyNearby(Character creature, Player player, bool tame)
    {
      // A creature that has become ineligible since the request, or that is owned by another
      // client, is skipped and does not count.
      if (!Eligible(creature, player, tame, out Tameable tameable) || !creature.m_nview.IsOwner()) return false;
      if (tame)
      {
        MonsterAI monsterAI = tameable.m_monsterAI;
        KeepTame(monsterAI);
        monsterAI.MakeTame();
        // Returns false when MakeTame did not leave the creature tamed, so no effect or message is
        // shown.
        if (!creature.IsTamed()) return false;
        Transform t = creature.transform; tameable.m_tamedEffect.Create(t.position, t.rotation);
        Player nearby = Player.GetClosestPlayer(t.position, 30f);
        if (nearby != null) nearby.Message(MessageHud.MessageType.Center, creature.m_name + " $hud_tamedone");
      }
      else { creature.SetHealth(0f); creature.CheckDeath(); }
      return true;
    }

    private static bool Eligible(Character creature, Player player, bool tame, out Tameable tameable)
    {
      tameable = null;
      if (creature == null || creature.m_nview == null || !creature.m_nview.IsValid() ||
          !CreatureCheatRules.Eligible(creature.IsPlayer(), creature.IsDead() || creature.GetHealth() <= 0f,
            creature.IsTamed(), creature.IsBoss())) return false;
      if (tame)
      {
        tameable = creature.GetComponent<Tameable>();
        // Taming needs a Tameable that has a MonsterAI, because KeepTame and MakeTame act on that
        // AI.
        return tameable != null && tameable.m_monsterAI != null;
      }
      BaseAI ai = creature.GetBaseAI();
      // A null player counts as an enemy. Animals and passive-aggressive monsters that are not
      // aggravated are marked passive, and only creatures with a base AI can be killed.
      return CreatureCheatRules.CanKill(ai != null, player == null || BaseAI.IsEnemy(player, creature),
        ai is AnimalAI || (ai is MonsterAI monster && monster.m_passiveAggresive && !monster.IsAggravated()));
    }
  }
}
