/*
 * Strips insect content from RimWorld by patching game methods with Harmony, each patch gated by
 * one of four saved boolean settings. The mod constructor loads the settings into a static field
 * and then applies every patch class in this assembly, and every patch reads that field at the
 * moment the patched method runs. A prefix that returns false makes Harmony skip the original
 * method, and where the method returns a value, the prefix supplies it through __result. The
 * settings window edits the same object through ref, so a change takes effect the next time a
 * patched method runs.
 */
using HarmonyLib;
using RimWorld;
using System.Linq;
using UnityEngine;
using Verse;

namespace NoInsectsPlease
{
    public class NoInsectsPleaseMod : Mod
    {
        /// <summary>
        /// Shared by every patch class, and null until the constructor assigns it.
        /// </summary>
        public static NoInsectsPleaseSettings settings;

        public NoInsectsPleaseMod(ModContentPack content) : base(content)
        {
            // Loaded before PatchAll, so any patched method that runs afterwards finds the field
            // set.
            settings = GetSettings<NoInsectsPleaseSettings>();
            
            var harmony = new Harmony("TordeTia.NoInsectsPlease");
            // Applies each class in this assembly that carries HarmonyPatch attributes.
            harmony.PatchAll();
            
            Log.Message("[No Insects Please] Mod loaded successfully! Insects be gone!");
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            Listing_Standard listingStandard = new Listing_Standard();
            listingStandard.Begin(inRect);
            
            listingStandard.Label("Configure which insect-related content to remove:");
            listingStandard.Gap();

            // Passing the field by ref means a click writes straight into the shared settings
            // object that the patches read.
            listingStandard.CheckboxLabeled("Disable all infestation incidents", 
                ref settings.disableInfestations, 
                "Prevents regular infestations, drill infestations, and all insect-spawning events");

            listingStandard.CheckboxLabeled("Remove insect factions from world generation", 
                ref settings.removeInsectFactions, 
                "Prevents insect factions from appearing on the world map");

            listingStandard.CheckboxLabeled("Disable cave generation", 
                ref settings.disableCaves, 
                "Prevents caves from generating (caves are where hives spawn)");

            listingStandard.CheckboxLabeled("Prevent insect hive spawning", 
                ref settings.preventHiveSpawning, 
                "Blocks insect hives from spawning anywhere");

            listingStandard.Gap();
            listingStandard.Label("Note: Changes take effect on new games or newly generated map areas.");

            listingStandard.End();
            base.DoSettingsWindowContents(inRect);
        }

        public override string SettingsCategory()
        {
            return "No Insects Please";
        }
    }

    public class NoInsectsPleaseSettings : ModSettings
    {
        /// <summary>
        /// All four flags start true, so a fresh install removes everything.
        /// </summary>
        public bool disableInfestations = true;
        public bool removeInsectFactions = true;
        public bool disableCaves = true;
        public bool preventHiveSpawning = true;

        public override void ExposeData()
        {
            // The same call saves or loads depending on the Scribe mode, and its third argument is
            // used when a key is absent, matching the field initializers.
            Scribe_Values.Look(ref disableInfestations, "disableInfestations", true);
            Scribe_Values.Look(ref removeInsectFactions, "removeInsectFactions", true);
            Scribe_Values.Look(ref disableCaves, "disableCaves", true);
            Scribe_Values.Look(ref preventHiveSpawning, "preventHiveSpawning", true);
            base.ExposeData();
        }
    }

    [HarmonyPatch(typeof(IncidentWorker_Infestation))]
    [HarmonyPatch("TryExecuteWorker")]
    public static class IncidentWorker_Infestation_Patch
    {
        /// <summary>
        /// Setting __result to false and returning false makes the incident report failure without
        /// running the original. When the flag is off, the original runs.
        /// </summary>
        static bool Prefix(ref bool __result)
        {
            if (NoInsectsPleaseMod.settings.disableInfestations)
            {
                __result = false;
                return false;
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(FactionGenerator))]
    [HarmonyPatch("GenerateFactionsIntoWorld")]
    public static class FactionGenerator_Patch
    {
        static void Prefix()
        {
            if (!NoInsectsPleaseMod.settings.removeInsectFactions)
                return;

            // A faction def matches if its defName contains "Insect" (case-sensitive) or any pawn
            // group option's race has the flesh type "Insectoid". The "== true" turns a null from
            // "?." into false, so a def with no pawnGroupMakers is matched only by name.
            var insectFactions = DefDatabase<FactionDef>.AllDefs.Where(def => 
                def.defName.Contains("Insect") || 
                def.pawnGroupMakers?.Any(pgm => 
                    pgm.options?.Any(o => o.kind?.race?.race?.FleshType?.defName == "Insectoid") == true
                ) == true
            ).ToList();

            foreach (var faction in insectFactions)
            {
                // These writes change the shared def objects themselves, and nothing in this code
                // puts the old values back.
                faction.maxConfigurableAtWorldCreation = 0;
                faction.requiredCountAtGameStart = 0;
                faction.canMakeRandomly = false;
                faction.hidden = true;
                
                Log.Message($"[No Insects Please] Disabled faction: {faction.defName}");
            }
        }
    }

    [HarmonyPatch(typeof(Page_CreateWorldParams))]
    [HarmonyPatch("DoWindowContents")]
    public static class Page_CreateWorldParams_Patch
    {
        /// <summary>
        /// This runs after every call of the world-parameters drawing method and reapplies the
        /// caps. It matches by name only, "Insect" or "insect", and leaves canMakeRandomly
        /// unchanged.
        /// </summary>
        static void Postfix()
        {
            if (!NoInsectsPleaseMod.settings.removeInsectFactions)
                return;

            var insectFactions = DefDatabase<FactionDef>.AllDefs.Where(def => 
                def.defName.Contains("Insect") || 
                def.defName.Contains("insect")
            ).ToList();

            foreach (var faction in insectFactions)
            {
                faction.maxConfigurableAtWorldCreation = 0;
                faction.requiredCountAtGameStart = 0;
                faction.hidden = true;
            }
        }
    }

    [HarmonyPatch(typeof(Hive))]
    [HarmonyPatch("SpawnInitial")]
    public static class Hive_SpawnInitial_Patch
    {
        static bool Prefix()
        {
            if (NoInsectsPleaseMod.settings.preventHiveSpawning)
            {
                return false;
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(GenStep_Caves))]
    [HarmonyPatch("Generate")]
    public static class GenStep_Caves_Patch
    {
        static bool Prefix()
        {
            if (NoInsectsPleaseMod.settings.disableCaves)
            {
                // Skips the whole cave step for any map generated while the flag is on.
                return false;
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(GenStep_ScatterThings))]
    [HarmonyPatch("Generate")]
    public static class GenStep_ScatterThings_Patch
    {
        /// <summary>
        /// Both paths return true, so scatter generation always runs unchanged.
        /// </summary>
        static bool Prefix(GenStepParams parms)
        {
            if (!NoInsectsPleaseMod.settings.preventHiveSpawning)
                return true;

            return true;
        }
    }

    [HarmonyPatch(typeof(PawnGenerator))]
    [HarmonyPatch("GeneratePawn", new[] { typeof(PawnGenerationRequest) })]
    public static class PawnGenerator_Patch
    {
        static bool Prefix(PawnGenerationRequest request, ref Pawn __result)
        {
            // The filter runs unless both flags are off. With preventHiveSpawning true and
            // disableInfestations false, the condition is false && true, which is false, so the
            // check below still runs.
            if (!NoInsectsPleaseMod.settings.preventHiveSpawning && 
                !NoInsectsPleaseMod.settings.disableInfestations)
                return true;

            if (request.KindDef?.race?.race?.FleshType?.defName == "Insectoid")
            {
                // Returning false with a null __result makes GeneratePawn yield null for insectoid
                // kinds.
                __result = null;
                return false;
            }
            
            return true;
        }
    }
}
