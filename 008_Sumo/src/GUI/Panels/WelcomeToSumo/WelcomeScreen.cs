using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AlriBex.Support;
using Sumo.GUI.Basic.Buttons;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Examples;

namespace Sumo.GUI.Panels.WelcomeToSumo
{
    /// <summary>
    /// The opening page. Boxes of picture buttons start a new project or open one, open a recent
    /// project, an example or a manual; a last box shows the licence state with a link to extend it.
    /// </summary>
    internal class WelcomeScreen : UserControl
    {
        public Event<StringEventArgs> WE_RecentProject = new Event<StringEventArgs>(true);
        public Event<StringEventArgs> WE_ManualClicked = new Event<StringEventArgs>(true);
        public Event WE_NewProject = new Event(true);
        public Event WE_OpenProject = new Event(true);
        public Event WE_LicenseExtend = new Event(true);

        private WelcomeClass _start;
        private WelcomeClass _license;
        private WelcomeClass _recent;
        private WelcomeClass _examples;
        private WelcomeClass _manuals;
        private Label lb_license = new Label();
        private LinkLabel ll_extend = new LinkLabel();

        /// <summary>
        /// Each recent project's button with the file it opens.
        /// </summary>
        private List<KeyValuePair<Control, string>> _recentProjects = new List<KeyValuePair<Control, string>>();

        public WelcomeScreen()
        {
            AutoScroll = true;
            BackColor = SumoSettings.CommonColors.Col_Back;

            _start = new WelcomeClass(new Label(), 1, 1,
                CreateButton(ImageCache.SumoNewProject, null, (s, e) => WE_NewProject.Invoke(this, EventArgs.Empty)),
                CreateButton(ImageCache.SumoOpen, null, (s, e) => WE_OpenProject.Invoke(this, EventArgs.Empty)));
            ll_extend.LinkClicked += (s, e) => WE_LicenseExtend.Invoke(this, EventArgs.Empty);
            _license = new WelcomeClass(new Label(), 3, 0.6f, lb_license, ll_extend);
            _recent = new WelcomeClass(new Label(), 1.5f, 1.5f) { StartNewLine = true };
            _examples = new WelcomeClass(new Label(), 1.5f, 1.5f) { StartNewLine = true };
            _manuals = new WelcomeClass(new Label(), 1, 1) { StartNewLine = true };

            foreach (WelcomeClass box in Boxes)
            {
                box.Label.AutoSize = true;
                box.Label.Font = new Font(Font.FontFamily, Font.Size * 1.5f, FontStyle.Bold);
                Controls.Add(box.Label);
                Controls.AddRange(box.BoxWidgets.ToArray());
            }
        }

        private IEnumerable<WelcomeClass> Boxes
        {
            get { return new[] { _start, _license, _recent, _examples, _manuals }; }
        }

        /// <summary>
        /// Sets the texts and lists the manuals: the PDF files of the install's and of each active
        /// process code's Documents folder.
        /// </summary>
        public void Init(WorkingTable table)
        {
            var ls = LanguageSupport.Instance();
            ls.AddControl(_start.Label, LanguageSupport.ControlText, "@TR_WELCOME_LABEL_START");
            ls.AddControl(_start.BoxWidgets[0], PictureButton.PictureButtonText, "@TR_WELCOME_BUTTON_NEWPROJECT");
            ls.AddControl(_start.BoxWidgets[1], PictureButton.PictureButtonText, "@TR_WELCOME_BUTTON_OPENPROJECT");
            ls.AddControl(_license.Label, LanguageSupport.ControlText, "@TR_WELCOME_LABEL_LICENSE");
            ls.AddControl(ll_extend, LanguageSupport.ControlText, "@TR_WELCOME_BUTTON_EXTENDLICENSE");
            ls.AddControl(_recent.Label, LanguageSupport.ControlText, "@TR_WELCOME_LABEL_RECENT");
            ls.AddControl(_examples.Label, LanguageSupport.ControlText, "@TR_WELCOME_LABEL_EXAMPLES");
            ls.AddControl(_manuals.Label, LanguageSupport.ControlText, "@TR_WELCOME_LABEL_MANUALS");

            var manuals = new List<Control>();
            var dirs = new List<string> { Path.Combine(GSE.Settings.InstallPath, "Documents") };
            foreach (var pcInfo in GSE.Settings.ProcessCodes)
                if (pcInfo.Active)
                    dirs.Add(Path.Combine(pcInfo.Path, "Documents"));
            foreach (string dir in dirs)
            {
                DirectoryInfo di = new DirectoryInfo(dir);
                if (!di.Exists)
                    continue;
                foreach (FileInfo fi in di.GetFiles("*.pdf"))
                {
                    if (SumoFileHandler.IgnoreFile(fi))
                        continue;
                    string path = fi.FullName;
                    var bt = CreateButton(null, Path.GetFileNameWithoutExtension(fi.Name), (s, e) => WE_ManualClicked.Invoke(this, new StringEventArgs(path)));
                    bt.ImageAltText = "PDF";
                    manuals.Add(bt);
                }
            }
            SetWidgets(_manuals, manuals);
        }

        /// <summary>
        /// Shows the licence state: a message key or a plain text, with the key's arguments.
        /// </summary>
        public void SetLicenseInfo(string text, string[] args = null)
        {
            lb_license.Text = LanguageSupport.Instance().Translate(text, args ?? new string[0]);
        }

        public void SetExamples(ExampleCollection examples)
        {
            var buttons = new List<Control>();
            foreach (Example example in examples.Examples.Values)
            {
                string path = example.FullPath;
                string name = string.IsNullOrEmpty(example.Category) ? example.Name : example.Category + ": " + example.Name;
                buttons.Add(CreateButton(example.Image, name, (s, e) => WE_RecentProject.Invoke(this, new StringEventArgs(path))));
            }
            SetWidgets(_examples, buttons);
        }

        /// <summary>
        /// One button a project file, in the order given; the button shows the plant image saved in
        /// the project, and its tool tip the path.
        /// </summary>
        public void FillRecentProjects(List<string> recent)
        {
            _recentProjects.Clear();
            var buttons = new List<Control>();
            foreach (string path in recent)
            {
                Image image = File.Exists(path) ? BasicProjectPackager.GetProjectImage(path) : null;
                var bt = CreateButton(image, Path.GetFileNameWithoutExtension(path), (s, e) => WE_RecentProject.Invoke(this, new StringEventArgs(path)));
                bt.ToolTip = path;
                buttons.Add(bt);
                _recentProjects.Add(new KeyValuePair<Control, string>(bt, path));
            }
            SetWidgets(_recent, buttons);
        }

        public IEnumerable<KeyValuePair<Control, string>> GetRecentProject()
        {
            return _recentProjects;
        }

        private PictureButton CreateButton(Image image, string text, EventHandler click)
        {
            var bt = new PictureButton();
            bt.SetPicture(image);
            if (text != null)
                bt.ButtonText = text;
            // Only the left button opens; the right one is left to the context menu.
            bt.MouseClick += (s, e) => { if (e.Button == MouseButtons.Left) click(s, e); };
            return bt;
        }

        private void SetWidgets(WelcomeClass box, List<Control> widgets)
        {
            SuspendLayout();
            foreach (Control c in box.BoxWidgets)
            {
                Controls.Remove(c);
                c.Dispose();
            }
            box.BoxWidgets = widgets;
            Controls.AddRange(widgets.ToArray());
            ResumeLayout(false);
            ArrangeBoxes();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ArrangeBoxes();
        }

        /// <summary>
        /// Boxes follow each other left to right and wrap at the right edge; a box with
        /// StartNewLine always begins a new line. Each widget of a box is 75 x 81 pixels times the
        /// box's scale and the DPI scale; widgets wrap inside the box. Empty boxes are hidden.
        /// </summary>
        private void ArrangeBoxes()
        {
            float dpi = Constants.DPI.DPIScale;
            int gap = (int)(10 * dpi);
            int x = gap, y = gap, rowBottom = gap;
            Point scroll = AutoScrollPosition;
            foreach (WelcomeClass box in Boxes)
            {
                int n = box.BoxWidgets.Count;
                box.Label.Visible = n > 0;
                if (n == 0)
                    continue;

                int w = (int)(75 * box.ScaleX * dpi);
                int h = (int)(81 * box.ScaleY * dpi);
                int perRow = Math.Max(1, Math.Min(n, (ClientSize.Width - gap) / (w + gap)));
                int boxWidth = Math.Max(box.Label.PreferredWidth, perRow * (w + gap) - gap);
                if (x > gap && (box.StartNewLine || x + boxWidth > ClientSize.Width - gap))
                {
                    x = gap;
                    y = rowBottom + 2 * gap;
                }

                box.Label.Location = new Point(x + scroll.X, y + scroll.Y);
                int top = y + box.Label.PreferredHeight + gap / 2;
                for (int i = 0; i < n; i++)
                    box.BoxWidgets[i].Bounds = new Rectangle(x + (i % perRow) * (w + gap) + scroll.X, top + (i / perRow) * (h + gap) + scroll.Y, w, h);

                rowBottom = Math.Max(rowBottom, top + ((n - 1) / perRow + 1) * (h + gap) - gap);
                x += boxWidth + 3 * gap;
            }
        }
    }
}
