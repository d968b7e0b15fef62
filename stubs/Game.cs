// A stand-in for the game's assemblies, which cannot be had here: only the members that the mod and its example call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Verse;

namespace UnityEngine
{
    public struct Rect { }
}

namespace Verse
{
    public class ModContentPack { public string RootDir; }

    public class Mod
    {
        readonly ModContentPack content;
        ModSettings modSettings;

        public Mod(ModContentPack content) { this.content = content; }

        /// <summary>
        /// Settings go to a text file named after the settings type, in the mod's own folder, one
        /// key=value line each, unlike the game, which stores them as XML in its config folder.
        /// </summary>
        string SettingsFile => Path.Combine(content.RootDir, modSettings.GetType().Name + ".txt");

        // Makes T and, where its saved file exists, loads it through T's ExposeData.
        public T GetSettings<T>() where T : ModSettings, new()
        {
            modSettings = new T();
            if (File.Exists(SettingsFile))
            {
                Scribe_Values.loaded = File.ReadAllLines(SettingsFile).Select(l => l.Split('=')).ToDictionary(p => p[0], p => p[1]);
                modSettings.ExposeData();
                Scribe_Values.loaded = null;
            }
            return (T)modSettings;
        }

        public void WriteSettings()
        {
            Scribe_Values.saved = new Dictionary<string, string>();
            modSettings.ExposeData();
            File.WriteAllLines(SettingsFile, Scribe_Values.saved.Select(p => p.Key + "=" + p.Value));
        }

        public virtual void DoSettingsWindowContents(UnityEngine.Rect inRect) { }
        public virtual string SettingsCategory() => "";
    }

    public class ModSettings { public virtual void ExposeData() { } }

    public static class Scribe_Values
    {
        internal static Dictionary<string, string> saved, loaded;

        public static void Look<T>(ref T value, string label, T defaultValue)
        {
            if (loaded == null)
                saved[label] = value.ToString();
            else
                value = loaded.TryGetValue(label, out var text) ? (T)Convert.ChangeType(text, typeof(T)) : defaultValue;
        }
    }

    // Draws as text, one line a row; a click on a checkbox label, queued before the window is drawn, flips its bool.
    public class Listing_Standard
    {
        public static readonly List<string> Drawn = new List<string>(), Clicks = new List<string>();

        public void Begin(UnityEngine.Rect rect) => Drawn.Clear();
        public void Label(string label) => Drawn.Add(label);
        public void Gap() => Drawn.Add("");
        public void End() => Clicks.Clear();

        public void CheckboxLabeled(string label, ref bool checkOn, string tooltip)
        {
            if (Clicks.Remove(label))
                checkOn = !checkOn;
            Drawn.Add($"[{(checkOn ? "X" : " ")}] {label} ({tooltip})");
        }
    }

    public static class Log
    {
        public static readonly List<string> Messages = new List<string>();

        public static void Message(string text) { Messages.Add(text); Console.WriteLine(text); }
    }

    public static class DefDatabase<T> { public static readonly List<T> AllDefs = new List<T>(); }
    public class Def { public string defName; }
    public class FleshTypeDef : Def { }
    public class RaceProperties { public FleshTypeDef FleshType; }
    public class ThingDef : Def { public RaceProperties race; }
    public class PawnKindDef : Def { public ThingDef race; }
    public class Pawn { public PawnKindDef kindDef; }
    public struct PawnGenerationRequest { public PawnKindDef KindDef; }

    public static class PawnGenerator { public static Pawn GeneratePawn(PawnGenerationRequest request) => new Pawn { kindDef = request.KindDef }; }
}

namespace RimWorld
{
    public class FactionDef : Def
    {
        public List<PawnGroupMaker> pawnGroupMakers;
        public int maxConfigurableAtWorldCreation = 1, requiredCountAtGameStart = 1;
        public bool canMakeRandomly = true, hidden;
    }

    public class PawnGroupMaker { public List<PawnGenOption> options; }
    public class PawnGenOption { public PawnKindDef kind; }

    /// <summary>
    /// Always succeeds and takes no incident parms, unlike the game's worker, which can fail.
    /// </summary>
    public class IncidentWorker_Infestation { public bool TryExecuteWorker() => true; }

    public static class FactionGenerator
    {
        // Makes the world's factions: the required ones, and those that may be made at random.
        public static List<FactionDef> GenerateFactionsIntoWorld() =>
            DefDatabase<FactionDef>.AllDefs.Where(def => def.requiredCountAtGameStart > 0 || def.canMakeRandomly).ToList();
    }

    public class Page_CreateWorldParams { public void DoWindowContents(UnityEngine.Rect rect) { } }
    public class Hive { public bool spawned; public void SpawnInitial() => spawned = true; }
    public class GenStepParams { }
    public class GenStep_Caves { public bool cavesMade; public void Generate(GenStepParams parms) => cavesMade = true; }
    public class GenStep_ScatterThings { public void Generate(GenStepParams parms) { } }
}
