using System.Drawing;

namespace serverapp.Properties
{
    /// <summary>
    /// Images of the configuration window, embedded as PNG files from Properties/Images; the
    /// files are blank placeholders.
    /// </summary>
    internal class Resources
    {
        internal static Bitmap Loader
        {
            get { return GetImage("Loader"); }
        }

        internal static Bitmap Error_Icon
        {
            get { return GetImage("Error_Icon"); }
        }

        internal static Bitmap Success_Icon
        {
            get { return GetImage("Success_Icon"); }
        }

        internal static Bitmap Connect_Button
        {
            get { return GetImage("Connect_Button"); }
        }

        private static Bitmap GetImage(string name)
        {
            // The stream stays open: a Bitmap reads from its stream for as long as it lives.
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("serverapp.Properties.Images." + name + ".png"));
        }
    }
}
