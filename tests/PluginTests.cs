/*
 * Drives the plugin against the stub game, reaching its private Update and the pieces' private
 * ResetHighlight and RPC_Damage by reflection, to check the Building ladder, the eye button and
 * key, highlighting in range, and fortified pieces. The constructor puts every test in the same
 * state first: level 75, no key bound, eye on, an empty piece list, a Hammer with a piece table in
 * hand, and one second of frame. Time.time and Input.keyDown are static, so Frame moves one shared
 * clock forward and never resets it.
 */
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;
using VargheimProfessions;
using Xunit;

namespace VargheimBuilding.Tests;

// One class, as the tests share the game's static state; the plugin loads once, as BepInEx does.
public class PluginTests
{
    private static readonly Plugin s_plugin;
    /// <summary>
    /// A new player per test replaces Player.m_localPlayer and is never moved, so a piece's
    /// distance is the value given to Place.
    /// </summary>
    private readonly Player _player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();

    /// <summary>
    /// Runs once, so every test drives the same plugin.
    /// </summary>
    static PluginTests() { s_plugin = new GameObject("BepInEx").AddComponent<Plugin>(); }

    public PluginTests()
    {
        Api.Levels["Building"] = 75;
        Plugin.EyeKey.Value = KeyboardShortcut.Empty;
        Plugin.EyeOn = true;
        // Drops the pieces of earlier tests from the static list of instances.
        WearNTear.GetAllInstances().Clear();
        _player.m_rightItem = new ItemDrop.ItemData { m_dropPrefab = new GameObject("Hammer"), m_shared = { m_buildPieces = new PieceTable() } };
        Frame(1f);
    }

    private static object Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);

    /// <summary>
    /// The key counts as down for this one Update only, and Frame(0f) gives an Update with no time
    /// passing.
    /// </summary>
    private static void Frame(float seconds, string key = null)
    {
        Time.time += seconds;
        Input.keyDown = key;
        Call(s_plugin, "Update");
    }

    /// <summary>
    /// Ship and ZNetView exist before SetCreator runs, so the plugin's patch on that call can see
    /// them.
    /// </summary>
    private static WearNTear Place(float distance, bool ship = false)
    {
        var placed = new GameObject("piece") { transform = { position = new(0, 0, distance) } };
        placed.AddComponent<ZNetView>();
        var piece = placed.AddComponent<WearNTear>();
        if (ship) placed.AddComponent<Ship>();
        placed.AddComponent<Piece>().SetCreator(1);
        return piece;
    }

    private static bool Marked(WearNTear piece) => piece.GetComponent<ZNetView>().GetZDO().GetBool("vp_fort", false);

    /// <summary>
    /// Health starts at 100 and the hit is 100, so the result is the damage taken, for example 85
    /// when 15% is cut.
    /// </summary>
    private static float Hit(WearNTear piece, Character attacker)
    {
        Call(piece, "RPC_Damage", 0L, new HitData { m_damage = 100f, m_attacker = attacker });
        return 100f - piece.m_health;
    }

    [Fact]
    public void Load_RegistersLadderAndButton()
    {
        var perks = Api.Ladders["Building"];
        Assert.Equal(new[] { 25, 30, 35, 40, 45, 50, 60, 75 }, perks.Select(p => p.Level));
        Assert.Contains("within 15 m", perks[3].Text);
        Assert.Contains("15% less", perks[7].Text);
        var button = Assert.Single(Content.Actions);
        Assert.Equal(("Building", 40, "Builder's eye: on / off"), (button.Profession, button.Level, button.Label));
    }

    [Fact]
    public void Button_FlipsEyeAndNotesIt()
    {
        var notes = new System.IO.StringWriter();
        System.Console.SetOut(notes);
        Content.Actions[0].Click();
        Assert.False(Plugin.EyeOn);
        Assert.Contains("Builder's eye off.", notes.ToString());
    }

    [Fact]
    public void Key_TogglesEyeOnlyWhenSetWithPerkAndChatUnfocused()
    {
        Frame(0f, "F7");
        Assert.True(Plugin.EyeOn);
        Plugin.EyeKey.Value = new KeyboardShortcut("F7");
        Frame(0f);
        Frame(0f, "F7");
        Assert.False(Plugin.EyeOn);
        Chat.instance = new Chat { m_focus = true };
        // Chat focus here, and level 39 below the level-40 button, each keep F7 from turning the
        // eye back on.
        Frame(0f, "F7");
        Chat.instance = null;
        Api.Levels["Building"] = 39;
        Frame(0f, "F7");
        Assert.False(Plugin.EyeOn);
    }

    [Fact]
    public void Eye_LightsPiecesInRangeAndDarkensThemAtTheNextScanOutOfRange()
    {
        var near = Place(15f);
        var far = Place(15.5f);
        var ship = Place(5f, ship: true);
        Frame(1f);
        // Near must stay lit even after the game's own reset of the highlight.
        Call(near, "ResetHighlight");
        Assert.Equal((true, false, false), (near.m_highlighted, far.m_highlighted, ship.m_highlighted));
        near.transform.position = far.transform.position;
        // Moved to 15.5 m, near is still lit half a second later and dark only after a full
        // second, at the next scan.
        Frame(0.5f);
        Assert.True(near.m_highlighted);
        Frame(0.5f);
        Assert.False(near.m_highlighted);
    }

    /// <summary>
    /// Each case breaks one condition, eye off, level 39, or a tool not named Hammer, so the piece
    /// lit by the first frame must go dark.
    /// </summary>
    [Theory, InlineData(false, 75, "Hammer"), InlineData(true, 39, "Hammer"), InlineData(true, 75, "Cultivator")]
    public void Eye_DarkensEveryPieceWhenOffWithoutPerkOrHammer(bool eyeOn, int level, string tool)
    {
        var piece = Place(5f);
        Frame(1f);
        Plugin.EyeOn = eyeOn;
        Api.Levels["Building"] = level;
        _player.m_rightItem.m_dropPrefab.name = tool;
        Frame(1f);
        Assert.False(piece.m_highlighted);
    }

    [Fact]
    public void Fortify_MarksPiecesOfABuilderButNotShipsOrBelowItsLevel()
    {
        Assert.True(Marked(Place(5f)));
        Assert.False(Marked(Place(5f, ship: true)));
        Api.Levels["Building"] = 74;
        Assert.False(Marked(Place(5f)));
    }

    [Fact]
    public void Fortify_CutsOnlyMonsterHitsOnMarkedPieces()
    {
        var monster = new GameObject("Troll").AddComponent<Character>();
        var wolf = new GameObject("Wolf").AddComponent<Character>();
        wolf.m_tamed = true;
        Assert.Equal(85f, Hit(Place(5f), monster));
        Assert.Equal(new[] { 100f, 100f, 100f }, new[] { Hit(Place(5f), _player), Hit(Place(5f), wolf), Hit(Place(5f), null) });
        Api.Levels["Building"] = 0;
        Assert.Equal(100f, Hit(Place(5f), monster));
    }
}
