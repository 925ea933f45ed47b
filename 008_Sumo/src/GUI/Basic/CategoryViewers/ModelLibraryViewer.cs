/*
 * Shows a text list of objects grouped under category headers that open and close on a left click,
 * with one selected item and an optional multiple selection. AddObject builds _categories and
 * _objs. Paint lays out one row per item and records each category's YPos, which MouseClick uses
 * to find the clicked header or row. The Select and AddSelect methods let other code set the
 * selection by object reference or by description. When ShowModelOpen is set, a right click on an
 * item opens a menu that starts Excel on the model's file in read-only mode.
 */
using System.ComponentModel;

using Sumo.Logic.Models;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.CategoryViewers
{
    internal partial class ModelLibraryViewer : UserControl
    {
        private List<String> _categories = new List<string>();
        private Dictionary<String, Category> _objs = new Dictionary<string, Category>();

        /// <summary>
        /// Height of an item
        /// </summary>
        public float ItemHeight { get; set; }
        /// <summary>
        /// Space between categories
        /// </summary>
        public float CategorySpace { get; set; }
        /// <summary>
        /// Used for scrolling
        /// </summary>
        public float ScrollUp { get; set; }

        public Event<ObjectSelectedEventArgs> ObjectClick = new Event<ObjectSelectedEventArgs>(true);
        public ObjectSelectedEventArgs Selected { get; set; }
        /// <summary>
        /// Paint highlights these items with a separate brush; an item that is also Selected gets
        /// the single-selection background instead.
        /// </summary>
        public List<ObjectSelectedEventArgs> MultipleSelected { get; private set; }

        /// <summary>
        /// Language component
        /// </summary>
        public String LanguageComponent { get; set; }

        /// <summary>
        /// Estimated height for the control
        /// </summary>
        public float EstimatedHeight
        {
            get
            {
                var sum = 0;
                foreach (var cat in _objs)
                {
                    if (cat.Value.Closed) continue;
                    sum += cat.Value.Objects.Count;
                }
                // Example: three categories, two open ones holding 3 and 4 items, and the default
                // sizes give (7+1)*20 + 3*24 = 232.
                return (sum + 1)*ItemHeight + _categories.Count*CategorySpace;
            }
        }

        public Event EstimatedHeightChanged = new Event(true);

        /// <summary>
        /// Objects in the control
        /// </summary>
        public Dictionary<string, Category> Categories
        {
            get
            {
                return _objs;
            }
        }

        public ModelLibraryViewer()
        {
            ItemHeight = 20;
            CategorySpace = 24;
            InitializeComponent();
            this.DoubleBuffered = true;
            MultipleSelected = new List<ObjectSelectedEventArgs>();
            LanguageComponent = "";
        }

        /// <summary>
        /// Used to enable opening of the model file, only model files should use this method
        /// </summary>
        public Boolean ShowModelOpen { get; set; }

        /// <summary>
        /// Header text starts one default font height in from the left and item text two. YPos is
        /// the top of the category's first row, and MouseClick hit-tests against it.
        /// </summary>
        private void ModelLibraryViewer_Paint(object sender, PaintEventArgs e)
        {

            var top = -ScrollUp;
            var left = Constants.DPI.DefaultFontHeight;
            var textleft = 2 * left;

            var g = e.Graphics;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            foreach (var desc in _categories)
            {
                g.DrawString(ObjectSelectedEventArgs.CategoryTranslate(LanguageComponent,desc), this.Font, SumoSettings.CommonColors.Br_Black, left, top + CategorySpace - Constants.DPI.DefaultFontHeight);

                top += CategorySpace;
                _objs[desc].YPos = top;
                if (_objs[desc].Closed)
                {
                    g.DrawLine(SumoSettings.CategoryViewerColors.Pen_ClosedCategory, 0, top, this.Width, top);
                }
                else
                {
                    foreach (var os in _objs[desc].Objects)
                    {

                        // Selected takes precedence over MultipleSelected, so an item in both is
                        // drawn with the single-selection background.
                        if (Object.ReferenceEquals(Selected,os))
                        {
                            g.FillRectangle(SumoSettings.CategoryViewerColors.Br_SelectedBack, 0, top, this.Width, ItemHeight);
                        } 
                        else if (MultipleSelected.Contains(os))
                        {
                            g.FillRectangle(SumoSettings.CategoryViewerColors.Br_MultipleSelectedBack, 0, top, this.Width, ItemHeight);
                        }
                        
                        // Descriptions are drawn as stored, untranslated, and centred vertically
                        // in the row.
                        g.DrawString(os.Description, this.Font, SumoSettings.CommonColors.Br_Black, textleft, top + (ItemHeight - Constants.DPI.DefaultFontHeight) / 2);
                        top += ItemHeight;
                    }
                }
            }
        }

        /// <summary>
        /// Matches the wrapped object by reference, not by Equals, and returns the first match
        /// across the categories, or null.
        /// </summary>
        private ObjectSelectedEventArgs LookForObject(object o)
        {
            foreach (var cat in _objs.Values)
            {
                foreach (var obj in cat.Objects)
                {
                    if (Object.ReferenceEquals(obj.Object,o))
                    {
                        return obj;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the first category whose YPos is below the pointer. If the pointer is in that
        /// category's header band, a left click toggles it and other buttons do nothing. Otherwise
        /// the pointer is in the previous category's list.
        /// </summary>
        void ModelLibraryViewer_MouseClick(object sender, MouseEventArgs e)
        {
            Category prev = null;
            foreach (var desc in _categories)
            {
                if (_objs[desc].YPos > e.Y)
                {
                    if (_objs[desc].YPos - CategorySpace < e.Y)
                    {
                        if (e.Button == MouseButtons.Left)
                        {
                            _objs[desc].Closed = !_objs[desc].Closed;
                            EstimatedHeightChanged.Invoke(this, System.EventArgs.Empty);
                            Refresh();
                        }
                        return;
                    }
                    break;
                }
                prev = _objs[desc];
            }

            if (prev == null || prev.Closed) return;
            // Row index counted from the top of the list. Example: YPos 54, a click at Y 100 and
            // ItemHeight 20 give row 2.
            var third = (int) ((e.Y - prev.YPos)/ItemHeight);

            if (prev.Objects.Count > third)
            {
                Selected = prev.Objects[third];
                // A right click with ShowModelOpen returns before MultipleSelected is cleared and
                // without raising ObjectClick.
                if (e.Button == MouseButtons.Right && ShowModelOpen)
                {
                    cm_model.Show(Cursor.Position);
                    Refresh();
                    return;
                }
            }
            else
            {
                // A click below the last item clears the single selection.
                Selected = null;
            }

            MultipleSelected.Clear();
            // Only a left click on an item raises ObjectClick; a right click without the menu only
            // selects.
            if (e.Button == MouseButtons.Left && Selected != null)
            {
                ObjectClick.Invoke(this, Selected);
                Refresh();
            }
        }

        /// <summary>
        /// Adds object
        /// </summary>
        /// <param name="obj">Object itself</param>
        ///<param name="desc">Description</param>
        /// <param name="category">Category, must be unique</param>
        public void AddObject(IComparable obj,string desc, string category)
        {
            // A category is appended to the draw order on first use and starts closed; items keep
            // their insertion order and carry no image.
            if (!_objs.ContainsKey(category))
            {
                _categories.Add(category);
                _objs[category] = new Category();
            }
            var os = new ObjectSelectedEventArgs();
            os.Object = obj;
            os.Image = null;
            os.Description = desc;
            os.Category = category;
            os.LanguageComponent = LanguageComponent;
            _objs[category].Objects.Add(os);
        }

        /// <summary>
        /// Clears the object list
        /// </summary>
        public void Clear()
        {
            // There are no images to dispose here; Selected and MultipleSelected are left as they
            // are.
            _objs.Clear();
            _categories.Clear();
        }

        /// <summary>
        /// Adds an object to the selection and turns a single selection into a multiple one. Null,
        /// or an object that is already selected, changes nothing. If anything is selected, the
        /// current Selected moves into MultipleSelected (only the first time), the match is added,
        /// and Selected becomes null. Example: with A selected, adding B gives [A, B] and adding C
        /// then gives [A, B, C]. The method always returns true.
        /// </summary>
        public Boolean AddSelectObject(Object o)
        {
            if (o == null)
            {
                return true;
            }
            var val = LookForObject(o);
            if (!MultipleSelected.Contains(val) && !Object.ReferenceEquals(Selected,val))
            {
                if (Selected != null || MultipleSelected.Count > 0)
                {
                    if (MultipleSelected.Count == 0)
                    {
                        MultipleSelected.Add(Selected);
                    }
                    MultipleSelected.Add(val);
                    Selected = null;
                }
                else 
                {
                    Selected = val; 
                }

            }
            return true;
        }

        /// <summary>
        /// Replaces any existing selection. It returns false when no item wraps o, leaving Selected
        /// null; a null o clears the selection and counts as success.
        /// </summary>
        public Boolean SelectObject(Object o)
        {
            MultipleSelected.Clear();
            if (o == null)
            {
                Selected = null;
                return true;
            }

            Selected = LookForObject(o);
            return (Selected != null);
        }

        /// <summary>
        /// Uses an exact, case-sensitive match against the stored description, searched in _objs
        /// enumeration order; the first match wins. A null or empty text clears the selection.
        /// </summary>
        public Boolean SelectDescription(String text)
        {
            MultipleSelected.Clear();
            if (String.IsNullOrEmpty(text))
            {
                Selected = null;
                return true;
            }
            foreach (var cat in _objs.Values)
            {
                foreach (var obj in cat.Objects)
                {
                    if (obj.Description == text)
                    {
                        Selected = obj;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike SelectDescription, it keeps the existing MultipleSelected entries, adds the first
        /// match to them and also makes that match Selected. It returns false and changes nothing
        /// when no description matches.
        /// </summary>
        public Boolean AddSelectDescription(String text)
        {
            foreach (var cat in _objs.Values)
            {
                foreach (var obj in cat.Objects)
                {
                    if (obj.Description == text)
                    {
                        Selected = obj;
                        MultipleSelected.Add(obj);
                        return true;
                    }
                }
            }
            return false;
        }

        private void openModelFileReadOnlyModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (Selected != null)
            {
                // Selected.Object is cast to Model, so the menu should only be enabled through
                // ShowModelOpen for lists of models. A missing path or a missing file is logged
                // and reported to the user.
                var model = (Model)Selected.Object;
                if (model != null)
                {
                    if (String.IsNullOrEmpty(model.ProxyForFile))
                    {
                        GSE.Logger.LogError("GUI_OPERATION","Model open with Excel: Model file is not specified (" + model.Name + ")");
                        Sumo.Support.Logging.SumoMessageBox.Show("Can't open that model, sorry. See log for details.");
                        return;
                    }
                    if (!AlriBex.Support.SumoFileHandler.Exists(model.ProxyForFile))
                    {
                        GSE.Logger.LogError("GUI_OPERATION","Model open with Excel: Model file is missing: " + model.ProxyForFile + " (" + model.Name + ")");
                        Sumo.Support.Logging.SumoMessageBox.Show("Can't open that model, sorry. See log for details.");
                        return;
                    }
                    openExcelFile(model.ProxyForFile);
                    
                }
            }
        }

        /// <summary>
        /// Starts Excel by its executable name with /r for read-only; the path is quoted so spaces
        /// survive. A failure to start, such as Excel not being found, is logged and reported
        /// rather than thrown.
        /// </summary>
        private void openExcelFile(String path)
        {
            try
            {
                var info = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "EXCEL.EXE",
                    Arguments = "/r \"" + path + "\""
                };
                System.Diagnostics.Process.Start(info);
            }
            catch (Exception ex)
            {
                GSE.Logger.LogException(ex);
                Sumo.Support.Logging.SumoMessageBox.Show("Can't open that model, sorry. See log for details");
            }

        }

        private void ModelLibraryViewer_MouseMove(object sender, MouseEventArgs e)
        {
        }
    }
}
