/*
 * The start. Host plays BepInEx's part (the config folder, the plug-in created on a GameObject),
 * the game's part (the inventory controller and a party of two) and the player's part: one command
 * a line. After each command it runs frames until no switch is under way, then prints the panel's
 * visible lines and the current character's worn items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using UnityEngine.UIElements;

namespace EquipmentSets.Example
{
    public static class Program
    {
        /// <summary>
        /// The first argument is the game's language (en when none).
        /// </summary>
        public static void Main(string[] args)
        {
            // The config folder sits under the working directory, so each run reads and writes the
            // same plug-in config file there. With no argument the language is en.
            Host host = new Host(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"), args.Length > 0 ? args[0] : "en");
            Console.WriteLine(host.Screen());
            string line;
            // The loop ends when ReadLine returns null at the end of input. Blank lines are
            // skipped, so they run no frames and print nothing.
            while ((line = Console.ReadLine()) != null)
                if (line.Trim() != "")
                    Console.WriteLine("> " + line.Trim() + "\n" + host.Run(line));
        }
    }

    public class Host
    {
        public const string Help = "Commands: open N, close, click TEXT, dblclick TEXT, save N, type TEXT, wear ITEM, drop ITEM";
        public readonly InventoryController Inventory;
        private Entity _current;

        public Host(string configPath, string language)
        {
            // This must come before the plug-in is created, because BaseUnityPlugin's constructor
            // joins Paths.ConfigPath with the plug-in's GUID to open its config file.
            Paths.ConfigPath = configPath;
            Lang.CURRENT_LANG = language;
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            Inventory = new GameObject("InventoryController").AddComponent<InventoryController>();
            // The assignment makes aria current before any open. Her Strength of 5 means CanEquip
            // refuses ARMOR_HEAVY_PLATE, so "wear plate" fails for her. The staff fills both
            // hands, so wearing it takes off both sword-1 and shield.
            Inventory.Party.Add(_current = Character("guid-aria", 5,
                new[] { Item("sword-1", "SWORD_IRON", eEquipmentSlots.MAIN_HAND), Item("shield", "SHIELD_WOOD", eEquipmentSlots.OFF_HAND),
                        Item("leather", "ARMOR_LEATHER", eEquipmentSlots.BODY), Item("hat", "COSMETIC_HAT_FEATHER", eEquipmentSlots.COSMETIC) },
                Item("sword-2", "SWORD_IRON", eEquipmentSlots.MAIN_HAND), Item("staff", "STAFF_OAK", eEquipmentSlots.MAIN_HAND, eEquipmentSlots.OFF_HAND),
                Item("helmet", "HELMET_IRON", eEquipmentSlots.HEAD), Item("plate", "ARMOR_HEAVY_PLATE", eEquipmentSlots.BODY)));
            // With a Strength of 9, bram passes the HEAVY rule, so he can wear plate-2.
            Inventory.Party.Add(Character("guid-bram", 9,
                new[] { Item("axe", "AXE_STEEL", eEquipmentSlots.MAIN_HAND), Item("fist", "UNARMED_FIST", eEquipmentSlots.OFF_HAND),
                        Item("boots", "BOOTS_LEATHER", eEquipmentSlots.FEET) },
                Item("plate-2", "ARMOR_HEAVY_PLATE", eEquipmentSlots.BODY)));
            Frames();
        }

        private static Thing Item(string id, string configName, params eEquipmentSlots[] slots)
        {
            return new Thing { Id = id, ConfigName = configName, Slots = slots };
        }

        private static Entity Character(string guid, int strength, Thing[] worn, params Thing[] spare)
        {
            // Worn items are also in Things, so wear and drop can find them by Id. Equipped maps
            // each slot to an item Id, and an item with two slots appears under both.
            CharacterComponent comp = new CharacterComponent { Strength = strength, Things = worn.Concat(spare).ToList() };
            foreach (Thing thing in worn)
                foreach (eEquipmentSlots slot in thing.Slots)
                    comp.Equipped[slot] = thing.Id;
            return new Entity(guid, comp);
        }

        /// <summary>
        /// Runs frames until no switch is under way, and one more for the panel to follow.
        /// </summary>
        public static void Frames()
        {
            while (MonoBehaviour.RunFrame())
            {
            }
            // This extra frame lets Tick rebuild a panel that the last step marked dirty; without
            // it, the printed panel could be one change behind.
            MonoBehaviour.RunFrame();
        }

        /// <summary>
        /// This is null while no panel is built, such as for a character who can't use sets.
        /// Elements then yields nothing.
        /// </summary>
        public VisualElement Panel => Inventory.Root.Q("EquipmentSetsPanel");

        private IEnumerable<VisualElement> Elements(VisualElement e)
        {
            // The walk is depth-first, each element before its children and in child order, so
            // Find and ElementAt pick by position in the tree.
            return e == null ? Enumerable.Empty<VisualElement>() : new[] { e }.Concat(e.Children().SelectMany(Elements));
        }

        public T Find<T>(string text) where T : VisualElement
        {
            // A null text matches the first T. Otherwise the match is by prefix. First throws
            // InvalidOperationException when nothing matches, and Run catches it.
            return Elements(Panel).OfType<T>().First(e => text == null || (e as TextElement)?.text?.StartsWith(text) == true);
        }

        public string Run(string command)
        {
            // The split makes at most two parts, so the argument keeps its inner spaces: "type My
            // Set" gives arg "My Set".
            string[] words = command.Trim().Split(new[] { ' ' }, 2);
            string arg = words.Length > 1 ? words[1] : "";
            // This is read before the switch, so wear and drop act on the character who is current
            // now.
            CharacterComponent comp = _current.Get<CharacterComponent>();
            try
            {
                switch (words[0])
                {
                    case "open":
                        // Indices start at 1, so "open 2" makes bram current. A bad number throws
                        // FormatException and an out-of-range one throws
                        // ArgumentOutOfRangeException; Run catches both.
                        Inventory.OpenInventory(_current = Inventory.Party[int.Parse(arg) - 1]);
                        break;
                    case "close":
                        Inventory.CloseInventory();
                        break;
                    case "click":
                    case "dblclick":
                        // A clickCount of 2 makes a set label start a rename instead of an equip.
                        Find<TextElement>(arg).SendEvent(new ClickEvent { clickCount = words[0] == "click" ? 1 : 2 });
                        break;
                    case "save":
                        // This takes the Nth Button in tree order, which is the Nth row's save
                        // button. Buttons exist only while the inventory is open.
                        Elements(Panel).OfType<Button>().ElementAt(int.Parse(arg) - 1).SendEvent(new ClickEvent());
                        break;
                    case "type":
                        // A TextField exists only after a double-click has started a rename.
                        // Sending Return commits the typed name.
                        TextField field = Find<TextField>(null);
                        field.value = arg;
                        field.SendEvent(new KeyDownEvent { keyCode = KeyCode.Return });
                        break;
                    case "wear":
                        // When the game refuses (combat, item not carried, already worn, or a
                        // HEAVY item with Strength below 8), the method returns early and no
                        // frames run.
                        if (!Inventory.Wear(comp.Things.First(t => t.Id == arg)))
                            return "The game refuses: " + arg;
                        break;
                    case "drop":
                        Inventory.Drop(comp.Things.First(t => t.Id == arg));
                        break;
                    default:
                        return Help;
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is FormatException || ex is ArgumentException)
            {
                // Other exception types are not caught and leave Run.
                return "Nothing to do that with: " + command.Trim() + "\n" + Help;
            }
            Frames();
            return Screen();
        }

        private static string Text(VisualElement e)
        {
            // A Button has no text of its own, so its Image child makes a save row read as its
            // label followed by [floppy].
            return e is TextField field ? "[" + field.value + "_]"
                : e is Image ? "[floppy]"
                : e is TextElement t && !string.IsNullOrEmpty(t.text) ? t.text
                : string.Join(" ", e.Children().Select(Text));
        }

        public string Screen()
        {
            VisualElement panel = Panel;
            // Entries are sorted by slot enum order. At the start this gives "Worn:
            // MAIN_HAND=sword-1, OFF_HAND=shield, BODY=leather, COSMETIC=hat".
            string worn = "Worn: " + string.Join(", ", _current.Get<CharacterComponent>().Equipped.OrderBy(kv => kv.Key).Select(kv => kv.Key + "=" + kv.Value));
            if (panel == null)
                return "(no panel)\n" + worn;
            // Top and right show what Tick last set. Children whose text comes out empty are
            // dropped.
            return "Panel (top " + panel.style.top.value.value + ", right " + panel.style.right.value.value + "):\n"
                + string.Concat(panel.Children().Select(Text).Where(s => s != "").Select(s => "  | " + s + "\n")) + worn;
        }
    }
}
