/*
 * Supplies the add-on's interface strings in French or English. Each key maps to a (French,
 * English) pair. T picks one side of the pair on every call, according to IsFrench, and then fills
 * any {n} placeholders with string.Format. IsFrench follows the Language setting first, and the
 * game's own language when that setting is auto.
 */
using System.Collections.Generic;

namespace EquipmentSets
{
    internal static class Loc
    {
        /// <summary>
        /// Texts containing {n} placeholders need that many arguments passed to T, or string.Format
        /// throws.
        /// </summary>
        private static readonly Dictionary<string, (string fr, string en)> Texts = new Dictionary<string, (string, string)>
        {
            ["title"] = ("Sets d'équipement", "Equipment sets"),
            ["empty"] = ("{0} (vide)", "{0} (empty)"),
            ["setTooltip"] = ("Clic : équiper — Double-clic : renommer", "Click: equip — Double-click: rename"),
            ["saveTooltip"] = ("Enregistrer l'équipement actuel dans ce set", "Save the current gear to this set"),
            ["saved"] = ("{0} enregistré ({1} objet(s)).", "{0} saved ({1} item(s))."),
            ["noSets"] = ("Aucun set : ouvre l'inventaire pour en créer.", "No sets yet: open the inventory to create one."),
            ["setIsEmpty"] = ("{0} est vide : clique d'abord sur la disquette.", "{0} is empty: click the floppy disk first."),
            ["switching"] = ("{0} : changement en cours…", "{0}: switching…"),
            ["result"] = ("{0} : {1} équipé(s), {2} retiré(s)", "{0}: {1} equipped, {2} removed"),
            ["missing"] = (", {0} introuvable(s)", ", {0} missing"),
            ["blocked"] = (", {0} impossible(s)", ", {0} blocked")
        };

        /// <summary>
        /// Worked out again on every call, so a change to the setting applies to the very next
        /// string. A null setting counts as auto, and so does any value other than fr or en.
        /// </summary>
        public static bool IsFrench
        {
            get
            {
                string preference = Plugin.Language?.Value ?? "auto";
                if (preference.Equals("fr", System.StringComparison.OrdinalIgnoreCase))
                    return true;
                if (preference.Equals("en", System.StringComparison.OrdinalIgnoreCase))
                    return false;
                // Auto: same language as the game.
                try
                {
                    // The game counts as French when its language code starts with "fr". An empty
                    // code, or any exception while reading it, gives English.
                    string gameLang = Lang.CURRENT_LANG;
                    return !string.IsNullOrEmpty(gameLang)
                        && gameLang.StartsWith("fr", System.StringComparison.OrdinalIgnoreCase);
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// An unknown key returns the key itself instead of throwing. Formatting runs only when
        /// arguments are passed. For example, T("saved", "Set 1", 3) in English gives "Set 1 saved
        /// (3 item(s)).".
        /// </summary>
        public static string T(string key, params object[] args)
        {
            if (!Texts.TryGetValue(key, out (string fr, string en) entry))
                return key;
            string s = IsFrench ? entry.fr : entry.en;
            return args.Length > 0 ? string.Format(s, args) : s;
        }
    }
}
