// Stand-in for the game's characters and items (global namespace): only the members the mod calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
}

public class Humanoid : Character
{
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public enum PlacementStatus { Valid }
    public string m_name = "Player";
    public string GetPlayerName() => m_name;
    public ZDOID GetZDOID() => GetComponent<ZNetView>() is ZNetView view && view.GetZDO() != null ? view.GetZDO().m_uid : ZDOID.None;
    public void UpdatePlacementGhost() { }
}

// Placeholders still to fill:
public class Attack{ public void DoMeleeAttack(){} public void ModifyDamage(){} }
public class HitData{ public struct DamageModifiers{} public enum DamageModifier{Normal} }
public class MonsterAI{}
public class Tameable{}
public class EffectList{ public void Create(){} }
