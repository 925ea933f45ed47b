/*
 * Builds a pipe style from an INI file: the arrow flag, the grab colour and a numbered run of
 * solid layers. Layer keys L1_, L2_ and so on are read in order until a width that is missing or
 * not positive is found. Clone makes a named copy that shares the same INIManager and clones each
 * layer, without reading the file again.
 */
using System.Windows.Forms;
using System.Drawing;
using AlriBex.Support;
using Sumo.Support.DataManipulation;

namespace Sumo.Logic.Plants
{
    class FilePipeStyle : PipeStyle
    {
        #region Properties
        public ProcessCodeInfo ProcessCodeInfo { get; set; }

        #region Statics and such

        /// <summary>
        /// A static dictionary, so a single registry is shared across every instance.
        /// </summary>
        public static CaselessDictionary<FilePipeStyle> RegisteredStyles = new CaselessDictionary<FilePipeStyle>();

        #endregion
        #endregion

        #region Plumbing

        private INIManager _ini;
        /// <summary>
        /// Used only by Clone, which fills the fields itself instead of loading a file.
        /// </summary>
        private FilePipeStyle(string name)
            : base(name) { }

        public string GetPath()
        {
            return _ini.LastLoadedFile;
        }

        public FilePipeStyle(ProcessCodeInfo pci, string name, string path)
            : base(name)
        {
            ProcessCodeInfo = pci;
            _ini = new INIManager();
            _ini.LoadINI(path);

            //get non-layer variables
            _drawArrow = _ini.GetBoolean("L1_EndArrow", false);

            _grabColor = Color.FromArgb(_ini.GetInteger("GP_Red", 0), _ini.GetInteger("GP_Green", 0), _ini.GetInteger("GP_Blue", 0));

            //get pipe layers
            int counter = 1;

            float checker;
            // A missing width defaults to 0, which ends the loop. With L1_Width 5, L2_Width 3 and
            // no L3_Width, two layers are built, and any L4 keys are ignored.
            while ((checker = _ini.GetFloat(string.Format("L{0}_Width", counter), 0)) > 0)
            {
                _layers.Add(new SolidPipeStyleLayer(Color.FromArgb(_ini.GetInteger(string.Format("L{0}_Red", counter), 0), _ini.GetInteger(string.Format("L{0}_Green", counter), 0), _ini.GetInteger(string.Format("L{0}_Blue", counter), 0)), checker));

                counter++;
            }
        }

        public FilePipeStyle Clone(string name)
        {
            FilePipeStyle p = new FilePipeStyle(name);
            // The copy holds the same INIManager reference, so GetPath on either style returns the
            // same file.
            p._ini = _ini;
            p.ProcessCodeInfo = ProcessCodeInfo;
            p._drawArrow = _drawArrow;
            p._grabColor = _grabColor;
            foreach (IPipeStyleLayer layer in _layers)
            {
                p._layers.Add(layer.Clone());
            }
            return p;
        }

        #endregion
    }
}
