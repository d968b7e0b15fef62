/*
 * Tests the mod against the game stubs: a static constructor plays the game's start once, then
 * each fact sets the four switches on the shared settings and drives one game method, checking
 * whether it runs, what it hides or what it draws. The settings object, the DefDatabase list and
 * the stubs' click and draw lists are all static and shared, so parallel runs are turned off below
 * and every fact sets each switch it relies on first. Settings are written to and read from one
 * temporary folder made for the whole run.
 */
using HarmonyLib;
using NoInsectsPlease;
using RimWorld;
using System.IO;
using System.Linq;
using UnityEngine;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ModTests
{
    static readonly ModContentPack content = new ModContentPack { RootDir = Directory.CreateTempSubdirectory().FullName };
    static readonly NoInsectsPleaseMod mod;
    /// <summary>
    /// The four switches as they stood straight after start, captured before any fact can change
    /// the shared settings.
    /// </summary>
    static readonly (bool, bool, bool, bool) loaded;
    static NoInsectsPleaseSettings Settings => NoInsectsPleaseMod.settings;

    // The game's part, once: a saved file with one switch off and the rest missing, then the mod's start.
    static ModTests()
    {
        // The file name must be the settings type name plus .txt, as the stub builds it, or
        // GetSettings finds no file and all four switches keep their defaults.
        File.WriteAllText(Path.Combine(content.RootDir, "NoInsectsPleaseSettings.txt"), "disableCaves=False");
        mod = new NoInsectsPleaseMod(content);
        loaded = Switches(Settings);
    }

    static (bool, bool, bool, bool) Switches(NoInsectsPleaseSettings s) => (s.disableInfestations, s.removeInsectFactions, s.disableCaves, s.preventHiveSpawning);

    static void Switch(bool infestations, bool factions, bool caves, bool hives) =>
        (Settings.disableInfestations, Settings.removeInsectFactions, Settings.disableCaves, Settings.preventHiveSpawning) = (infestations, factions, caves, hives);

    static PawnKindDef Kind(string flesh) => new PawnKindDef { race = new ThingDef { race = new RaceProperties { FleshType = new FleshTypeDef { defName = flesh } } } };

    /// <summary>
    /// Replaces the faction list with one faction per name, whose only group maker has the paired
    /// kind as its only option, then returns the names that generation keeps; Zip stops at the
    /// shorter array.
    /// </summary>
    static string[] World(string[] names, PawnKindDef[] kinds)
    {
        DefDatabase<FactionDef>.AllDefs.Clear();
        DefDatabase<FactionDef>.AllDefs.AddRange(names.Zip(kinds, (name, kind) =>
            new FactionDef { defName = name, pawnGroupMakers = [new PawnGroupMaker { options = [new PawnGenOption { kind = kind }] }] }));
        return FactionGenerator.GenerateFactionsIntoWorld().Select(def => def.defName).ToArray();
    }

    [Fact]
    public void StartLoadsSettingsAndAppliesEveryPatch()
    {
        Assert.Contains("[No Insects Please] Mod loaded successfully! Insects be gone!", Log.Messages);
        Assert.Equal(7, Harmony.GetAllPatchedMethods().Count());
        Assert.Equal((true, true, false, true), loaded);
    }

    [Fact]
    public void SettingsWindowDrawsAndAClickFlipsItsSwitch()
    {
        Switch(true, true, true, true);
        Listing_Standard.Clicks.Add("Prevent insect hive spawning");
        mod.DoSettingsWindowContents(new Rect());
        Assert.Equal("No Insects Please", mod.SettingsCategory());
        // Eight rows, with the caves checkbox at index 4 and the note last, so these asserts pin
        // the row order; the click above works only if it matches the checkbox label exactly.
        Assert.Equal(8, Listing_Standard.Drawn.Count);
        Assert.StartsWith("[X] Disable cave generation (Prevents caves", Listing_Standard.Drawn[4]);
        Assert.StartsWith("Note:", Listing_Standard.Drawn[7]);
        Assert.False(Settings.preventHiveSpawning);
    }

    [Fact]
    public void SavedSettingsLoadBack()
    {
        Switch(false, true, false, true);
        mod.WriteSettings();
        // A fresh Mod over the same folder reads the file back, so the round trip goes through
        // disk rather than the shared static settings.
        Assert.Equal((false, true, false, true), Switches(new Mod(content).GetSettings<NoInsectsPleaseSettings>()));
    }

    // With its switch on the original is skipped; off, it runs.
    static void SkippedWhileOn(System.Func<bool> run, System.Action switchOff)
    {
        Switch(true, true, true, true);
        // All four switches are set on first, so switches left by an earlier fact cannot decide
        // the first run.
        Assert.False(run());
        switchOff();
        Assert.True(run());
    }

    [Fact]
    public void InfestationsAreSkippedWhileDisabled() =>
        SkippedWhileOn(() => new IncidentWorker_Infestation().TryExecuteWorker(), () => Settings.disableInfestations = false);

    [Fact]
    public void CavesAreSkippedWhileDisabled() =>
        SkippedWhileOn(() => { var caves = new GenStep_Caves(); caves.Generate(null); return caves.cavesMade; }, () => Settings.disableCaves = false);

    [Fact]
    public void HivesAreSkippedWhilePrevented() =>
        SkippedWhileOn(() => { var hive = new Hive(); hive.SpawnInitial(); return hive.spawned; }, () => Settings.preventHiveSpawning = false);

    // Insect by name or by a race of flesh type Insectoid; a missing link is no match.
    [Fact]
    public void WorldGenerationLeavesOutInsectFactions()
    {
        string[] names = ["Insect", "Swarm", "Outlander", "Pirate", "Tribe"];
        // Pirate has a null kind and Tribe a kind with no race; both must be kept rather than
        // throw.
        PawnKindDef[] kinds = [Kind("Normal"), Kind("Insectoid"), Kind("Normal"), null, new PawnKindDef()];
        Switch(true, false, true, true);
        Assert.Equal(names, World(names, kinds));
        Settings.removeInsectFactions = true;
        Assert.Equal(["Outlander", "Pirate", "Tribe"], World(names, kinds));
        var insect = DefDatabase<FactionDef>.AllDefs[0];
        // The removed faction is zeroed and no longer made at random, so the stub generator, which
        // keeps only defs with a required count or random making, leaves it out.
        Assert.Equal((0, 0, false, true), (insect.maxConfigurableAtWorldCreation, insect.requiredCountAtGameStart, insect.canMakeRandomly, insect.hidden));
    }

    [Fact]
    public void WorldCreationPageHidesFactionsNamedInsect()
    {
        Switch(true, false, true, true);
        // Insect and insectHive end up hidden while Swarm, insect only by flesh, does not: the
        // page goes by name alone and ignores case.
        World(["Insect", "insectHive", "Swarm"], [null, null, Kind("Insectoid")]);
        new Page_CreateWorldParams().DoWindowContents(new Rect());
        Assert.DoesNotContain(DefDatabase<FactionDef>.AllDefs, def => def.hidden);
        Settings.removeInsectFactions = true;
        new Page_CreateWorldParams().DoWindowContents(new Rect());
        Assert.Equal([true, true, false], DefDatabase<FactionDef>.AllDefs.Select(def => def.hidden && def.maxConfigurableAtWorldCreation + def.requiredCountAtGameStart == 0));
    }

    [Fact]
    public void InsectPawnsAreNotGeneratedWhileEitherSwitchIsOn()
    {
        bool Made(PawnKindDef kind) => PawnGenerator.GeneratePawn(new PawnGenerationRequest { KindDef = kind }) != null;
        foreach (var (infestations, hives) in new[] { (true, false), (false, true) })
        {
            Switch(infestations, true, true, hives);
            // Either switch alone stops the Insectoid kind, while a plain kind and a kind with no
            // race still come out.
            Assert.Equal([false, true, true], new[] { Kind("Insectoid"), Kind("Normal"), new PawnKindDef() }.Select(Made));
        }
        Switch(false, true, true, false);
        // With both off, the insect kind is made even though removeInsectFactions is on, so that
        // switch plays no part in pawn generation.
        Assert.True(Made(Kind("Insectoid")));
    }
}
