/*
 * The panel that shows a character's sets, added to the inventory's root element. With the
 * inventory window open it stands left of that window and lists every set with a save button;
 * with it closed it stands near the top right of the screen as a HUD listing the saved sets only.
 * Tick runs every frame from the runner: it builds the panel again when it is dirty, or when the
 * mode or the character has changed, and keeps it placed. The last message is kept across
 * rebuilds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

namespace EquipmentSets
{
    internal static class SetsPanel
    {
        /// <summary>
        /// The name of the game's inventory window inside the root; it is there only while open.
        /// </summary>
        private const string WindowName = "InventoryWindow";

        private static InventoryController _ctrl;
        private static VisualElement _panel;
        private static Label _messageLabel;
        private static string _message = "";
        private static bool _dirty, _builtOpen;
        private static Entity _builtFor;

        /// <summary>
        /// Called by InventoryPatches whenever the game's inventory changes.
        /// </summary>
        public static void Attach(InventoryController ctrl)
        {
            _ctrl = ctrl;
            _dirty = true;
        }

        public static void MarkDirty()
        {
            _dirty = true;
        }

        public static void Tick(bool force)
        {
            VisualElement root = SetLogic.GetRoot(_ctrl);
            if (root == null)
                return;
            VisualElement window = root.Q(WindowName);
            bool open = window != null;
            Entity character = SetLogic.GetCharacter(_ctrl) ?? SetLogic.GetPlayerCharacters(_ctrl)?.FirstOrDefault();
            if (force || _dirty || open != _builtOpen || character != _builtFor)
                Build(root, character, open);
            if (_panel == null)
                return;
            if (open)
            {
                Rect r = root.worldBound, w = window.worldBound;
                _panel.style.top = w.y - r.y + Plugin.InventoryTop.Value;
                _panel.style.right = r.xMax - w.x + Plugin.InventoryGap.Value;
            }
            else
            {
                _panel.style.top = Plugin.HudTop.Value;
                _panel.style.right = Plugin.HudRight.Value;
            }
        }

        /// <summary>
        /// Open: the title, every set (up to SetCount) with its save button, and the message line.
        /// Closed: the title, the saved sets only, or a hint when there are none. Collapsed leaves
        /// the title alone. A character who can't use sets gets no panel.
        /// </summary>
        private static void Build(VisualElement root, Entity character, bool open)
        {
            _panel?.RemoveFromHierarchy();
            _panel = null;
            _dirty = false;
            _builtOpen = open;
            _builtFor = character;
            if (!SetLogic.CanUseSets(_ctrl, character))
                return;

            _panel = new VisualElement { name = "EquipmentSetsPanel" };
            _panel.style.position = Position.Absolute;
            Label title = new Label(Loc.T("title"));
            title.RegisterCallback<ClickEvent>(e =>
            {
                Plugin.Collapsed.Value = !Plugin.Collapsed.Value;
                MarkDirty();
            });
            _panel.Add(title);
            if (!Plugin.Collapsed.Value)
            {
                List<EquipSet> sets = SetStore.GetSets(character.GUID).Take(Plugin.SetCount.Value)
                    .Where(s => open || s.Items.Count > 0).ToList();
                foreach (EquipSet set in sets)
                    _panel.Add(Row(character, set, open));
                if (sets.Count == 0)
                    _panel.Add(new Label(Loc.T("noSets")));
                _messageLabel = new Label(_message);
                _panel.Add(_messageLabel);
            }
            root.Add(_panel);
        }

        private static VisualElement Row(Entity character, EquipSet set, bool open)
        {
            VisualElement row = new VisualElement();
            row.style.flexDirection = FlexDirection.Row;
            Label label = new Label(set.Items.Count == 0 ? Loc.T("empty", set.Name) : set.Name) { tooltip = Loc.T("setTooltip") };
            label.RegisterCallback<ClickEvent>(e =>
            {
                if (e.clickCount == 2)
                    Rename(row, label, set);
                else
                    Equip(character, set);
            });
            row.Add(label);
            if (open)
            {
                Button save = new Button(() =>
                {
                    int count = SetLogic.SaveCurrent(character, set);
                    _message = Loc.T("saved", set.Name, count);
                    MarkDirty();
                }) { tooltip = Loc.T("saveTooltip") };
                save.Add(new Image { image = Icons.Floppy });
                row.Add(save);
            }
            return row;
        }

        private static void Equip(Entity character, EquipSet set)
        {
            if (set.Items.Count == 0)
            {
                Show(Loc.T("setIsEmpty", set.Name));
                return;
            }
            Show(Loc.T("switching", set.Name));
            SetLogic.Equip(_ctrl, character, set, Show);
        }

        /// <summary>
        /// Puts a text field in the label's place. Enter, or leaving the field, stores the name
        /// once; a blank name keeps the old one.
        /// </summary>
        private static void Rename(VisualElement row, Label label, EquipSet set)
        {
            TextField field = new TextField { value = set.Name };
            bool done = false;
            void Commit()
            {
                if (done)
                    return;
                done = true;
                if (!string.IsNullOrWhiteSpace(field.value))
                {
                    set.Name = field.value.Trim();
                    SetStore.Save();
                }
                MarkDirty();
            }
            field.RegisterCallback<KeyDownEvent>(e =>
            {
                if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter)
                    Commit();
            });
            field.RegisterCallback<FocusOutEvent>(e => Commit());
            label.RemoveFromHierarchy();
            row.Insert(0, field);
            field.Focus();
        }

        private static void Show(string message)
        {
            _message = message;
            if (_messageLabel != null)
                _messageLabel.text = message;
        }
    }
}
