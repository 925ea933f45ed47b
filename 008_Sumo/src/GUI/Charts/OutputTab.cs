/*
 * Abstract base for chart tabs: a double-buffered user control that also serves as a page of a tab
 * container (the ITCPage members) and as a listener for simulation engine variables. The
 * constructor routes the control's drag events to the abstract EnableDrop and ExecuteDrop and
 * claims an identifier from GSE.Project.ChartIDStore. FromXML restores the tab's name, color and
 * identifier. ShowScrollbars shows or hides the designer-built horizontal and vertical DyScrollBar
 * pair. Subclasses supply cloning, XML output, the icon, reset and engine update behaviour.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Sumo.Engine.Interfaces;
using Sumo.GUI.Basic.ScrollBars;

namespace Sumo.GUI.Charts
{
    // Intermediate class to share some charts-type functionalities
    abstract class OutputTab : UserControl, IVariablesListenersContainer, ICloneable, Basic.Panels.ITCPage
    {
        #region local variables
        /// <summary>
        /// Bottom strip holding hbar in Panel1; Panel2 is fixed and left empty, so hiding this
        /// container also hides hbar.
        /// </summary>
        private SplitContainer sc_bottom;
        protected DyScrollBar hbar;
        protected DyScrollBar vbar;
        /// <summary>
        /// Padding in pixels applied at the top, and at the bottom when the scrollbars are hidden.
        /// </summary>
        private int _radius = 10;
        private bool _showscroll;
        private string _type_id = "";

        public Color ITCPage_Color { get; set; } = Color.White;
        #endregion

        #region constructor
        public OutputTab(string type_id)
        {
            // InitializeComponent must run first: the ShowScrollbars setter below dereferences
            // sc_bottom and vbar.
            InitializeComponent();
            this.DoubleBuffered = true;
            this.AllowDrop = true;
            this.DragEnter += new DragEventHandler(OutputTab_EnableDrop);
            this.DragOver += new DragEventHandler(OutputTab_EnableDrop);
            this.DragDrop += new DragEventHandler(OutputTab_DragDrop);
            ShowScrollbars = false;
            // The identifier is claimed here, so every tab has one even before FromXML asks to
            // switch it.
            UniqueIdentifier = GSE.Project.ChartIDStore.ClaimNewIdentifier(this);
            _type_id = type_id;
        }


        public override string ToString()
        {
            return string.Format("OutputTab #{0} {1}", UniqueIdentifier, _type_id);
        }

        public virtual void SimulationReset() { }

        /// <summary>
        /// Wired to both DragEnter and DragOver, so the subclass's EnableDrop is asked again as the
        /// cursor moves and the effect is either Move or None.
        /// </summary>
        private void OutputTab_EnableDrop(Object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (EnableDrop(e))
                e.Effect = DragDropEffects.Move;
            else
                e.Effect = DragDropEffects.None;
        }

        private void OutputTab_DragDrop(Object sender, System.Windows.Forms.DragEventArgs e)
        {
            ExecuteDrop(e);
        }
        #endregion
        #region public methods

        // Object cloning
        public abstract Object Clone();
        /// <summary>
        /// Missing attributes fall back to "unnamed tab", white and the current identifier. The
        /// result of SwitchIdentifier is ignored, so if the store refuses the saved id, the tab
        /// keeps the id it claimed in the constructor.
        /// </summary>
        public virtual void FromXML(System.Xml.XmlNode node)
        {
            this.Text = Support.Conversion.ProjectXmlHelper.ReadParamString(node, "name", "unnamed tab");
            ITCPage_Color = Support.Conversion.DConv.HexToColor(Support.Conversion.ProjectXmlHelper.ReadParamString(node, "color", "FFFFFF"));
            this.SwitchIdentifier(Support.Conversion.ProjectXmlHelper.ReadParamInt(node, "id", UniqueIdentifier));
        }

        /// <summary>
        /// UniqueIdentifier changes only when the store reports success; otherwise it is left as it
        /// was.
        /// </summary>
        public bool SwitchIdentifier(int id)
        {
            bool success = GSE.Project.ChartIDStore.SwitchIdentifier(this, id);
            if (success) UniqueIdentifier = id;
            return success;
        }

        public int UniqueIdentifier { get; private set; }

        #endregion

        #region IVariableListener implementation
        public abstract void UpdateFromEngine(Engine.ProtoEngine engine);
        public abstract void StartUpdate();
        public abstract void StopUpdate();
        public abstract bool IsRegistered { get; }
        public abstract void RegisterListeners(bool simStart);
        public abstract void UnregisterListeners();
        #endregion

        #region public virtual method

        public virtual void ApplyUserSettings() { }
        #endregion

        #region ITCPageTab implementation
        public abstract System.Drawing.Image ITCPage_Icon { get; }
        public Control ITCPage_Control { get { return this; } }
        public bool ITCPage_Enabled { get { return Enabled; } set { Enabled = value; } }
        public string ITCPage_Text { get { return this.Text; } set { this.Text = value; } }

        public bool ShowScrollbars
        {
            get { return _showscroll; }
            set
            {
                _showscroll = value;
                // Shown: the bottom padding drops to 0 because sc_bottom takes the bottom edge.
                // The right panel is sized to the vertical bar's width; with the designer sizes,
                // SplitterDistance is 369 - 20 = 349, and the strip height becomes 20 so both bars
                // have the same thickness.
                if (_showscroll)
                {
                    this.Padding = new Padding(0, _radius, 0, 0);
                    sc_bottom.Show();
                    vbar.Show();
                    sc_bottom.Panel2MinSize = _radius/ 2;
                    sc_bottom.SplitterDistance = sc_bottom.Width - vbar.Width;
                    sc_bottom.Height = vbar.Width;
                }
                else
                {
                    // Hidden: padding is _radius (10) on both top and bottom.
                    this.Padding = new Padding(0, _radius, 0, _radius);
                    sc_bottom.Hide();
                    vbar.Hide();
                }
            }
        }

        #endregion

        #region abstract methods


        public abstract void ObjectXML(Support.DataManipulation.IStringBuilder sbuilder, string tab);

        // Called to handle drag and drop enablement
        abstract public bool EnableDrop(System.Windows.Forms.DragEventArgs e);
        // Called when drop happens
        abstract public void ExecuteDrop(System.Windows.Forms.DragEventArgs e);
        // Called when reset happens
        abstract public void Reset();

        #endregion


        #region Drawing galore
        private const int WM_SETREDRAW = 0x000B;
        #endregion

        private void InitializeComponent()
        {
            this.sc_bottom = new System.Windows.Forms.SplitContainer();
            this.hbar = new DyScrollBar();
            this.vbar = new DyScrollBar();
            ((System.ComponentModel.ISupportInitialize)(this.sc_bottom)).BeginInit();
            this.sc_bottom.Panel1.SuspendLayout();
            this.sc_bottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // sc_bottom
            // 
            this.sc_bottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.sc_bottom.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.sc_bottom.IsSplitterFixed = true;
            this.sc_bottom.Location = new System.Drawing.Point(0, 264);
            this.sc_bottom.Name = "sc_bottom";
            // 
            // sc_bottom.Panel1
            // 
            this.sc_bottom.Panel1.Controls.Add(this.hbar);
            this.sc_bottom.Size = new System.Drawing.Size(369, 20);
            this.sc_bottom.SplitterDistance = 293;
            this.sc_bottom.SplitterWidth = 1;
            this.sc_bottom.TabIndex = 1;
            this.sc_bottom.Visible = false;
            // 
            // hbar
            // 
            this.hbar.AttachedToControl = null;
            this.hbar.Bounded = true;
            this.hbar.ButtonArea = 20F;
            this.hbar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hbar.LargeViewProportion = 0.5F;
            this.hbar.Location = new System.Drawing.Point(0, 0);
            this.hbar.Name = "hbar";
            this.hbar.PreferredMaximum = 100F;
            this.hbar.PreferredMinimum = 0F;
            this.hbar.Size = new System.Drawing.Size(293, 20);
            this.hbar.SmallChange = 1F;
            this.hbar.TabIndex = 0;
            this.hbar.Value = 0F;
            this.hbar.Vertical = false;
            this.hbar.ViewArea = 20F;
            this.hbar.WheelShift = true;
            this.hbar.WheelViewProportion = 0.000833F;
            // 
            // vbar
            // 
            this.vbar.AttachedToControl = null;
            this.vbar.Bounded = true;
            this.vbar.ButtonArea = 20F;
            this.vbar.Dock = System.Windows.Forms.DockStyle.Right;
            this.vbar.LargeViewProportion = 0.5F;
            this.vbar.Location = new System.Drawing.Point(349, 0);
            this.vbar.Name = "vbar";
            this.vbar.PreferredMaximum = 100F;
            this.vbar.PreferredMinimum = 0F;
            this.vbar.Size = new System.Drawing.Size(20, 264);
            this.vbar.SmallChange = 1F;
            this.vbar.TabIndex = 2;
            this.vbar.Value = 0F;
            this.vbar.Vertical = true;
            this.vbar.ViewArea = 20F;
            this.vbar.WheelShift = false;
            this.vbar.WheelViewProportion = 0.000833F;
            // 
            // OutputTab
            // 
            this.Controls.Add(this.vbar);
            this.Controls.Add(this.sc_bottom);
            this.Name = "OutputTab";
            this.Size = new System.Drawing.Size(369, 284);
            this.sc_bottom.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sc_bottom)).EndInit();
            this.sc_bottom.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
