/*
 * One test a job, through the plug-in as the loader, the game and the player join it: the
 * example's Host loads the plug-in, the patches hand the stand-in controller to the panel, and the
 * commands click the panel's own elements. The plug-in's statics are process-wide, so the tests
 * run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using EquipmentSets.Example;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EquipmentSets.Tests
{
    /// <summary>
    /// Each test builds its own Host with Start, drives it with text commands through Run or with
    /// events sent straight to the panel's elements, and then checks the returned screen text or
    /// the files in the config folder.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// A new config folder with no sets, unless one is given (a restart); cfg replaces the
        /// settings file before the load.
        /// </summary>
        internal static Host Start(string dir = null, string lang = "en", string cfg = null)
        {
            // Without a folder, each call gets a new, unique temporary directory. A restart passes
            // the previous folder back in.
            dir = dir ?? Directory.CreateTempSubdirectory().FullName;
            // The empty JSON object is written only when no sets file exists yet, so a restart
            // keeps the sets that the previous Host saved.
            if (!File.Exists(Path.Combine(dir, "EquipmentSets.json")))
                File.WriteAllText(Path.Combine(dir, "EquipmentSets.json"), "{}");
            // The settings file written by an earlier load is overwritten here, so a test can
            // restart with edited values such as "Language = en".
            if (cfg != null)
                File.WriteAllText(Path.Combine(dir, Plugin.PluginGuid + ".cfg"), cfg);
            return new Host(dir, lang);
        }

        [Fact]
        public void Load_BindsTheSettingsDropsAnUnreadableFileAndLogs()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "EquipmentSets.json"), "{ not json");
            StringWriter log = new StringWriter();
            // Output is redirected before the load so that the messages printed while loading land
            // in the StringWriter.
            Console.SetOut(log);
            Start(dir);
            // Standard output is restored with AutoFlush so that later tests don't keep writing
            // into this test's StringWriter.
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            Assert.Contains("Could not read sets: ", log.ToString());
            Assert.Contains("Equipment Sets 1.1.0 loaded.", log.ToString());
            // Each line containing " = " is one key-value entry in the settings file written by
            // the load; seven are expected.
            Assert.Equal(7, File.ReadAllLines(Path.Combine(dir, Plugin.PluginGuid + ".cfg")).Count(l => l.Contains(" = ")));
        }

        [Fact]
        public void Panel_StandsLeftOfTheOpenInventoryWithARowAndASaveButtonPerSet()
        {
            Host host = Start();
            string screen = host.Run("open 1");
            Assert.Contains("Panel (top 120, right 1390):\n  | Equipment sets\n  | Set 1 (empty) [floppy]\n", screen);
            Assert.Contains("  | Set 4 (empty) [floppy]\n", screen);
            Assert.Equal("Click: equip — Double-click: rename", host.Find<Label>("Set 1").tooltip);
            Button save = host.Find<Button>(null);
            Assert.Equal("Save the current gear to this set", save.tooltip);
            // Single() also fails the test unless the save button holds exactly one child, and
            // that child must be the floppy image.
            Assert.Same(Icons.Floppy, ((Image)save.Children().Single()).image);
        }

        [Fact]
        public void Panel_IsNotShownForACharacterWhoCannotUseSets()
        {
            Host host = Start();
            // The first party member is put in combat before the inventory opens; the panel is
            // expected to stay hidden.
            host.Inventory.Party[0].Get<CharacterComponent>().InCombat = true;
            Assert.StartsWith("(no panel)", host.Run("open 1"));
        }

        [Fact]
        public void Save_StoresTheWornGearInTheSet()
        {
            Host host = Start();
            host.Run("open 1");
            string screen = host.Run("save 1");
            Assert.Contains("  | Set 1 [floppy]\n", screen);
            Assert.Contains("  | Set 1 saved (4 item(s)).\n", screen);
            // The sets file is read from the config path, the same folder that later tests pass to
            // Start to simulate a restart.
            Assert.Contains("\"sword-1\"", File.ReadAllText(Path.Combine(BepInEx.Paths.ConfigPath, "EquipmentSets.json")));
        }

        [Fact]
        public void Equip_PutsTheSetBackAndReports()
        {
            Host host = Start();
            host.Run("open 1");
            host.Run("save 1");
            host.Run("wear staff");
            host.Run("wear helmet");
            // The worn-gear text after "Worn:" is kept, so that clicking the empty Set 2 can be
            // checked to leave the gear unchanged.
            string worn = host.Run("drop shield").Split("Worn:")[1];
            Assert.EndsWith("Set 2 is empty: click the floppy disk first.\nWorn:" + worn, host.Run("click Set 2"));
            // Sending the click directly, without Run, lets the test see the "switching…" label;
            // the finished report only appears after the next Run.
            host.Find<Label>("Set 1").SendEvent(new ClickEvent());
            Assert.NotNull(host.Find<Label>("Set 1: switching…"));
            string screen = host.Run("open 1");
            // The counts follow from the changes above: the sword replaces the staff, the helmet
            // (not in the set) is removed, and the dropped shield is missing.
            Assert.Contains("Set 1: 1 equipped, 1 removed, 1 missing", screen);
            Assert.EndsWith("Worn: MAIN_HAND=sword-1, BODY=leather, COSMETIC=hat", screen);
        }

        [Fact]
        public void Rename_StoresANewNameAndKeepsTheOldForABlankOne()
        {
            Host host = Start();
            host.Run("open 1");
            Assert.Contains("  | [Set 2_] [floppy]\n", host.Run("dblclick Set 2"));
            Assert.Contains("  | Boss (empty) [floppy]\n", host.Run("type Boss"));
            host.Run("dblclick Boss");
            TextField field = host.Find<TextField>(null);
            // A blank name of only spaces is committed by losing focus; the row is expected to
            // keep "Boss".
            field.value = "  ";
            field.SendEvent(new FocusOutEvent());
            Assert.Contains("  | Boss (empty) [floppy]\n", host.Run("open 1"));
            Assert.Contains("\"Boss\"", File.ReadAllText(Path.Combine(BepInEx.Paths.ConfigPath, "EquipmentSets.json")));
        }

        [Fact]
        public void Collapse_HidesTheRowsAndIsKeptAfterARestart()
        {
            Host host = Start();
            host.Run("open 1");
            // Clicking the title collapses the panel, so the title line is followed directly by
            // the worn gear, with no rows between.
            Assert.Contains("  | Equipment sets\nWorn:", host.Run("click Equipment"));
            // The restart reuses the same config folder, so the collapsed state must come back
            // from disk.
            host = Start(BepInEx.Paths.ConfigPath);
            Assert.Contains("  | Equipment sets\nWorn:", host.Run("open 1"));
            Assert.Contains("  | Set 1 (empty) [floppy]\n", host.Run("click Equipment"));
        }

        [Fact]
        public void Hud_ListsTheSavedSetsOnceTheInventoryCloses()
        {
            Host host = Start();
            // With no inventory opened yet, the screen shows the HUD at a different position with
            // the empty-list message.
            Assert.StartsWith("Panel (top 140, right 170):\n  | Equipment sets\n  | No sets yet: open the inventory to create one.\n", host.Screen());
            host.Run("open 1");
            host.Run("save 2");
            Assert.Contains("Panel (top 140, right 170):\n  | Equipment sets\n  | Set 2\n  | Set 2 saved", host.Run("close"));
        }

        [Fact]
        public void Language_FollowsTheGameOrTheSetting()
        {
            Assert.Contains("  | Sets d'équipement\n  | Aucun set", Start(lang: "fr").Screen());
            // The Language setting in the cfg wins over the game's French.
            Assert.Contains("  | Equipment sets\n", Start(lang: "fr", cfg: "[Interface]\nLanguage = en").Screen());
        }

        [Fact]
        public void SetsPerCharacter_EachCharacterHasItsOwnAndSetCountGivesTheRows()
        {
            Host host = Start();
            host.Run("open 1");
            host.Run("save 4");
            // The second character still sees an empty Set 1 after the first character saved Set
            // 4.
            Assert.Contains("  | Set 1 (empty) [floppy]\n", host.Run("open 2"));
            string cfg = Path.Combine(BepInEx.Paths.ConfigPath, Plugin.PluginGuid + ".cfg");
            // The restart rewrites the settings text written by the last load, lowering SetCount
            // from 4 to 2.
            host = Start(BepInEx.Paths.ConfigPath, cfg: File.ReadAllText(cfg).Replace("SetCount = 4", "SetCount = 2"));
            Assert.DoesNotContain("Set 3", host.Run("open 1"));
            host.Run("save 1");
            // After the restart, saving still writes "Set 4", so the stored sets are not cut down
            // to the new SetCount.
            Assert.Contains("\"Set 4\"", File.ReadAllText(Path.Combine(BepInEx.Paths.ConfigPath, "EquipmentSets.json")));
        }
    }
}
