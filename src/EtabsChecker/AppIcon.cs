/*
 * Loads the application icon from an embedded assembly resource and returns a copy of it.
 */
using System.Drawing;
using System.IO;
using System.Reflection;

namespace EtabsChecker
{
    internal static class AppIcon
    {
        internal static Icon Create()
        {
            // The clone is returned because the stream and the first icon are disposed when these
            // using blocks exit.
            using (Stream resource = typeof(AppIcon).Assembly.GetManifestResourceStream("EtabsChecker.AppIcon"))
            using (Icon icon = new Icon(resource))
                return (Icon)icon.Clone();
        }
    }
}
