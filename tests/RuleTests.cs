/*
 * The rules that the jobs rest on: SetStore's padding, SetLogic's saving and switching, and Loc's
 * choice of language. Each test loads the plug-in through the example's Host first.
 */
using System.Collections.Generic;
using System.Linq;
using EquipmentSets.Example;
using Xunit;

namespace EquipmentSets.Tests
{
    /// <summary>
    /// Each test reaches the plug-in's static classes directly after a load, changing settings or
    /// calling SetLogic without going through the panel.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void SetStore_PadsToSetCountAndNeverShortens()
        {
            // The load binds Plugin.SetCount; "guid-new" has no stored sets, so they are created
            // by padding.
            JobTests.Start();
            Plugin.SetCount.Value = 2;
            Assert.Equal(new[] { "Set 1", "Set 2" }, SetStore.GetSets("guid-new").Select(s => s.Name));
            Plugin.SetCount.Value = 4;
            Assert.Equal("Set 4", SetStore.GetSets("guid-new")[3].Name);
            Plugin.SetCount.Value = 2;
            // Lowering SetCount back to 2 still returns four sets: padding only adds.
            Assert.Equal(4, SetStore.GetSets("guid-new").Count);
        }

        [Fact]
        public void SaveCurrent_SkipsPlaceholdersAndCountsATwoHandedItemOnce()
        {
            Host host = JobTests.Start();
            host.Run("open 1");
            host.Run("wear staff");
            // With the staff worn, the count drops from 4 to 3 even though the staff fills both
            // MAIN_HAND and OFF_HAND (see the screen in the combat test).
            Assert.Contains("Set 1 saved (3 item(s)).", host.Run("save 1"));
            host.Run("open 2");
            Assert.Contains("Set 1 saved (2 item(s)).", host.Run("save 1"));
        }

        [Fact]
        public void Equip_TakesAnUnclaimedCopyWhenTheExactItemIsGone()
        {
            Host host = JobTests.Start();
            host.Run("open 1");
            host.Run("save 1");
            host.Run("drop sword-1");
            string screen = host.Run("click Set 1");
            Assert.Contains("Set 1: 1 equipped, 0 removed\n", screen);
            Assert.Contains("MAIN_HAND=sword-2", screen);
        }

        /// <summary>
        /// The report stays null until Equip's callback runs; Host.Frames is called before
        /// returning, since the switch is not finished straight after the call.
        /// </summary>
        private static string Switch(Host host, EquipSet set)
        {
            string report = null;
            SetLogic.Equip(host.Inventory, host.Inventory.Party[0], set, r => report = r);
            Host.Frames();
            return report;
        }

        [Fact]
        public void Equip_ABlockedItemIsSkippedAndOtherItemsButCosmeticsComeOff()
        {
            Host host = JobTests.Start();
            EquipSet set = new EquipSet { Name = "Bare" };
            set.Items.Add(new SetItem { Slot = "BODY", Id = "plate", ConfigName = "ARMOR_HEAVY_PLATE" });
            set.Items.Add(new SetItem { Slot = "MAIN_HAND", Id = "sword-2", ConfigName = "SWORD_IRON" });
            // Expected: the plate is blocked, sword-2 is equipped, and the shield and the leather
            // come off, while the cosmetic hat stays on.
            Assert.Equal("Bare: 1 equipped, 2 removed, 1 blocked", Switch(host, set));
            Assert.EndsWith("Worn: MAIN_HAND=sword-2, COSMETIC=hat", host.Screen());
        }

        [Fact]
        public void Equip_ARefusedActionStopsBeforeAnythingIsRemoved()
        {
            Host host = JobTests.Start();
            host.Run("open 1");
            host.Run("save 1");
            host.Run("wear staff");
            host.Run("wear helmet");
            host.Inventory.Party[0].Get<CharacterComponent>().InCombat = true;
            // Combat blocks the switch before any step: nothing is equipped or removed, and the
            // staff and helmet remain worn.
            Assert.Equal("Set 1: 0 equipped, 0 removed, 1 blocked", Switch(host, SetStore.GetSets("guid-aria")[0]));
            Assert.EndsWith("Worn: MAIN_HAND=staff, OFF_HAND=staff, HEAD=helmet, BODY=leather, COSMETIC=hat", host.Screen());
        }

        [Fact]
        public void Loc_FollowsTheSettingThenTheGameAndReturnsAnUnknownKey()
        {
            // The game's "fr-FR" is expected to select French when the Language setting doesn't
            // override it.
            JobTests.Start(lang: "fr-FR");
            Assert.Equal("Sets d'équipement", Loc.T("title"));
            Plugin.Language.Value = "en";
            Assert.Equal("Equipment sets", Loc.T("title"));
            Plugin.Language.Value = "fr";
            Lang.CURRENT_LANG = "en";
            Assert.Equal("Set 1 enregistré (3 objet(s)).", Loc.T("saved", "Set 1", 3));
            // An unknown key comes back as itself.
            Assert.Equal("nope", Loc.T("nope"));
        }
    }
}
