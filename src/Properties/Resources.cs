using System.Drawing;
using System.IO;

namespace alvinor.Properties
{
    /// <summary>
    /// Reads the art embedded from src/Resources. The original art is missing: each file there is
    /// a blank placeholder of the right format and size.
    /// </summary>
    internal static class Resources
    {
        static Stream Open(string name)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream("alvinor.Resources." + name);
        }

        internal static Icon Formula
        {
            get { return new Icon(Open("Formula.ico")); }
        }

        /// <summary>
        /// The bytes of a .cur file.
        /// </summary>
        internal static byte[] DragCursor
        {
            get
            {
                MemoryStream bytes = new MemoryStream();
                Open("DragCursor.cur").CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        /// <summary>
        /// The 16 by 16 drag handle of InputVariableCtrl.
        /// </summary>
        internal static Bitmap MultiLines
        {
            get { return new Bitmap(Open("MultiLines.png")); }
        }
    }
}
