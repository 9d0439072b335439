/*
 * Extends a local player's pickaxe strike on a mineable rock into finishing hits on the rock's
 * remaining pieces. Harmony patches record the swing and its damage object. When the struck
 * MineRock5, MineRock or Destructible passes the VeinMiningRules checks, they capture a Run, and
 * after the original Damage has run they queue it into one coroutine on Game.instance. Each frame
 * the coroutine spends a shared piece budget, hitting pieces from top to bottom. When another peer
 * owns the target, it waits for their health to reach zero. A Destructible that spawns a deposit
 * is followed until its successor object appears. Effects of hits that MiningHit.IsVeinFollowUp
 * reports are suppressed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats {
internal static class VeinMining {
    internal static Setting<bool> Setting { get; private set; }
    /// <summary>
    /// Needs Init to have run without a later Disable, the setting to be editable, and its value to
    /// be on. Every stage rechecks this, so switching it off halts queued runs.
    /// </summary>
    private static bool Enabled => _active && Setting?.Editable == true && Setting.Value;

    /// <summary>
    /// Must run before any patch can fire. It creates the setting, subscribes SettingChanged, sets
    /// _active and applies every patch in Patches. The callback given to Ledger.Add disables the
    /// feature, unsubscribes and drops the setting.
    /// </summary>
    internal static void Init(SettingsPage page) {
        Setting = page.Toggle("vein_mining", "Vein mining", false, SettingPolicy.RestartRequired | SettingPolicy.ServerAuthoritative);
        Setting.Changed += SettingChanged;
        _active = true;
        var harmony = new Harmony("miteren.cyribex.cheats.vein-mining");
        global::CyriBex.Core.LedgerTrack.Patch(harmony, "cheats vein mining");
        Ledger.Add("cheats vein mining state", () => { Disable(); Setting.Changed -= SettingChanged; Setting = null; });
        harmony.PatchAll(typeof(Patches));
    }
    internal static void Enable() => _active = Setting != null;
    /// <summary>
    /// Clearing _swing as well makes a swing already in progress stop matching in TakeSwing.
    /// </summary>
    internal static void Disable() { _active = false; _swing = null; Stop(); }
    private static void SettingChanged() { if (!Enabled) Stop(); }
    /// <summary>
    /// _work is cleared before the coroutine stops, so Start and Process both treat the old work as
    /// gone.
    /// </summary>
    private static void Stop() { var runs = _work; _work = null; if (runs?.World != null) runs.World.StopCoroutine(runs.Coroutine); }
    /// <summary>
    /// Only the exact HitData that DirectHit recorded for the current swing qualifies, and it is
    /// cleared here so one strike starts at most one run. A nonzero radius marks an area hit and is
    /// refused, as are hits on disabled or inactive colliders.
    /// </summary>
    private static Player TakeSwing(HitData hit) {
        if (_swing == null || hit == null || hit != _swing.Hit) return null;
        _swing.Hit = null;
        var miner = Player.m_localPlayer;
        if (!Enabled || !CheatsActions.OwnsLocal(miner) || miner.IsTeleporting() || hit.GetAttacker() != miner || hit.m_hitCollider == null || hit.m_radius != 0f || ZNetScene.instance == null || ZNet.instance == null) return null;
        if (!hit.m_hitCollider.enabled || !hit.m_hitCollider.gameObject.activeInHierarchy) return null;
        return miner;
    }
    private static bool Protected(Component target)
        => target.GetComponentInParent<Piece>() || target.GetComponentInParent<WearNTear>() || target.GetComponentInParent<Container>()
            || target.GetComponentInParent<Character>() || target.GetComponentInParent<SpawnArea>() || target.GetComponentInParent<CreatureSpawner>()
            || target.GetComponentInParent<OfferingBowl>() || target.GetComponentInParent<TriggerPersistentEventOnDestroy>()
            || target.GetComponentInParent<ConditionalObject>();
    /// <summary>
    /// Snapshots the scene, network and owner so later checks can detect a change, and keeps its
    /// own clone of the hit. Deadline bounds how long the run waits for confirmations.
    /// </summary>
    private static Run NewRun(Player miner, ZNetView view, HitData hit) {
        if (miner == null || view == null || !view.IsValid() || !view.GetZDO().HasOwner()) return null;
        if (!VeinMiningRules.NearSwing((miner.transform.position - hit.m_point).sqrMagnitude)) return null;
        return new Run { Miner = miner, View = view, Owner = view.GetZDO().GetOwner(), Scene = ZNetScene.instance, Network = ZNet.instance,
            Hit = hit.Clone(), Deadline = Time.unscaledTime + VeinMiningRules.ReceiptSeconds };
    }
    private static bool WardAccess(Vector3 origin, Vector3 hitPoint) => PrivateArea.CheckAccess(hitPoint, 0f, false, false) && PrivateArea.CheckAccess(origin, 0f, false, false);
    /// <summary>
    /// Expected is the hit's damage after the target's resistances, computed on a clone so run.Hit
    /// keeps the raw values. CanStart also gets a melee, non-ranged pickaxe player hit, the tool
    /// tier result and PrivateArea access at both the target and the hit point.
    /// </summary>
    private static bool Eligible(Run run, int tier, HitData.DamageModifiers modifiers) {
        var hit = run.Hit; var resolved = hit.Clone(); resolved.ApplyResistance(modifiers, out _); run.Expected = resolved.GetTotalDamage();
        return VeinMiningRules.CanStart(hit.m_hitType == HitData.HitType.PlayerHit && !hit.m_ranged && hit.m_skill == Skills.SkillType.Pickaxes,
            hit.CheckToolTier(tier, false), WardAccess(run.View.transform.position, hit.m_point), resolved.m_damage.m_pickaxe,
            run.Expected, run.Before);
    }
    /// <summary>
    /// Exactly one of deposit and rock is passed. This runs in a prefix, so Before is the struck
    /// area's health before the original Damage applies the hit, and Accepted later compares
    /// against it.
    /// </summary>
    private static Run Capture(MineRock5 deposit, MineRock rock, HitData hit) {
        var run = NewRun(TakeSwing(hit), deposit != null ? deposit.m_nview : rock.m_nview, hit);
        if (run == null || (deposit != null ? deposit.m_hitAreas == null : rock.m_hitAreas == null)) return null;
        var modifiers = deposit != null ? deposit.m_damageModifiers : rock.m_damageModifiers;
        var drops = deposit != null ? deposit.m_dropItems : rock.m_dropItems;
        if (!VeinMiningRules.MineableDeposit(Protected(run.View), drops?.m_drops.Count > 0, modifiers.m_pickaxe, modifiers.m_chop)) return null;
        var collider = hit.m_hitCollider; var index = deposit != null ? deposit.GetAreaIndex(collider) : rock.GetAreaIndex(collider);
        if (index < 0) return null;
        run.Deposit = deposit; run.Rock = rock; run.First = index; run.ReadHealth(); run.Before = run.Health(index);
        return Eligible(run, deposit != null ? deposit.m_minToolTier : rock.m_minToolTier, modifiers) ? run : null;
    }
    /// <summary>
    /// Because hit arrives by ref in a prefix, the boosted clone built here is the hit the original
    /// Destructible.Damage receives. A run is returned only when m_spawnWhenDestroyed is a
    /// networked MineRock5 or MineRock prefab. Otherwise the stronger hit alone is the effect.
    /// </summary>
    private static Run BreakSolid(Destructible rock, ref HitData hit) {
        var run = NewRun(TakeSwing(hit), rock.m_nview, hit);
        if (run == null || rock.m_firstFrame || rock.m_destroyed || Game.instance == null || Projectile.FindHitObject(hit.m_hitCollider) != rock.gameObject) return null;
        var before = rock.m_spawnWhenDestroyed;
        var replacement = before != null && before.GetComponent<ZNetView>() != null && (before.GetComponent<MineRock5>() != null || before.GetComponent<MineRock>() != null);
        var modifiers = rock.m_damages; var drops = rock.GetComponent<DropOnDestroyed>()?.m_dropWhenDestroyed;
        if (!VeinMiningRules.MineableSolid(Protected(rock), rock.GetDestructibleType() == DestructibleType.Default,
            replacement, drops?.m_drops.Count > 0, modifiers.m_pickaxe, modifiers.m_chop, modifiers.m_pierce)) return null;
        // Full health scales with world level. Base 100, level 2 and multiplier 0.5 give 100 + 2 ×
        // 100 × 0.5 = 200, which is used as the default when the ZDO stores no health.
        var max = rock.m_health + Game.m_worldLevel * rock.m_health * Game.instance.m_worldLevelMineHPMultiplier;
        run.Before = run.View.GetZDO().GetFloat(ZDOVars.s_health, max);
        if (!Eligible(run, rock.m_minToolTier, modifiers)) return null;
        if (replacement) {
            if (ZDOMan.instance == null) return null;
            var split = new Split { Source = run.View.GetZDO().m_uid, Prefab = Utils.GetPrefabName(before).GetStableHashCode(), Position = rock.transform.position, Rotation = rock.transform.rotation };
            // Records every same-prefab object already in the sector, so Matches can exclude them
            // and accept only one that appears after the break.
            split.ReadSector(); foreach (var zdo in split.Sector) if (zdo.GetPrefab() == split.Prefab) split.Existing.Add(zdo.m_uid);
            run.Shell = split;
        }
        hit = hit.Clone(); hit.m_damage.m_damage += VeinMiningRules.SolidBonus(run.Before, run.Expected);
        if (replacement) hit.m_skillRaiseAmount = -1f;
        return replacement ? run : null;
    }
    /// <summary>
    /// Runs from the damage postfixes. A shell run skips the target checks because its deposit does
    /// not exist yet. A locally owned target must already show the first hit accepted, while a
    /// remote one waits for that in Advance. A second run on the same view is dropped, and a change
    /// of Game instance replaces the whole queue.
    /// </summary>
    private static void Start(Run run) {
        if (run == null || !CanContinuePlayer(run)) return;
        if (run.Shell == null && (!CanContinue(run) || run.View.IsOwner() && !run.Accepted())) return;
        if (_work?.Runs.Exists(pending => pending.View == run.View) == true) return;
        if (_work != null && _work.World == Game.instance) { _work.Runs.Add(run); return; }
        Stop(); var world = Game.instance; if (world == null) return; _work = new Work { World = world }; _work.Runs.Add(run);
        _work.Coroutine = world.StartCoroutine(Process(_work));
    }
    /// <summary>
    /// Rechecked before each step: the feature is on, the scene and network are unchanged, the
    /// miner is locally owned and not teleporting, and the miner is still within swing range of the
    /// original hit point.
    /// </summary>
    private static bool CanContinuePlayer(Run run) => Enabled && run.Scene != null && run.Scene == ZNetScene.instance && run.Network != null && run.Network == ZNet.instance
        && CheatsActions.OwnsLocal(run.Miner) && !run.Miner.IsTeleporting()
        && VeinMiningRules.NearSwing((run.Miner.transform.position - run.Hit.m_point).sqrMagnitude);
    /// <summary>
    /// Also requires a live, active target, a valid view still owned by the peer recorded at
    /// capture, and PrivateArea access at the target.
    /// </summary>
    private static bool CanContinue(Run run) => CanContinuePlayer(run) && run.Target != null && run.Target.gameObject.activeInHierarchy && run.View != null && run.View.IsValid()
        && run.View.GetZDO().GetOwner() == run.Owner && WardAccess(run.Target.transform.position, run.Hit.m_point);
    /// <summary>
    /// Fails while the broken rock's object survives with health above zero or under a new owner,
    /// or while no single successor is found; Advance retries until Deadline. On success the run is
    /// retargeted onto the new deposit and Shell is cleared. Pieces is set directly, and is empty
    /// if the hit cannot mine it, so Accepted is never awaited here.
    /// </summary>
    private static bool FindPieces(Run run) {
        var split = run.Shell; if (ZDOMan.instance == null) return false;
        var source = ZDOMan.instance.GetZDO(split.Source);
        if (source != null && (source.GetOwner() != run.Owner || source.GetFloat(ZDOVars.s_health, run.Before) > 0f)) return false;
        split.ReadSector(); ZDO found = null;
        // Two candidates make the match ambiguous, so this attempt fails instead of picking one.
        foreach (var zdo in split.Sector) if (split.Matches(zdo, run.Owner)) { if (found != null) return false; found = zdo; }
        if (found == null || !found.HasOwner()) return false;
        var view = run.Scene.FindInstance(found); if (view == null || !view.IsValid()) return false;
        var deposit = view.GetComponent<MineRock5>(); var rock = view.GetComponent<MineRock>();
        if (deposit != null ? deposit.m_hitAreas == null : rock == null || rock.m_hitAreas == null) return false;
        var modifiers = deposit != null ? deposit.m_damageModifiers : rock.m_damageModifiers;
        var drops = deposit != null ? deposit.m_dropItems : rock.m_dropItems;
        run.View = view; run.Owner = found.GetOwner(); run.Deposit = deposit; run.Rock = rock; run.Shell = null; run.ReadHealth();
        var tier = deposit != null ? deposit.m_minToolTier : rock.m_minToolTier; var hit = run.Hit.Clone(); hit.ApplyResistance(modifiers, out _);
        run.Pieces = run.Hit.CheckToolTier(tier, false) && hit.m_damage.m_pickaxe > 0f && VeinMiningRules.MineableDeposit(Protected(view), drops?.m_drops.Count > 0, modifiers.m_pickaxe, modifiers.m_chop) ? Collect(run) : new List<int>();
        return true;
    }
    /// <summary>
    /// Yields before each pass, so runs begin the frame after Start. It quits once _work has been
    /// replaced or the world has changed. All runs share one PiecesPerFrame budget per frame, and
    /// finished runs are removed in place. The finally clears _work only while it still points at
    /// this work.
    /// </summary>
    private static IEnumerator Process(Work work) {
        try {
            while (work.Runs.Count > 0) {
                yield return null; if (_work != work || work.World != Game.instance) yield break; var budget = VeinMiningRules.PiecesPerFrame;
                for (var i = 0; i < work.Runs.Count;) if (Advance(work.Runs[i], ref budget)) work.Runs.RemoveAt(i); else i++;
            }
        } finally { if (_work == work) _work = null; }
    }
    /// <summary>
    /// Returns true when the run is finished or abandoned. The waiting states (successor not found,
    /// first hit not yet accepted, remote hits not yet landed) end only once Deadline passes.
    /// </summary>
    private static bool Advance(Run run, ref int budget) {
        var now = Time.unscaledTime;
        if (run.Shell != null) { if (!CanContinuePlayer(run) || !WardAccess(run.Shell.Position, run.Hit.m_point)) return true; if (!FindPieces(run)) return now >= run.Deadline; }
        if (!CanContinue(run)) return true;
        run.ReadHealth();
        if (run.Pieces == null) { if (!run.Accepted()) return now >= run.Deadline; run.Pieces = Collect(run); if (run.Pieces.Count == 0) return true; }
        // With a remote owner, the pieces already hit are tracked until their replicated health
        // reaches zero, and the next batch waits for that.
        if (run.InFlight.Count > 0) { if (run.InFlight.Exists(index => run.Health(index) > 0f)) return now >= run.Deadline; run.InFlight.Clear(); }
        var local = run.View.IsOwner(); var allowed = VeinMiningRules.BatchSize(budget, local);
        while (allowed > 0 && run.Next < run.Pieces.Count && CanContinue(run)) {
            var index = run.Pieces[run.Next++]; var collider = run.Collider(index);
            // Skipped pieces still advance Next, so they are never retried.
            if (collider == null || !collider.enabled || !collider.gameObject.activeInHierarchy) continue;
            var point = collider.bounds.center; var health = run.Health(index);
            if (!VeinMiningRules.CanSend(PrivateArea.CheckAccess(point, 0f, false, false), health)) continue;
            Send(run, collider, point, health); allowed--; budget--; if (!local) run.InFlight.Add(index);
        }
        // After each remote batch, Deadline moves forward so the wait is measured from the latest
        // send.
        if (run.InFlight.Count > 0) run.Deadline = now + VeinMiningRules.ReceiptSeconds;
        return run.Next == run.Pieces.Count && run.InFlight.Count == 0;
    }
    /// <summary>
    /// Keeps hit areas that have an active collider and positive health, ordered by collider center
    /// height with the highest first. If any one of them lies where PrivateArea access is denied,
    /// the whole target is given up with an empty list.
    /// </summary>
    private static List<int> Collect(Run run) {
        var pieces = new List<(int Index, float Height)>();
        for (var i = 0; i < run.Count; i++) {
            var c = run.Collider(i);
            if (c == null || !c.enabled || !c.gameObject.activeInHierarchy || run.Health(i) <= 0f) continue;
            var p = c.bounds.center; if (!PrivateArea.CheckAccess(p, 0f, false, false)) return new List<int>(); pieces.Add((i, p.y));
        }
        pieces.Sort((left, right) => right.Height.CompareTo(left.Height)); return pieces.ConvertAll(piece => piece.Index);
    }
    /// <summary>
    /// Adding the piece's current health to the generic damage on a clone of the original hit aims
    /// to finish that piece at its collider center. These hits pass through the Damage prefixes
    /// too, but TakeSwing rejects them because they are not the recorded swing hit.
    /// </summary>
    private static void Send(Run run, Collider collider, Vector3 point, float health) {
        var hit = run.Hit.Clone(); hit.m_damage.m_damage += health; hit.m_hitCollider = collider; hit.m_point = point;
        hit.m_radius = 0f; hit.m_pushForce = 0f; hit.m_statusEffectHash = 0; hit.m_skillRaiseAmount = -1f;
        if (run.Deposit != null) run.Deposit.Damage(hit); else run.Rock.Damage(hit);
    }
    /// <summary>
    /// Sets _quiet to the target's effect lists for follow-up hits, or clears it otherwise. The
    /// previous value is returned so the finalizer can restore it after nested calls.
    /// </summary>
    private static (EffectList Impact, EffectList Broken) QuietEffects(HitData hit, EffectList impact, EffectList broken) {
        var previous = _quiet;
        _quiet = MiningHit.IsVeinFollowUp(hit) ? (impact, broken) : default;
        return previous;
    }
    private sealed class Swing { internal Attack Attack; internal HitData Hit; }
    /// <summary>
    /// One target tracked across frames. Its members use Deposit when it is set and fall back to
    /// Rock otherwise.
    /// </summary>
    private sealed class Run {
        internal Player Miner;
        internal ZNetScene Scene; internal ZNet Network; internal MineRock5 Deposit; internal MineRock Rock;
        internal ZNetView View; internal long Owner;
        internal HitData Hit; internal int First; internal float Before, Expected, Deadline;
        /// <summary>
        /// Shell is set only while a broken rock's successor is awaited. Pieces stays null until
        /// the first hit is accepted, and Next indexes into Pieces.
        /// </summary>
        internal Split Shell; internal readonly List<int> InFlight = new(2); internal List<int> Pieces; internal int Next;
        string _healthData; float[] _observedHealth;
        internal Component Target => Deposit != null ? Deposit : (Component)Rock;
        internal int Count => Deposit != null ? Deposit.m_hitAreas.Count : Rock.m_hitAreas.Length;
        internal Collider Collider(int index) => Deposit != null ? Deposit.GetHitArea(index)?.m_collider : Rock.GetHitArea(index);
        /// <summary>
        /// For a deposit, health that ReadHealth parsed from the ZDO wins when present, and the
        /// local area value is used otherwise. A rock reads a per-area key from its ZDO, defaulting
        /// to its full health.
        /// </summary>
        internal float Health(int index) => Deposit != null ? (_observedHealth == null || index >= _observedHealth.Length ? Deposit.m_hitAreas[index].m_health : _observedHealth[index]) : View.GetZDO().GetFloat("Health" + index.ToString(), Rock.GetHealth());
        internal bool Accepted() => VeinMiningRules.Accepted(Before, Health(First), Expected);
        internal void ReadHealth() {
            if (Deposit == null) return;
            // The owner reloads from its ZDO but puts m_lastDataRevision back, so this forced load
            // leaves the game's own revision comparison unchanged.
            if (View.IsOwner()) { var revision = Deposit.m_lastDataRevision; Deposit.LoadHealth(); Deposit.m_lastDataRevision = revision; return; }
            // Other peers parse the replicated string themselves, skipping the work when it is
            // unchanged. An empty string leaves no observed values, so Health falls back to the
            // local areas.
            var data = View.GetZDO().GetString(ZDOVars.s_health); if (data == _healthData) return; _healthData = data; _observedHealth = null;
            // The stored count is capped at Count so indexes stay inside the live hit area list.
            if (data.Length == 0) return; var package = new ZPackage(data); _observedHealth = new float[Math.Min(package.ReadInt(), Count)];
            for (var i = 0; i < _observedHealth.Length; i++) _observedHealth[i] = package.ReadSingle();
        }
    }
    /// <summary>
    /// Describes the object a breaking rock should become: its prefab hash, its pose, and the IDs
    /// of same-prefab objects that existed beforehand.
    /// </summary>
    private sealed class Split {
        internal ZDOID Source; internal int Prefab; internal Vector3 Position; internal Quaternion Rotation;
        internal readonly HashSet<ZDOID> Existing = new(); internal readonly List<ZDO> Sector = new();
        internal void ReadSector() {
            var z = ZoneSystem.GetZone(Position); var distance = default(global::SimulationDistance);
            Sector.Clear(); ZDOMan.instance.FindSectorObjects(z, distance, Sector, null);
        }
        internal bool Matches(ZDO zdo, long owner)
            => VeinMiningRules.IsSuccessor(Existing.Contains(zdo.m_uid), zdo.m_uid.UserID == owner,
                zdo.GetPrefab() == Prefab, (zdo.GetPosition() - Position).sqrMagnitude, Quaternion.Angle(zdo.GetRotation(), Rotation));
    }
    /// <summary>
    /// The single run queue, bound to the Game that hosts its coroutine.
    /// </summary>
    private sealed class Work { internal Game World; internal Coroutine Coroutine; internal readonly List<Run> Runs = new(); }
    private static Swing _swing;
    private static Work _work;
    /// <summary>
    /// Thread-static, so suppression set on one thread does not affect effects created on another.
    /// </summary>
    [ThreadStatic] private static (EffectList Impact, EffectList Broken) _quiet;
    private static bool _active;

    private static class Patches {
        [HarmonyPatch(typeof(Attack), nameof(Attack.DoMeleeAttack)), HarmonyPrefix]
        private static void SwingStart(Attack __instance, out Swing __state) {
            __state = _swing;
            _swing = Enabled && CheatsActions.OwnsLocal(__instance.m_character) && __instance.GetWeapon()?.m_shared.m_skillType == Skills.SkillType.Pickaxes
                ? new Swing { Attack = __instance } : null;
        }
        [HarmonyPatch(typeof(Attack), nameof(Attack.DoMeleeAttack)), HarmonyFinalizer]
        private static void SwingEnd(Swing __state) => _swing = __state;
        [HarmonyPatch(typeof(Attack), nameof(Attack.ModifyDamage)), HarmonyPostfix]
        private static void DirectHit(Attack __instance, HitData hitData) { if (_swing?.Attack == __instance) _swing.Hit = hitData; }

        /// <summary>
        /// Last priority lets other prefixes run first. The postfix starts the run only if the
        /// original Damage actually ran.
        /// </summary>
        [HarmonyPatch(typeof(MineRock5), nameof(MineRock5.Damage)), HarmonyPrefix, HarmonyPriority(Priority.Last)]
        private static void DepositHit(MineRock5 __instance, HitData hit, out Run __state) => __state = Capture(__instance, null, hit);
        [HarmonyPatch(typeof(MineRock5), nameof(MineRock5.Damage)), HarmonyPostfix]
        private static void DepositHitEnd(Run __state, bool __runOriginal) { if (__runOriginal) Start(__state); }
        [HarmonyPatch(typeof(MineRock), nameof(MineRock.Damage)), HarmonyPrefix, HarmonyPriority(Priority.Last)]
        private static void RockHit(MineRock __instance, HitData hit, out Run __state) => __state = Capture(null, __instance, hit);
        [HarmonyPatch(typeof(MineRock), nameof(MineRock.Damage)), HarmonyPostfix]
        private static void RockHitEnd(Run __state, bool __runOriginal) { if (__runOriginal) Start(__state); }
        [HarmonyPatch(typeof(Destructible), nameof(Destructible.Damage)), HarmonyPrefix, HarmonyPriority(Priority.Last)]
        private static void SolidHit(Destructible __instance, ref HitData hit, bool __runOriginal, out Run __state)
            => __state = __runOriginal ? BreakSolid(__instance, ref hit) : null;
        [HarmonyPatch(typeof(Destructible), nameof(Destructible.Damage)), HarmonyPostfix]
        private static void SolidHitEnd(Run __state, bool __runOriginal) { if (__runOriginal) Start(__state); }
        [HarmonyPatch(typeof(MineRock5), nameof(MineRock5.DamageArea)), HarmonyPrefix]
        private static void DepositEffects(MineRock5 __instance, HitData hit, out (EffectList, EffectList)? __state)
            => __state = QuietEffects(hit, __instance.m_hitEffect, __instance.m_destroyedEffect);
        [HarmonyPatch(typeof(MineRock), "RPC_Hit"), HarmonyPrefix]
        private static void RockEffects(MineRock __instance, HitData hit, out (EffectList, EffectList)? __state)
            => __state = QuietEffects(hit, __instance.m_hitEffect, __instance.m_destroyedEffect);
        [HarmonyPatch(typeof(MineRock5), nameof(MineRock5.DamageArea)), HarmonyFinalizer]
        private static void DepositEffectsEnd((EffectList, EffectList)? __state) { if (__state.HasValue) _quiet = __state.Value; }
        [HarmonyPatch(typeof(MineRock), "RPC_Hit"), HarmonyFinalizer]
        private static void RockEffectsEnd((EffectList, EffectList)? __state) => DepositEffectsEnd(__state);
        [HarmonyPatch(typeof(EffectList), nameof(EffectList.Create)), HarmonyPrefix]
        private static bool CreateEffect(EffectList __instance, ref GameObject[] __result, bool __runOriginal) {
            if (!__runOriginal) return false; if (__instance != _quiet.Impact && __instance != _quiet.Broken) return true;
            __result = Array.Empty<GameObject>(); return false;
        }
    }
}
}
