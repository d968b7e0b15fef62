// Does the game's part: faction defs, the mod's start, its settings window, then each event that the mod patches.
using NoInsectsPlease;
using RimWorld;
using System;
using System.Linq;
using UnityEngine;
using Verse;

// Builds a pawn kind whose race chain ends in a flesh type with the given defName.
PawnKindDef Kind(string name, string flesh) => new PawnKindDef { defName = name, race = new ThingDef { race = new RaceProperties { FleshType = new FleshTypeDef { defName = flesh } } } };
FactionDef Faction(string name, PawnKindDef kind) => new FactionDef { defName = name, pawnGroupMakers = [new PawnGroupMaker { options = [new PawnGenOption { kind = kind }] }] };
PawnKindDef beetle = Kind("Megascarab", "Insectoid"), villager = Kind("Villager", "Normal");
// Four factions: one insect by name alone, one only through its kind's Insectoid flesh, one plain,
// and one whose sole kind is null, so a missing link is tried too.
DefDatabase<FactionDef>.AllDefs.AddRange([Faction("Insect", villager), Faction("Swarm", beetle), Faction("Outlander", villager), Faction("Pirate", null)]);

var mod = new NoInsectsPleaseMod(new ModContentPack { RootDir = AppContext.BaseDirectory });
// Command-line arguments are queued as checkbox clicks, so naming a switch's label on the command
// line flips that switch during the draw below, and the change is then written out.
Listing_Standard.Clicks.AddRange(args);
mod.DoSettingsWindowContents(new Rect());
Console.WriteLine($"== {mod.SettingsCategory()} ==\n{string.Join("\n", Listing_Standard.Drawn)}");
mod.WriteSettings();

Console.WriteLine($"Infestation fired: {new IncidentWorker_Infestation().TryExecuteWorker()}");
new Page_CreateWorldParams().DoWindowContents(new Rect());
Console.WriteLine($"Hidden by the world-creation page: {string.Join(", ", DefDatabase<FactionDef>.AllDefs.Where(def => def.hidden).Select(def => def.defName))}");
Console.WriteLine($"Factions in the world: {string.Join(", ", FactionGenerator.GenerateFactionsIntoWorld().Select(def => def.defName))}");
var caves = new GenStep_Caves();
caves.Generate(new GenStepParams());
var hive = new Hive();
hive.SpawnInitial();
Console.WriteLine($"Caves made: {caves.cavesMade}; hive spawned: {hive.spawned}");
// One Insectoid kind and one plain kind; the mod's switches decide whether the first comes back as
// null.
foreach (var kind in new[] { beetle, villager })
    Console.WriteLine($"{kind.defName} generated: {PawnGenerator.GeneratePawn(new PawnGenerationRequest { KindDef = kind }) != null}");
