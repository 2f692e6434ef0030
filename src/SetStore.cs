/*
 * Keeps equipment sets per character in EquipmentSets.json, inside the BepInEx config folder. Load
 * replaces the in-memory dictionary, which is keyed by character GUID. GetSets returns the live
 * lists, so callers change sets in place and then call Save, which writes the whole dictionary
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using Newtonsoft.Json;

namespace EquipmentSets
{
    /// <summary>
    /// Slot holds an equipment-slot name as text. Id names one exact item, and ConfigName names its
    /// item type, which serves as a fallback when that exact item is gone.
    /// </summary>
    public class SetItem
    {
        public string Slot;
        public string Id;
        public string ConfigName;
    }

    public class EquipSet
    {
        public string Name;
        public List<SetItem> Items = new List<SetItem>();
    }

    internal static class SetStore
    {
        private static string FilePath => Path.Combine(Paths.ConfigPath, "EquipmentSets.json");
        private static Dictionary<string, List<EquipSet>> _data = new Dictionary<string, List<EquipSet>>();

        public static void Load()
        {
            try
            {
                // When the file does not exist, the current dictionary stays as it is. A file that
                // deserializes to null gives an empty dictionary.
                if (File.Exists(FilePath))
                    _data = JsonConvert.DeserializeObject<Dictionary<string, List<EquipSet>>>(File.ReadAllText(FilePath))
                            ?? new Dictionary<string, List<EquipSet>>();
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Could not read sets: " + ex);
                // Unreadable content is logged and dropped, so the next Save overwrites the file
                // with whatever is in memory.
                _data = new Dictionary<string, List<EquipSet>>();
            }
        }

        public static void Save()
        {
            try
            {
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(_data, Formatting.Indented));
            }
            catch (Exception ex)
            {
                // On a write failure, the in-memory sets stay as they are and only the error is
                // logged.
                Plugin.Log.LogError("Could not save sets: " + ex);
            }
        }

        public static List<EquipSet> GetSets(string characterGuid)
        {
            // A character seen for the first time gets a new list, stored right away.
            if (!_data.TryGetValue(characterGuid, out List<EquipSet> sets))
            {
                sets = new List<EquipSet>();
                _data[characterGuid] = sets;
            }

            // Padding happens in memory only, until the next Save. For example, 2 stored sets with
            // SetCount at 4 adds "Set 3" and "Set 4".
            while (sets.Count < Plugin.SetCount.Value)
                sets.Add(new EquipSet { Name = "Set " + (sets.Count + 1) });

            return sets;
        }
    }
}
