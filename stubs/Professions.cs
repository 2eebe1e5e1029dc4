// Stand-in for the Professions plugin: its ladders, window buttons, and the player's levels, set by the host.
using System;
using System.Collections.Generic;

namespace VargheimProfessions;

public static class Api
{
    public record Perk(int Level, string Name, string Text);
    public static readonly Dictionary<string, Perk[]> Ladders = new();
    public static readonly Dictionary<string, int> Levels = new();

    public static void RegisterLadder(string profession, string source, string text, params Perk[] perks) =>
        Ladders[profession] = perks;
    public static bool HasPerk(string profession, int level) => Levels.TryGetValue(profession, out var l) && l >= level;
    public static void Note(string text) => System.Console.WriteLine(text);
}

public static class Content
{
    // A button in a profession's window, locked below its level.
    public record Action(string Profession, int Level, string Label, Func<string> Run)
    {
        public bool Click() { if (!Api.HasPerk(Profession, Level)) return false; Run(); return true; }
    }
    public static readonly List<Action> Actions = new();

    public static void AddAction(string profession, int level, string label, Func<string> run) =>
        Actions.Add(new Action(profession, level, label, run));
}
