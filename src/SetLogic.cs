/*
 * Saves a character's equipped items into a set and later puts that set back on. It does this by
 * driving the game's own inventory context-menu actions, through reflected private members of
 * InventoryController. Equip starts EquipRoutine on the runner. The routine first equips the
 * stored items, main hand and off hand first, and after each action waits for the game to report
 * the change. It then unequips any other non-cosmetic items, reports the counts, refreshes the
 * controller and marks the panel dirty. A busy flag stops two switches from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UIElements;

namespace EquipmentSets
{
    internal static class SetLogic
    {
        /// <summary>
        /// Each accessor is bound once by field name, and reads and writes go straight to the
        /// controller's private fields.
        /// </summary>
        private static readonly AccessTools.FieldRef<InventoryController, Entity> CurrentCharacter =
            AccessTools.FieldRefAccess<InventoryController, Entity>("_currentCharacter");
        private static readonly AccessTools.FieldRef<InventoryController, InventoryController.ContextStateData> ContextState =
            AccessTools.FieldRefAccess<InventoryController, InventoryController.ContextStateData>("_contextState");
        private static readonly AccessTools.FieldRef<InventoryController, List<Entity>> PlayerCharacters =
            AccessTools.FieldRefAccess<InventoryController, List<Entity>>("_playerCharacters");
        private static readonly AccessTools.FieldRef<InventoryController, VisualElement> RootElement =
            AccessTools.FieldRefAccess<InventoryController, VisualElement>("_rootVisualElement");

        private static readonly System.Reflection.MethodInfo ContextMenuCallback =
            AccessTools.Method(typeof(InventoryController), "_contextMenuCallback");
        private static readonly System.Reflection.MethodInfo IsValidOption =
            AccessTools.Method(typeof(InventoryController), "_isValidInventoryOption");
        private static readonly System.Reflection.MethodInfo CanInteract =
            AccessTools.Method(typeof(InventoryController), "_canInteractWithItems");

        /// <summary>
        /// These slots are equipped first, and every other slot sorts after them.
        /// </summary>
        private static readonly string[] SlotOrder = { "MAIN_HAND", "OFF_HAND" };

        public static VisualElement GetRoot(InventoryController ctrl)
        {
            return ctrl == null ? null : RootElement(ctrl);
        }

        private static bool _busy;
        private static float _busySince;

        /// <summary>
        /// The flag reads false after 20 seconds even if _busy is still set. That way a routine
        /// that never reaches its end cannot lock sets for good. Setting the value also records
        /// when it was set.
        /// </summary>
        public static bool IsBusy
        {
            get => _busy && Time.realtimeSinceStartup - _busySince < 20f;
            private set { _busy = value; _busySince = Time.realtimeSinceStartup; }
        }

        public static Entity GetCharacter(InventoryController ctrl)
        {
            return ctrl == null ? null : CurrentCharacter(ctrl);
        }

        public static List<Entity> GetPlayerCharacters(InventoryController ctrl)
        {
            return ctrl == null ? null : PlayerCharacters(ctrl);
        }

        /// <summary>
        /// Needs a character component and a true result from the controller's own interaction
        /// check. Any failure while invoking that check counts as false.
        /// </summary>
        public static bool CanUseSets(InventoryController ctrl, Entity character)
        {
            if (ctrl == null || character == null || !character.Has<CharacterComponent>())
                return false;
            try
            {
                return (bool)CanInteract.Invoke(ctrl, new object[] { character });
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Null items, items without a ConfigName, unarmed items and the two "none" cosmetics all
        /// count as empty slots, so they are neither saved nor removed.
        /// </summary>
        private static bool IsPlaceholder(Thing thing)
        {
            if (thing == null || string.IsNullOrEmpty(thing.ConfigName))
                return true;
            string c = thing.ConfigName;
            return c.StartsWith("UNARMED", StringComparison.Ordinal)
                   || c == "COSMETIC_HELMET_PLAYER_NONE"
                   || c == "COSMETIC_BACKPACK_PLAYER_NONE";
        }

        /// <summary>
        /// Replaces the set's contents with what the character has equipped right now, then writes
        /// the file at once. An Id that fills several slots is recorded once, under the first slot
        /// enumerated. For example, a sword, a body armour and an unarmed off hand give a count of
        /// 2.
        /// </summary>
        public static int SaveCurrent(Entity character, EquipSet set)
        {
            CharacterComponent comp = character.Get<CharacterComponent>();
            set.Items.Clear();
            HashSet<string> added = new HashSet<string>();
            foreach (KeyValuePair<eEquipmentSlots, string> kv in comp.Equipped)
            {
                if (string.IsNullOrEmpty(kv.Value) || !added.Add(kv.Value))
                    continue;
                Thing thing = comp.Things.FirstOrDefault(t => t.Id == kv.Value);
                if (thing == null || IsPlaceholder(thing))
                    continue;
                set.Items.Add(new SetItem { Slot = kv.Key.ToString(), Id = thing.Id, ConfigName = thing.ConfigName });
            }

            SetStore.Save();
            return set.Items.Count;
        }

        public static void Equip(InventoryController ctrl, Entity character, EquipSet set, Action<string> report)
        {
            // A request made while a switch is running is ignored without any message.
            if (IsBusy)
                return;
            CoroutineRunner.Get().StartCoroutine(EquipRoutine(ctrl, character, set, report));
        }

        /// <summary>
        /// For example, slots HEAD, OFF_HAND and MAIN_HAND sort to MAIN_HAND (0), OFF_HAND (1) and
        /// HEAD (2). OrderBy is stable, so the other slots keep their saved order.
        /// </summary>
        private static IEnumerable<SetItem> Ordered(EquipSet set)
        {
            return set.Items.OrderBy(i =>
            {
                int idx = Array.IndexOf(SlotOrder, i.Slot);
                return idx >= 0 ? idx : SlotOrder.Length;
            });
        }

        /// <summary>
        /// Points the controller at the target character and item, so that its option check and
        /// context-menu callback act on them as if the player had chosen the option. Returns false
        /// when the check rejects the option. The finally block restores the previous character and
        /// item only when a different character was selected.
        /// </summary>
        private static bool TryStart(InventoryController ctrl, Entity character, Thing thing, eInventoryOptions option)
        {
            Entity previous = CurrentCharacter(ctrl);
            CurrentCharacter(ctrl) = character;
            InventoryController.ContextStateData state = ContextState(ctrl);
            Thing previousThing = state.Thing;
            try
            {
                state.Thing = thing;
                if (!(bool)IsValidOption.Invoke(ctrl, new object[] { option }))
                    return false;
                ContextMenuCallback.Invoke(ctrl, new object[] { option });
                return true;
            }
            finally
            {
                if (previous != character)
                {
                    CurrentCharacter(ctrl) = previous;
                    state.Thing = previousThing;
                }
            }
        }

        /// <summary>
        /// Polls once per frame until the condition holds or 5 seconds pass. The caller checks
        /// again afterwards to tell success from a timeout.
        /// </summary>
        private static System.Collections.IEnumerator WaitFor(Func<bool> done)
        {
            float timeout = Time.realtimeSinceStartup + 5f;
            while (!done() && Time.realtimeSinceStartup < timeout)
                yield return null;
        }

        private static System.Collections.IEnumerator EquipRoutine(InventoryController ctrl, Entity character, EquipSet set, Action<string> report)
        {
            IsBusy = true;
            int equipped = 0, removed = 0, missing = 0, blocked = 0;
            bool stopped = false;
            CharacterComponent comp = character.Get<CharacterComponent>();
            // keepIds holds the items the set has claimed, so step 2 leaves them on and the name
            // fallback cannot pick them twice. keepSlots holds the slots whose saved item could
            // not be found.
            HashSet<string> keepIds = new HashSet<string>();
            HashSet<string> keepSlots = new HashSet<string>();

            // 1) Equip set items
            foreach (SetItem item in Ordered(set).ToList())
            {
                // Looks for the exact Id first. Failing that, it takes any unclaimed, unequipped
                // item of the same type, for example another copy of a saved sword.
                Thing thing = comp.Things.FirstOrDefault(t => t.Id == item.Id)
                              ?? comp.Things.FirstOrDefault(t => t.ConfigName == item.ConfigName && !keepIds.Contains(t.Id) && !EquipmentHelper.IsEquipped(t, comp));
                if (thing == null)
                {
                    missing++;
                    // Marking the slot stops step 2 from stripping whatever is worn there now.
                    keepSlots.Add(item.Slot);
                    continue;
                }
                keepIds.Add(thing.Id);
                // An item that is already worn counts as kept but not as equipped.
                if (EquipmentHelper.IsEquipped(thing, comp))
                    continue;
                if (!EquipmentHelper.CanEquip(thing.ConfigName, character))
                {
                    blocked++;
                    continue;
                }
                // When the game rejects an action, the switch stops and step 2 is skipped, so
                // nothing is removed after a partial equip.
                if (!TryStart(ctrl, character, thing, eInventoryOptions.EQUIP_ARMOR))
                {
                    blocked++;
                    stopped = true;
                    break;
                }
                // Unity runs the nested WaitFor to its end before this routine resumes.
                yield return WaitFor(() => EquipmentHelper.IsEquipped(thing, comp));
                if (EquipmentHelper.IsEquipped(thing, comp))
                    equipped++;
                else
                {
                    blocked++;
                    stopped = true;
                    break;
                }
                yield return null;
            }

            // 2) Remove non-set items
            if (!stopped)
            {
                List<Thing> toRemove = new List<Thing>();
                foreach (KeyValuePair<eEquipmentSlots, string> kv in comp.Equipped.ToList())
                {
                    // Cosmetic slots and the items the set claimed are never removed.
                    if (string.IsNullOrEmpty(kv.Value) || keepIds.Contains(kv.Value) || kv.Key == eEquipmentSlots.COSMETIC)
                        continue;
                    if (keepSlots.Contains(kv.Key.ToString()))
                        continue; // item missing from inventory: keep what is equipped
                    Thing thing = comp.Things.FirstOrDefault(t => t.Id == kv.Value);
                    // An item that fills several slots is queued only once.
                    if (thing != null && !IsPlaceholder(thing) && !toRemove.Contains(thing))
                        toRemove.Add(thing);
                }
                foreach (Thing thing in toRemove)
                {
                    // An item that is no longer equipped when its turn comes is skipped without
                    // being counted.
                    if (!EquipmentHelper.IsEquipped(thing, comp))
                        continue;
                    if (!TryStart(ctrl, character, thing, eInventoryOptions.UNEQUIP_ARMOR))
                    {
                        blocked++;
                        break;
                    }
                    yield return WaitFor(() => !EquipmentHelper.IsEquipped(thing, comp));
                    if (!EquipmentHelper.IsEquipped(thing, comp))
                        removed++;
                    else
                    {
                        blocked++;
                        break;
                    }
                    yield return null;
                }
            }

            // For example, set "Set 2" in English with 3 equipped, 1 removed and 2 missing reports
            // "Set 2: 3 equipped, 1 removed, 2 missing".
            IsBusy = false;
            string msg = Loc.T("result", set.Name, equipped, removed);
            if (missing > 0)
                msg += Loc.T("missing", missing);
            if (blocked > 0)
                msg += Loc.T("blocked", blocked);
            report?.Invoke(msg);

            try
            {
                // Refresh errors are logged and not rethrown, so MarkDirty still runs.
                ctrl.Refresh(false);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning(ex);
            }

            SetsPanel.MarkDirty();
        }
    }
}
