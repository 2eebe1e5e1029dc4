// The host's part, on the stand-ins in stubs/: loads the plugin, then runs commands from standard input.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using VargheimBuilding;
using VargheimProfessions;
using static System.Console;

// Finds only non-public instance methods, which is how the host reaches the plugin's Update and
// WearNTear's private ResetHighlight and RPC_Damage.
object Call(object target, string method, params object[] args) =>
    target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
// Adding the plugin registers the Building ladder and the button that the next lines read.
var plugin = new GameObject("BepInEx").AddComponent<Plugin>();
var player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
foreach (var perk in Api.Ladders["Building"]) WriteLine($"{perk.Level} {perk.Name}: {perk.Text}");
var button = Content.Actions[0];
WriteLine($"[{button.Label}] from {button.Level}");
var pieces = new List<WearNTear>();

for (string line; (line = ReadLine()) != null;)
{
    // The padding gives every command at least three arguments: "hold Hammer" splits to hold,
    // Hammer, _, _, so w[2] is not "pieces" and no piece table is set.
    var w = (line + " _ _ _").Split(' ', StringSplitOptions.RemoveEmptyEntries);
    switch (w[0])
    {
        case "level": Api.Levels["Building"] = int.Parse(w[1]); break;
        case "hold":
            player.m_rightItem = new ItemDrop.ItemData { m_dropPrefab = new GameObject(w[1]) };
            if (w[2] == "pieces") player.m_rightItem.m_shared.m_buildPieces = new PieceTable();
            break;
        case "place":
            // Pieces lie on the x axis and the player is never moved, so "place 12 ship" puts a
            // ship 12 m away.
            var placed = new GameObject(w[2] == "ship" ? "ship" : "piece") { transform = { position = new(float.Parse(w[1]), 0, 0) } };
            placed.AddComponent<ZNetView>();
            pieces.Add(placed.AddComponent<WearNTear>());
            // Ship and ZNetView are added before SetCreator, which the plugin patches, so the
            // patch can tell a ship and reach its ZDO.
            if (w[2] == "ship") placed.AddComponent<Ship>();
            placed.AddComponent<Piece>().SetCreator(1);
            break;
        case "button": if (!button.Click()) WriteLine("Locked until level " + button.Level); break;
        case "press":
        case "wait":
            // Frames of 0.1 s: the plugin's Update, then the game's own ResetHighlight on each piece.
            for (int i = 0; i < (w[0] == "press" ? 1 : float.Parse(w[1]) * 10); i++)
            {
                Time.time += 0.1f;
                Input.keyDown = w[0] == "press" ? w[1] : null;
                Call(plugin, "Update");
                foreach (var piece in pieces) Call(piece, "ResetHighlight");
            }
            break;
        case "hit":
            // "player" hits as a Player, "tamed" as a tamed Character, "none" with no attacker,
            // any other word as an untamed Character.
            var attacker = w[2] == "player" ? new GameObject(w[2]).AddComponent<Player>() : new GameObject(w[2]).AddComponent<Character>();
            attacker.m_tamed = w[2] == "tamed";
            // Piece numbers start at 1 as in the listing, so "hit 1 none 40" takes the first piece
            // from 100 to 60 health.
            Call(pieces[int.Parse(w[1]) - 1], "RPC_Damage", 0L, new HitData { m_damage = float.Parse(w[3]), m_attacker = w[2] == "none" ? null : attacker });
            break;
    }
    foreach (var p in pieces)
        WriteLine($"  {pieces.IndexOf(p) + 1} {p.name}: {Vector3.Distance(p.transform.position, player.transform.position)} m, " +
            $"{(p.m_highlighted ? "lit" : "dark")}, {(p.GetComponent<ZNetView>().GetZDO().GetBool("vp_fort", false) ? "fortified" : "plain")}, health {p.m_health}");
}
