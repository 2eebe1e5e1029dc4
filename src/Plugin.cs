/*
 * Adds a Building ladder to the professions mod and implements two of its perks itself. Awake
 * binds the settings, registers the ladder and an on/off button, and applies the Harmony patches.
 * Update rescans once a second: while the eye is on, the perk is held and a hammer is out, it
 * highlights pieces within range and records them in s_lit, and a ResetHighlight prefix keeps
 * those pieces lit. Fortify tags the ZDO of each piece a perk holder places, and the damage prefix
 * then shrinks hits on tagged pieces from untamed non-player attackers.
 */
using System;
using System.Collections.Generic;
using BepInEx; using BepInEx.Configuration; using HarmonyLib; using UnityEngine;

namespace VargheimBuilding
{
    [BepInPlugin(Guid, "VargheimBuilding", Version)]
    [BepInDependency("fentetor.vargheim.professions", "0.4.0")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "fentetor.vargheim.building", Version = "1.0.0";
        private const string Prof = "Building";
        /// <summary>
        /// Skill levels at which the eye and Fortify perks unlock.
        /// </summary>
        internal static ConfigEntry<int> EyeLevel, FortLevel;
        internal static ConfigEntry<float> EyeRange, FortCut;
        internal static ConfigEntry<KeyboardShortcut> EyeKey;
        internal static bool EyeOn;
        /// <summary>
        /// Pieces this plugin has highlighted; KeepLit refuses to reset these while the eye is on.
        /// </summary>
        private static readonly HashSet<WearNTear> s_lit = new HashSet<WearNTear>();
        /// <summary>
        /// Time.time at which the next rescan may run.
        /// </summary>
        private float _next;
        private void Awake()
        {
            EyeLevel = Config.Bind("Perks", "BuildersEyeLevel", 40, "Builder's eye level.");
            EyeRange = Config.Bind("Perks", "BuildersEyeRange", 15f, "Builder's eye: show support on pieces within this range.");
            FortLevel = Config.Bind("Perks", "FortifyLevel", 75, "Fortify level.");
            FortCut = Config.Bind("Perks", "FortifyDamageReduction", 0.15f, "Fortify: pieces a builder places take this much less damage from monsters and raids.");
            EyeKey = Config.Bind("Keys", "BuildersEyeToggle", KeyboardShortcut.Empty, "Your own key to turn Builder's eye on and off (it only shows with a hammer in hand). Off by default; also in the Professions window.");

            // The eye and Fortify entries take their levels and texts from the config values read
            // here.
            VargheimProfessions.Api.RegisterLadder(Prof, "VargheimBuilding " + Version,
                "Modded build pieces (Balrond, FineWood, Glass, More Vanilla Build Prefabs) are for builders, by tier; vanilla pieces stay open. Smoothbrain Building: stronger, tougher pieces and less stamina with level.",
                new VargheimProfessions.Api.Perk(25, "Modded pieces I", "Wood and stone sets from the building mods."),
                new VargheimProfessions.Api.Perk(30, "Hammer wear", "Hammer wear -30% (Smoothbrain Building)."),
                new VargheimProfessions.Api.Perk(35, "Modded pieces II", "Stone and iron sets, decorative pieces."),
                new VargheimProfessions.Api.Perk(EyeLevel.Value, "Builder's eye", "With a hammer in hand, every piece within " + EyeRange.Value + " m shows its support colour. Toggle with your own key (Keys settings) or the button below; off by default."),
                new VargheimProfessions.Api.Perk(45, "Glass", "Glass pieces."),
                new VargheimProfessions.Api.Perk(50, "Free pieces", "Chance of free pieces (Smoothbrain Building)."),
                new VargheimProfessions.Api.Perk(60, "Master mason", "Black marble and late-game modded pieces."),
                new VargheimProfessions.Api.Perk(FortLevel.Value, "Fortify", "Pieces you place take " + Mathf.RoundToInt(FortCut.Value * 100f) + "% less damage from monsters and raids."));

            VargheimProfessions.Content.AddAction(Prof, EyeLevel.Value, "Builder's eye: on / off", delegate { Toggle(); return null; });
            // Only the nested Patches class is patched.
            new Harmony(Guid).PatchAll(typeof(Patches));
            Logger.LogInfo("VargheimBuilding " + Version + " loaded.");
        }

        private static void Toggle()
        {
            EyeOn = !EyeOn;
            VargheimProfessions.Api.Note("Builder's eye " + (EyeOn ? "on (shows with a hammer in hand)." : "off."));
            if (!EyeOn) Clear();
        }

        private static void Clear()
        {
            // Pieces are dropped from s_lit before ResetHighlight is called, so KeepLit no longer
            // blocks them even when EyeOn is still true, as it is when the perk or hammer check
            // fails in Update.
            var old = new List<WearNTear>(s_lit);
            s_lit.Clear();
            // ResetHighlight is invoked through reflection; destroyed pieces compare equal to null
            // and are skipped.
            foreach (var p in old) if (p != null) Traverse.Create(p).Method("ResetHighlight").GetValue();
        }

        private static bool HammerOut(Player p)
        {
            var w = p.GetCurrentWeapon();
            // A hammer is a weapon that has build pieces and a drop prefab whose name contains
            // "Hammer", ignoring case.
            return w != null && w.m_dropPrefab != null && w.m_shared.m_buildPieces != null &&
                   w.m_dropPrefab.name.IndexOf("Hammer", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void Update()
        {
            var p = Player.m_localPlayer;
            if (p == null) return;
            try
            {
                // its own key: toggles on press, not on a timer
                if (!EyeKey.Value.Equals(KeyboardShortcut.Empty) && EyeKey.Value.IsDown() &&
                    VargheimProfessions.Api.HasPerk(Prof, EyeLevel.Value))
                    if (Chat.instance == null || !Chat.instance.HasFocus())
                        if (!Console.IsVisible() && !TextInput.IsVisible())
                            Toggle();

                // Throttle: a scan at 10.3 s sets the next to 11.3 s, while key presses are still
                // checked every frame.
                if (Time.time < _next) return;
                _next = Time.time + 1f;

                if (!EyeOn || !VargheimProfessions.Api.HasPerk(Prof, EyeLevel.Value) || !HammerOut(p))
                {
                    // Losing any condition unlights everything at the next scan.
                    if (s_lit.Count > 0) Clear();
                    return;
                }
                var pp = p.transform.position;
                float r = EyeRange.Value;
                var list = new List<WearNTear>();
                // Destroyed or out-of-range pieces are collected first, because the set cannot
                // change while it is being enumerated; with a range of 15, a piece 16 m away is
                // unlit.
                foreach (var w in s_lit) if (w == null || Vector3.Distance(w.transform.position, pp) > r) list.Add(w);
                foreach (var w in list) { s_lit.Remove(w); if (w != null) Traverse.Create(w).Method("ResetHighlight").GetValue(); }
                foreach (var w in WearNTear.GetAllInstances())
                {
                    // Ships are skipped, both here and by both Fortify patches.
                    if (w == null || w.GetComponent<Ship>() != null) continue;
                    if (Vector3.Distance(w.transform.position, pp) > r) continue;
                    // The set ignores pieces already in it, while Highlight is called again on
                    // each scan.
                    s_lit.Add(w);
                    w.Highlight();
                }
            }
            catch (Exception e) { Logger.LogWarning(e.Message); }
        }

        [HarmonyPatch]
        internal static class Patches
        {
            /// <summary>
            /// Returning false skips the original ResetHighlight, so tracked pieces stay lit while
            /// the eye is on.
            /// </summary>
            [HarmonyPatch(typeof(WearNTear), "ResetHighlight"), HarmonyPrefix]
            private static bool KeepLit(WearNTear __instance) { return !EyeOn || !s_lit.Contains(__instance); }

            // Fortify mark: a builder with the perk marks each piece placed
            [HarmonyPatch(typeof(Piece), "SetCreator"), HarmonyPostfix]
            private static void Placed(Piece __instance)
            {
                try
                {
                    // Only pieces that have WearNTear and are not ships are marked.
                    if (__instance.GetComponent<WearNTear>() == null || __instance.GetComponent<Ship>() != null) return;
                    if (!VargheimProfessions.Api.HasPerk(Prof, FortLevel.Value)) return;
                    var view = __instance.GetComponent<ZNetView>();
                    // The mark sits on the ZDO, so it goes wherever the piece's network data goes.
                    if (view != null && view.IsValid()) view.GetZDO().Set("vp_fort", true);
                }
                catch { }
            }

            // prefix damage cut from a builder's fort pieces, against monsters and raids
            [HarmonyPatch(typeof(WearNTear), "RPC_Damage"), HarmonyPrefix]
            private static void Damage(WearNTear __instance, HitData hit)
            {
                try
                {
                    if (hit == null) return;
                    var a = hit.GetAttacker();
                    // No attacker, a player or a tamed creature leaves the hit unchanged.
                    if (a == null || a is Player || a.IsTamed()) return;
                    var view = __instance.GetComponent<ZNetView>();
                    // With a cut of 0.15 the hit is scaled by 0.85, so 100 damage becomes 85; any
                    // exception is swallowed and the original method runs as usual.
                    if (view != null && view.IsValid() && view.GetZDO().GetBool("vp_fort", false))
                        hit.ApplyModifier(1f - FortCut.Value);
                }
                catch { }
            }
        }
    }
}
