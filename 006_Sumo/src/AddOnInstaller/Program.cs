using System.Collections.Concurrent;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Windows.Forms;

using Ionic.Zip;

namespace AddOnInstaller
{
    /// <summary>
    /// The application the add-ons are installed into.
    /// </summary>
    enum App
    {
        Sumo,
        Dynamizu
    }

    static class Program
    {
        /// <summary>
        /// Installs the add-on package given as the first argument, as the main program's Help
        /// menu and the .dya file association start it.
        /// </summary>
        [System.STAThread]
        internal static void Main(string[] args)
        {
            // The settings are the main program's: its registry key and sumo.ini folder.
            Constants.Versioning.RegistryVersion = "Calsatia26";
            Application.EnableVisualStyles();
            Application.Run(new Form1(args.Length > 0 ? args[0] : ""));
        }
    }
}
