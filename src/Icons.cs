/*
 * Builds a 16×16 floppy-disk texture once, from a grid of characters, and caches it for later
 * reads. Each character of FloppyPixels becomes one pixel colour through ColorFor. Any character
 * without its own case, such as '.', comes out fully transparent. Point filtering keeps the pixel
 * edges hard, and clamping stops the borders from bleeding into each other. HideAndDontSave keeps
 * the texture out of the hierarchy and stops Unity from unloading it as an unused asset.
 */
using UnityEngine;

namespace EquipmentSets
{
    internal static class Icons
    {
        private static Texture2D _floppy;
        /// <summary>
        /// Built only on first access. Later reads return the same cached instance.
        /// </summary>
        public static Texture2D Floppy
        {
            get
            {
                if (_floppy != null)
                    return _floppy;

                Texture2D t = new Texture2D(16, 16, TextureFormat.RGBA32, false);
                t.filterMode = FilterMode.Point;
                t.wrapMode = TextureWrapMode.Clamp;
                t.hideFlags = HideFlags.HideAndDontSave;
                // The grid is written top row first, but a Unity texture's origin is bottom-left,
                // so grid row y goes to pixel row 15 - y. For example, grid row 0 lands on row 15.
                // Every row must be exactly 16 characters long, and there must be 16 rows, or the
                // indexing throws.
                for (int y = 0; y < 16; y++)
                    for (int x = 0; x < 16; x++)
                        t.SetPixel(x, 15 - y, ColorFor(FloppyPixels[y][x]));
                // Apply uploads the SetPixel changes. Until it runs, the texture does not show
                // them.
                t.Apply();
                _floppy = t;
                return t;
            }
        }

        private static Color ColorFor(char ch)
        {
            switch (ch)
            {
                case 'D': return new Color(0.07f, 0.07f, 0.09f, 1f);     // dark outline
                case 'B': return new Color(0.22f, 0.36f, 0.66f, 1f);     // blue body
                case 'S': return new Color(0.78f, 0.80f, 0.84f, 1f);     // metal shutter
                case 'L': return new Color(0.94f, 0.92f, 0.86f, 1f);     // label
                case 'G': return new Color(0.62f, 0.60f, 0.56f, 1f);     // label lines
                default: return new Color(0f, 0f, 0f, 0f);               // '.' transparent
            }
        }

        /// <summary>
        /// One string per pixel row, from top to bottom, and one character per pixel, read from
        /// left to right.
        /// </summary>
        private static readonly string[] FloppyPixels = new string[]
        {
            "DDDDDDDDDDDDD...",
            "DBBSSSSSSSDBBD..",
            "DBBSSDDSSSDBBBD.",
            "DBBSSDDSSSDBBBBD",
            "DBBSSDDSSSDBBBBD",
            "DBBSSSSSSSDBBBBD",
            "DBBBBBBBBBBBBBBD",
            "DBBBBBBBBBBBBBBD",
            "DBLLLLLLLLLLLLBD",
            "DBLLLLLLLLLLLLBD",
            "DBLGGGGGGGGGGLBD",
            "DBLLLLLLLLLLLLBD",
            "DBLGGGGGGGGGGLBD",
            "DBLLLLLLLLLLLLBD",
            "DBLLLLLLLLLLLLBD",
            "DDDDDDDDDDDDDDDD"
        };
    }
}
