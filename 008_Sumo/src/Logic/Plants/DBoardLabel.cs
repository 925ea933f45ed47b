/*
 * Holds one label's settings: an identifier, a visibility flag, text, a font and an associated
 * WorkingTable, all as plain auto-properties, where only Font starts non-null, set to the GUI
 * default font.
 */
using System.Drawing;

using Sumo.Support.DataManipulation;
using SumoGUITools;

namespace Sumo.Logic.Plants
{
    class DBoardLabel
    {
        public int Identifier
        {
            get;
            set;
        }

        public bool Visible
        {
            get;
            set;
        }

        public string Text
        {
            get;
            set;
        }

        public Font Font
        {
            get;
            set;
        }

        public WorkingTable Table
        {
            get;
            set;
        }

        public DBoardLabel()
        {
            Font = GUIUtility.DefaultFont;
        }
    }
}
