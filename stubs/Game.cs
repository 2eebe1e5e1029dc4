// Stand-in for the game's own classes: what the plugin calls, and the state a host sets to drive it.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour { public bool m_tamed; public bool IsTamed() => m_tamed; }

public class Player : Character
{
    public static Player m_localPlayer;
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem;
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData { public GameObject m_dropPrefab; public SharedData m_shared = new(); }
    public class SharedData { public PieceTable m_buildPieces; }
}

public class PieceTable { }
public class Ship : MonoBehaviour { }

public class Piece : MonoBehaviour
{
    public long m_creator;
    // So that every call reaches the plugin's patch.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCreator(long uid) { m_creator = uid; }
}

public class ZNetView : MonoBehaviour
{
    private readonly ZDO _zdo = new();
    /// <summary>
    /// Always true here; in the game a view can lose its ZDO and report false.
    /// </summary>
    public bool IsValid() => _zdo != null;
    public ZDO GetZDO() => _zdo;
}

public class ZDO
{
    private readonly Dictionary<string, bool> _bools = new();
    public void Set(string name, bool value) { _bools[name] = value; }
    public bool GetBool(string name, bool defaultValue) => _bools.TryGetValue(name, out var v) ? v : defaultValue;
}

public class HitData
{
    public float m_damage;
    public Character m_attacker;
    public Character GetAttacker() => m_attacker;
    public void ApplyModifier(float multiplier) { m_damage *= multiplier; }
}

public class WearNTear : MonoBehaviour
{
    private static readonly List<WearNTear> s_allInstances = new();
    public float m_health = 100f;
    public bool m_highlighted;
    private void Awake() { s_allInstances.Add(this); }
    public static List<WearNTear> GetAllInstances() => s_allInstances;
    public void Highlight() { m_highlighted = true; }
    private void ResetHighlight() { m_highlighted = false; }
    /// <summary>
    /// Unlike the game's, this only subtracts the raw damage, with no resistances or checks.
    /// </summary>
    private void RPC_Damage(long sender, HitData hit) { m_health -= hit.m_damage; }
}

public class Chat { public static Chat instance; public bool m_focus; public bool HasFocus() => m_focus; }
public class Console { public static bool m_visible; public static bool IsVisible() => m_visible; }
public class TextInput { public static bool m_visible; public static bool IsVisible() => m_visible; }
