using System.Collections.Concurrent;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Windows.Forms;

using Ionic.Zip;

using AlriBex;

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
}
