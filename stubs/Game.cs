/*
 * Stand-in for the host game, which doesn't run here. It holds only what the plug-in reaches:
 * characters (entities with a character component of worn and carried items), the equip rule,
 * the game's language, and the inventory controller with the private members that SetLogic
 * reflects on by name. The controller opens its inventory window by adding it to its root and
 * closes it by taking it out. Party, Root, Wear and Drop are the stand-in's own, for the start and
 * the tests to play the game's part.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UIElements;

public enum eEquipmentSlots
{
    MAIN_HAND,
    OFF_HAND,
    HEAD,
    BODY,
    FEET,
    COSMETIC
}

public enum eInventoryOptions
{
    EQUIP_ARMOR,
    UNEQUIP_ARMOR
}

public static class Lang
{
    public static string CURRENT_LANG = "en";
}

/// <summary>
/// One item; Slots are the slots it fills when worn (both hands for a two-handed weapon).
/// </summary>
public class Thing
{
    public string Id;
    public string ConfigName;
    public eEquipmentSlots[] Slots;
}

public class CharacterComponent
{
    public Dictionary<eEquipmentSlots, string> Equipped = new Dictionary<eEquipmentSlots, string>();
    public List<Thing> Things = new List<Thing>();
    public int Strength = 5;
    public bool InCombat;
}

public class Entity
{
    private readonly object[] _components;
    public string GUID { get; }

    public Entity(string guid, params object[] components)
    {
        GUID = guid;
        _components = components;
    }

    public bool Has<T>() => _components.OfType<T>().Any();
    public T Get<T>() => _components.OfType<T>().FirstOrDefault();
}

public static class EquipmentHelper
{
    public static bool IsEquipped(Thing thing, CharacterComponent character) => character.Equipped.ContainsValue(thing.Id);

    /// <summary>
    /// The rule: HEAVY items need a Strength of 8.
    /// </summary>
    public static bool CanEquip(string configName, Entity character)
    {
        return !configName.Contains("HEAVY") || character.Get<CharacterComponent>().Strength >= 8;
    }
}

public class InventoryController : MonoBehaviour
{
    public class ContextStateData
    {
        public Thing Thing;
    }

    private Entity _currentCharacter;
    private ContextStateData _contextState = new ContextStateData();
    private List<Entity> _playerCharacters = new List<Entity>();
    private VisualElement _rootVisualElement = new VisualElement { layout = new Rect(0, 0, 1920, 1080) };
    private VisualElement _window = new VisualElement { name = "InventoryWindow", layout = new Rect(600, 120, 900, 800) };

    public List<Entity> Party => _playerCharacters;
    public VisualElement Root => _rootVisualElement;

    private void Start()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenInventory(Entity character)
    {
        _currentCharacter = character;
        _rootVisualElement.Add(_window);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CloseInventory()
    {
        _window.RemoveFromHierarchy();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Refresh(bool full)
    {
    }

    /// <summary>
    /// A character in combat can't change gear.
    /// </summary>
    private bool _canInteractWithItems(Entity character)
    {
        return !character.Get<CharacterComponent>().InCombat;
    }

    private bool _isValidInventoryOption(eInventoryOptions option)
    {
        CharacterComponent comp = _currentCharacter.Get<CharacterComponent>();
        Thing thing = _contextState.Thing;
        bool worn = EquipmentHelper.IsEquipped(thing, comp);
        return _canInteractWithItems(_currentCharacter) && comp.Things.Contains(thing)
            && (option == eInventoryOptions.EQUIP_ARMOR ? !worn && EquipmentHelper.CanEquip(thing.ConfigName, _currentCharacter) : worn);
    }

    /// <summary>
    /// Equipping first takes off whatever fills the item's slots, the whole of a two-handed item.
    /// </summary>
    private void _contextMenuCallback(eInventoryOptions option)
    {
        CharacterComponent comp = _currentCharacter.Get<CharacterComponent>();
        Thing thing = _contextState.Thing;
        List<string> off = option == eInventoryOptions.UNEQUIP_ARMOR ? new List<string> { thing.Id }
            : thing.Slots.Where(comp.Equipped.ContainsKey).Select(s => comp.Equipped[s]).ToList();
        foreach (eEquipmentSlots slot in comp.Equipped.Keys.ToList())
            if (off.Contains(comp.Equipped[slot]))
                comp.Equipped.Remove(slot);
        if (option == eInventoryOptions.EQUIP_ARMOR)
            foreach (eEquipmentSlots slot in thing.Slots)
                comp.Equipped[slot] = thing.Id;
    }

    /// <summary>
    /// The inventory's own actions on the current character: put an item on, throw one away.
    /// </summary>
    public bool Wear(Thing thing)
    {
        _contextState.Thing = thing;
        if (!_isValidInventoryOption(eInventoryOptions.EQUIP_ARMOR))
            return false;
        _contextMenuCallback(eInventoryOptions.EQUIP_ARMOR);
        Refresh(false);
        return true;
    }

    public void Drop(Thing thing)
    {
        _contextState.Thing = thing;
        _contextMenuCallback(eInventoryOptions.UNEQUIP_ARMOR);
        _currentCharacter.Get<CharacterComponent>().Things.Remove(thing);
        Refresh(false);
    }
}
