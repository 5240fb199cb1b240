/*
 * Shared helpers: a drag-and-drop data format name, a drag cursor built once from an embedded
 * resource by the static constructor, an imported MessageBeep, and two number formatters that use
 * the current culture.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace alvinor
{
    internal static class Utils
    {
        public const string InputSourceDragFormat = "alvinor:InputSource";

        public static readonly Cursor DragCursor;
        [DllImport("user32.dll")]
        public static extern bool MessageBeep(UInt32 msg);

        public static string FormatValue(double rawVal)
        {
            // Rounding to five places hides float noise before "g14", for example 2.0000004
            // becomes "2" and 1/3 becomes "0.33333".
            return Math.Round(rawVal, 5).ToString("g14");
        }

        public static string FormatValue(double rawVal, int decimals)
        {
            // "f" pads with zeros to a fixed width, for example 2.5 with 3 decimals becomes
            // "2.500". Math.Round throws for decimals outside 0 to 15.
            return Math.Round(rawVal, decimals).ToString("f" + decimals);
        }

        static Utils()
        {
            MemoryStream ms = new MemoryStream(Properties.Resources.DragCursor, false);
            DragCursor = new Cursor(ms);
        }
    }
}
