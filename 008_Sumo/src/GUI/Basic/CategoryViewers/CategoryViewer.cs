/*
 * Draws objects as an icon grid grouped under bold category headers, lets a click on a header open
 * or close that category, and reports clicks and hovers on icons. AddObject fills _categories
 * (draw order) and _objs (lookup). Paint lays out the grid from the current width and records each
 * category's YPos, which MouseDown and MouseMove then use to turn a mouse point into a category
 * and an item index. EstimatedHeight applies the same layout rule so a host can size or scroll the
 * control, and EstimatedHeightChanged tells the host when a header toggle changes that height.
 * Clear disposes the images the control was given.
 */
using Sumo.GUI.Basic.ToolTips;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.CategoryViewers
{
    internal partial class CategoryViewer : UserControl
    {
        /// <summary>
        /// Number of grid columns. Paint and EstimatedHeight recompute it from Width/GridSize, and
        /// the hit tests reuse the last value.
        /// </summary>
        private int _inarow = 5;
        /// <summary>
        /// Category names in the order they were first added; this is the draw order, which the
        /// dictionary alone does not give.
        /// </summary>
        private List<String> _categories = new List<string>();
        private Dictionary<String, Category> _objs = new Dictionary<string,Category>();

        /// <summary>
        /// Grid size for the grid
        /// </summary>
        public float GridSize { get; set; }
        /// <summary>
        /// Item size, mostly smaller that grid size
        /// </summary>
        public float ItemSize { get; set; }
        /// <summary>
        /// Space between categories
        /// </summary>
        public float CategorySpace { get; set; }
        /// <summary>
        /// Used for scrolling
        /// </summary>
        public float ScrollUp { get; set; }

        /// <summary>
        /// Language component
        /// </summary>
        public String LanguageComponent { get; set; }

        /// <summary>
        /// Object the tooltip was last shown for, so MouseMove reopens the tooltip only when the
        /// pointer reaches a different item.
        /// </summary>
        private ObjectSelectedEventArgs _lastshown;

        public Event<ObjectSelectedEventArgs> ObjectClick = new Event<ObjectSelectedEventArgs>(true);
        public ObjectSelectedEventArgs Selected { get; set; }

        /// <summary>
        /// Estimated height for the control
        /// </summary>
        public float EstimatedHeight 
        {
            get
            {
                // With no width there is no layout yet, so the height is reported as 0.
                if (this.Width == 0)
                {
                    return 0;
                }
                _inarow = (int)(this.Width/GridSize);
                if (_inarow < 1) _inarow = 1;

                var sum = 0;
                foreach (var cat in _objs)
                {
                    if (cat.Value.Closed) continue;
                    // Ceiling division gives the rows this category needs. Example: width 160 and
                    // GridSize 30 give 5 columns, and 12 objects need (12+4)/5 = 3 rows.
                    sum += (cat.Value.Objects.Count + _inarow - 1)/_inarow;
                }
                // Adds one extra grid row, plus one header band for every category, open or
                // closed. With the 3 rows above, two categories and the default sizes: (3+1)*30 +
                // 2*24 = 168.
                return (sum + 1)*GridSize + _categories.Count*CategorySpace;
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

        public CategoryViewer()
        {
            GridSize = 30;
            CategorySpace = 24;
            ItemSize = 24;
            InitializeComponent();
            LanguageComponent = "";
            this.DoubleBuffered = true;
            this.MouseDown += CategoryViewer_MouseDown;
        }

        /// <summary>
        /// Uses the YPos values from the last Paint, so a hit matches what is on screen only after
        /// the control has been drawn. The first category whose YPos is below the pointer decides
        /// the case. If the pointer is inside its header band (CategorySpace above YPos), that
        /// category toggles; otherwise the pointer is in the previous category's items.
        /// </summary>
        void CategoryViewer_MouseDown(object sender, MouseEventArgs e)
        {
            Category prev = null;
            foreach (var desc in _categories)
            {
                if (_objs[desc].YPos > e.Y)
                {
                    if (_objs[desc].YPos - CategorySpace < e.Y)
                    {
                        _objs[desc].Closed = !_objs[desc].Closed;
                        // Opening or closing a category changes the total height, so the host is
                        // told before the repaint.
                        EstimatedHeightChanged.Invoke(this, System.EventArgs.Empty);
                        Refresh();
                        return;
                    }
                    break;
                }
                prev = _objs[desc];
            }

            // The pointer is above the first header or below a closed category, where no items are
            // drawn.
            if (prev == null || prev.Closed) return;
            var third = (int) ((e.Y - prev.YPos)/GridSize);
            var second = (int)(e.X / GridSize);
            // Gives the row-major index into the category's Objects. Example: YPos 54, pointer at
            // (75, 100), 5 columns: row (100-54)/30 = 1, column 75/30 = 2, index 1*5+2 = 7.
            var pos = third*_inarow + second;
            // Rejects points to the right of the last full column and past the last item of a
            // partly filled row.
            if (second < _inarow && prev.Objects.Count > pos)
            {
                Selected = prev.Objects[pos];
            }
            else
            {
                return;
            }
            // Raised on every hit, even when the same item is clicked again.
            ObjectClick.Invoke(this,Selected);
            Refresh();
        }

        /// <summary>
        /// Adds object
        /// </summary>
        /// <param name="obj">Object itself</param>
        /// <param name="im">Image</param>
        /// <param name="desc">Description</param>
        /// <param name="category">Category, must be unique</param>
        public void AddObject(IComparable obj, Image im, string desc, string category)
        {
            // An unknown category name is appended to the draw order and gets a new Category,
            // which starts closed. Objects keep the order they were added in until Sort is called,
            // and each stores the LanguageComponent in effect when it was added.
            if (!_objs.ContainsKey(category))
            {
                _categories.Add(category);
                _objs[category] = new Category();
            }
            var os = new ObjectSelectedEventArgs();
            os.Object = obj;
            os.Image = im;
            os.Description = desc;
            os.Category = category;
            os.LanguageComponent = LanguageComponent;
            _objs[category].Objects.Add(os);
        }

        /// <summary>
        /// Sorts objects, needed between adds
        /// </summary>
        public void Sort()
        {
            foreach (Category c in _objs.Values)
            {
                // Sorts the items within each category with their default comparer; the order of
                // the categories stays as added.
                c.Objects.Sort();
            }
        }

        /// <summary>
        /// For each category it draws the translated header, advances top by CategorySpace and
        /// stores that value as YPos, the top of the first item row. A closed category shows only a
        /// line. An open one places its icons left to right and wraps when the next cell would pass
        /// the right edge, so each row holds _inarow icons.
        /// </summary>
        private void CategoryViewer_Paint(object sender, PaintEventArgs e)
        {
            using (var last = new Font(Font, FontStyle.Bold))
            {

                // Content is shifted up by the scroll offset, so the stored YPos values are in
                // control coordinates and compare directly with mouse coordinates.
                var top = -ScrollUp;
                float left = 0;
                var ctmp = left;
                _inarow = (int) (this.Width/GridSize);
                if (_inarow < 1) _inarow = 1;
                var g = e.Graphics;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                // Height of one line of bold text; it places each header so its bottom touches the
                // first item row.
                var size = g.MeasureString("A",last);

                foreach (var desc in _categories)
                {
                    g.DrawString(ObjectSelectedEventArgs.CategoryTranslate(LanguageComponent, desc), last, SumoSettings.CommonColors.Br_Black, GridSize-ItemSize, top + CategorySpace - size.Height);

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

                            if (ctmp > this.Width - GridSize)
                            {
                                ctmp = left;
                                top += GridSize;
                            }

                            // Scales the longer side of the image to ItemSize and centres the icon
                            // in its GridSize cell. Example: a 48x24 image with ItemSize 24 is
                            // drawn 24x12, offset 3 across and 9 down in a 30 cell.
                            if (os.Image.Width >= os.Image.Height)
                            {
                                var h = ItemSize*os.Image.Height/os.Image.Width;
                                g.DrawImage(os.Image, ctmp + (GridSize - ItemSize)/2, top + (GridSize - h)/2, ItemSize, h);
                            }
                            else
                            {
                                var w = ItemSize*os.Image.Width/os.Image.Height;
                                g.DrawImage(os.Image, ctmp + (GridSize - w)/2, top + (GridSize - ItemSize)/2, w, ItemSize);
                            }


                            ctmp += GridSize;
                        }

                        // Moves past the last, possibly partial, row so the next header starts
                        // below it.
                        top += GridSize;
                    }
                    ctmp = left;
                }
            }
        }

        /// <summary>
        /// Clears the object list
        /// </summary>
        public void Clear()
        {
            // Disposes every image passed to AddObject, so callers must not use those images after
            // Clear.
            foreach (var cateogory in _objs)
            {
                foreach (var obj in cateogory.Value.Objects)
                {
                    obj.Image.Dispose();
                }
            }
            _objs.Clear();
            _categories.Clear();
        }

        private void CategoryViewer_MouseMove(object sender, MouseEventArgs e)
        {
            // Horizontal offset of the grid. It is zero here, matching Paint, which starts each
            // row at left 0.
            int fourth = 0;
            Category cat = null;

            foreach (var c in _categories)
            {
                if (_objs[c].YPos > e.Y)
                {
                    break;
                }
                cat = _objs[c];
            }

            if (cat == null || cat.Closed) 
            {
                return;
            }

            var third = (int) ((e.Y - cat.YPos)/GridSize);
            var second = (int)((e.X - fourth)/ GridSize);
            var pos = third*_inarow + second;
            if (second < _inarow && cat.Objects.Count > pos)
            {
                if (!Object.ReferenceEquals(_lastshown,cat.Objects[pos]))
                {
                    _lastshown = cat.Objects[pos];
                    // Passes the tooltip the hovered cell's bounds in control coordinates plus the
                    // pointer position. The description is translated and falls back to the raw
                    // text.
                    ToolTipWindow.ShowToolTip("", LanguageSupport.Instance().TranslateEntryWithDefault(_lastshown.Description, _lastshown.Description), (int)(fourth + second * GridSize), (int)(cat.YPos + third * GridSize), (int)(fourth + (second + 1) * GridSize), (int)(cat.YPos + (third + 1) * GridSize),e.X, e.Y);
                }
            }
            else
            {
                // Leaving all cells resets _lastshown, so moving back onto the same item shows its
                // tooltip again.
                ToolTipWindow.HideToolTip();
                _lastshown = null;
            }
        }

        /// <summary>
        /// Generates bigger images for each category and saves them as png files
        /// </summary>
        /// <param name="gridsize">grid size in new images</param>
        /// <param name="itemsize">item size in new images</param>
        /// <param name="columnCount">number of columns</param>
        public void GenerateBigImages(int gridsize, int itemsize, int columnCount)
        {
            // Writes one PNG per category, named after the category and saved relative to the
            // current working directory. It uses columnCount fixed columns instead of the control
            // width. Example: 7 objects, 3 columns and gridsize 64 give a 192x192 image with rows
            // of 3, 3 and 1.
            foreach (var cat in _categories)
            {

                var width = columnCount*gridsize;
                // Ceiling division gives the number of rows, so a partial last row still gets its
                // full height.
                var height = gridsize * ((_objs[cat].Objects.Count + columnCount - 1) / columnCount);
                int ctmp = 0;

                var top = 0;

                using (var newIm = new Bitmap(width, height))
                {
                    using (var g = Graphics.FromImage(newIm))
                    {

                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        foreach (var os in _objs[cat].Objects)
                        {
                            if (ctmp > newIm.Width - gridsize)
                            {
                                ctmp = 0;
                                top += gridsize;
                            }

                            if (os.Image.Width >= os.Image.Height)
                            {
                                // The cast to float keeps the fraction of the scaled side, which
                                // integer division would drop.
                                var h = ((float) itemsize*os.Image.Height)/os.Image.Width;
                                g.DrawImage(os.Image, ctmp + (gridsize - itemsize)/2, top + (gridsize - h)/2, itemsize, h);
                            }
                            else
                            {
                                var w = ((float) itemsize*os.Image.Width)/os.Image.Height;
                                g.DrawImage(os.Image, ctmp + (gridsize - w)/2, top + (gridsize - itemsize)/2, w, itemsize);
                            }

                            ctmp += gridsize;
                        }
                        newIm.Save(cat + ".png");
                    }
                }
            }
        }
    }
}
