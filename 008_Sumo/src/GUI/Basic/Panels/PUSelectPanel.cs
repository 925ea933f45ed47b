#region Using Declarations
// .NET
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

// Project
using Sumo.GUI.Basic.ToolTips;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using AlriBex.Support;
using Col = Sumo.Support.DataManipulation.SumoSettings.ModelOptionColors;
#endregion

namespace Sumo.GUI.Basic.Panels
{
    /// <summary>
    /// Scrollable panel that lists the choices for one process unit as colored labels and
    /// checkboxes and reports clicks through AttributeClicked; SelectPU rebuilds the whole content
    /// each time.
    /// </summary>
    internal class PUSelectPanel : DyScrollArea
    {
        #region Properties
        /// <summary>
        /// Set by SelectPU to the mode of the last build; true means the list shows the multi
        /// unit's component members instead of model groups.
        /// </summary>
        public bool Manual { get; set; }

        #endregion

        #region Fields and Managers

        /// <summary>
        /// Raised with the pair stored in _info for the clicked label or toggled checkbox.
        /// </summary>
        public Event<DoubleStringEventArgs> AttributeClicked = new Event<DoubleStringEventArgs>( true );

        /// <summary>
        /// Maps each option control to its event pair and lists the controls Clear disposes. The
        /// first string tells the source: a model GUI group key, "__Manual" for a component,
        /// "__Attributes" for a unit-level attribute, or "__/" plus an attribute group key.
        /// </summary>
        private Dictionary<Control, DoubleStringEventArgs> _info = new Dictionary<Control, DoubleStringEventArgs>();

        #endregion

        #region Constructors

        public PUSelectPanel()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handling

        /// <summary>
        /// True when some selected unit of the same component has this value as its group's current
        /// selection; false for an empty sequence.
        /// </summary>
        private bool IsActive( IEnumerable<ProcUnit> selected, string compname, string group, string value )
        {
            foreach( ProcUnit panpu in selected )
            {
                if( panpu.Shared.MultiPU.CompName == compname )
                {
                    if( panpu.ModelBased.GUIGroups[group].Values[value] == panpu.ModelBased.GUIGroups[group].Selected )
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// False as soon as one selected unit of the same component marks the value as unused; true
        /// for an empty sequence or when no unit matches.
        /// </summary>
        private bool IsUsed( IEnumerable<ProcUnit> selected, string compname, string group, string value )
        {
            foreach( ProcUnit panpu in selected )
            {
                if( panpu.Shared.MultiPU.CompName == compname )
                {
                    if( !panpu.ModelBased.GUIGroups[group].Values[value].Used )
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Header labels and bt_help are not in _info, so Controls.Clear detaches them without
        /// disposing them; bt_help is re-added later in manual mode.
        /// </summary>
        public void Clear()
        {
            foreach( Control ctrl in _info.Keys )
            {
                ctrl.Dispose();
            }
            Controls.Clear();
            // Scroll offsets are reset so the rebuilt list starts at the top-left.
            AutoVerticalVal = 0;
            AutoHorizontalVal = 0;
            _info.Clear();
        }

        /// <summary>
        /// Clears first, so a null or plantwide unit leaves an empty panel. Rows are stacked
        /// top-down, with y advancing by offset after each control.
        /// </summary>
        public void SelectPU( ProcUnit pu, IEnumerable<ProcUnit> selected, bool manual )
        {
            Manual = manual;
            Clear();

            if( pu == null )
            {
                return;
            }
            if( pu.Parent.IsPlantwide( pu ) )
            {
                return;
            }

            // Layout is scaled by the default font height: a height of 16 puts headers at x 16 and
            // options at x2 32, with rows 24 apart.
            int y = ( int )Constants.DPI.DefaultFontHeight;
            int x = ( int )Constants.DPI.DefaultFontHeight ;
            int x2 = 2 * ( int )Constants.DPI.DefaultFontHeight;

            int offset = ( int )( Constants.DPI.DefaultFontHeight * 1.5f );

            // Becomes true once a group, or the manual list, has other than exactly one active
            // option; later groups are then grayed and the attribute section below is skipped.
            bool multifamily = false; // Disabled unless we found some family
            if( !manual )
            {
                foreach( string group in pu.ModelBased.OrderedGroupKeys )
                {
                    Label l = new Label();
                    l.Text = LanguageSupport.Instance().TranslateEntryWithDefault(pu.ModelBased.GUIGroups[group].Name,
                        pu.ModelBased.GUIGroups[group].Name);
                    l.AutoSize = true;
                    l.Location = new Point( x, y );
                    Controls.Add( l );

                    y += offset;

                    int activecount = 0;
                    foreach( KeyValuePair<string, AttributeGroupEntry> kvp in pu.ModelBased.GUIGroups[group].Values )
                    {
                        // Entries whose rule contains "Hidden" get no row and no _info entry.
                        if( kvp.Value.Rule.Contains( "Hidden" ) )
                            continue;

                        Label l2 = new Label();
                        l2.Text = LanguageSupport.Instance().TranslateEntryWithDefault(kvp.Value.Name, kvp.Value.Name);
                        l2.Location = new Point( x2, y );
                        l2.AutoSize = true;

                        _info[l2] = new DoubleStringEventArgs( group, kvp.Key );

                        // Color decides clickability: inactive rows get no Click handler, while
                        // selected and normal rows do; for units not chosen automatically, every
                        // row is inactive.
                        if( !pu.AutoChosenPU || multifamily )
                        {
                            l2.ForeColor = Col.Col_Inactive;
                        }
                        else if( IsActive( selected, pu.Shared.MultiPU.CompName, group, kvp.Key ) )
                        {
                            l2.ForeColor = Col.Col_Selected;
                            l2.Click += Option_Click;
                            activecount++;
                        }
                        else if( !IsUsed( selected, pu.Shared.MultiPU.CompName, group, kvp.Key ) )
                        {
                            l2.ForeColor = Col.Col_Inactive;
                        }
                        else
                        {
                            l2.ForeColor = Col.Col_Normal;
                            l2.Click += Option_Click;
                        }

                        Controls.Add( l2 );

                        y += offset;
                    }
                    // Example: a group where two selected units pick different values counts 2
                    // active rows, so everything after it is treated as multi family; zero active
                    // rows does the same.
                    if( activecount != 1 )
                        multifamily = true;
                }
            }
            else
            {
                // Manual
                { // Multi PU header
                    Label l = new Label();
                    l.Text = pu.Shared.MultiPU.CompName;
                    l.AutoSize = true;
                    l.Location = new Point( x, y );
                    Controls.Add( l );

                    y += offset;
                }

                int activecount = 0;


                // One row per member of the multi unit, translated by component name, with a
                // tooltip on hover and a context menu for its file.
                foreach( ProcUnit pu2 in pu.Shared.MultiPU.ProcessUnits )
                {
                    Label l = new Label();
                    l.Text = LanguageSupport.Instance().TranslateEntryWithDefault(pu2.Shared.CompName,
                        pu2.Shared.CompName);
                    l.Location = new Point( x2, y );
                    l.MouseHover += Option_MouseHover;
                    l.AutoSize = true;

                    _info[l] = new DoubleStringEventArgs( "__Manual", pu2.Shared.CompName );
                    #region Context Menu

                    // Get some information
                    Dictionary<string, Attribute<string>> Attributes 
                        = new Dictionary<string, Attribute<string>>();
                    // Members whose model is not valid for this unit are grayed and get no Click
                    // handler.
                    bool Valid = pu2.ModelBased.IsValidModelForUnit(pu.Parent, pu2, out Attributes);
                    bool selectedis = false;
                    // Matches by component name, so any selected unit with the same name marks
                    // this row as selected.
                    foreach( ProcUnit panpu in selected )
                    {
                        if( panpu.Shared.CompName == pu2.Shared.CompName )
                        {
                            selectedis = true;
                        }
                    }

                    // Color
                    if( !Valid )
                    {
                        l.ForeColor = Col.Col_Inactive;
                    }
                    else if( selectedis )
                    {
                        l.ForeColor = Col.Col_Selected;
                        l.Click += Option_Click;
                        activecount++;
                    }
                    else
                    {
                        l.ForeColor = Col.Col_Normal;
                        l.Click += Option_Click;
                    }

                    Controls.Add( l );

                    y += offset;

                    // Context Menu
                    ContextMenuStrip puContextMenu = new ContextMenuStrip();
                    puContextMenu.Items.Add( LanguageSupport.Instance().Translate( "@TR_QUICKHELP_PUSELECTION_OPEN_FILE" ) );
                    l.ContextMenuStrip = puContextMenu;
                    l.ContextMenuStrip.ItemClicked += Pu_item_Clicked;
                    // The member unit is kept in the menu's Tag so Pu_item_Clicked can find its
                    // file.
                    l.ContextMenuStrip.Tag = new object[] { pu2 };

                    #endregion
                }
                if( activecount != 1 )
                    multifamily = true;
            }

            #region Single Family

            // Unit-level attributes and attribute groups are offered only when every group above
            // had exactly one active choice.
            if( !multifamily )
            {
                y += offset / 2;

                bool first = false;
                // Inherited, constant and required attributes are skipped; first records whether
                // any checkbox was added, so that a half-row gap follows the block.
                foreach( KeyValuePair<string, Attribute<bool>> kvp in pu.Attributes.PULevelAttributes )
                {
                    if( kvp.Value.Rule_Inherit )
                        continue;
                    if( kvp.Value.Rule_Constant )
                        continue;
                    if( kvp.Value.Rule_Required )
                        continue;

                    CheckBox l = new CheckBox();
                    l.Text = LanguageSupport.Instance().TranslateEntryWithDefault(kvp.Value.Name, kvp.Value.Name);
                    l.Location = new Point( x2, y );
                    l.CheckedChanged += Option_CheckedChanged;
                    l.AutoSize = true;
                    // Checked is set after the handler is attached but before the _info entry
                    // exists, so the resulting CheckedChanged finds no entry and raises no
                    // AttributeClicked.
                    l.Checked = kvp.Value.Value;
                    _info[l] = new DoubleStringEventArgs( "__Attributes", kvp.Key );

                    first = true;
                    Controls.Add( l );
                    y += offset;
                }
                if( first )
                    y += offset / 2;

                foreach( KeyValuePair<string, AttributeGroup> kvp in pu.Attributes.AttributeGroups )
                {
                    // In model-based mode, groups flagged as GUI groups are skipped here.
                    if( !manual && kvp.Value.Rule_GUIGroup ) continue;

                    bool applies = true;
                    // Each requirement names an attribute and whether it must be True: {X: true,
                    // Y: false} applies only when X is True and Y is not.
                    foreach( KeyValuePair<string, bool> requirement in kvp.Value.Rule_Attributes )
                    {
                        if( requirement.Value && pu.Attributes.GetAttributeValue( requirement.Key ) != AttributePresent.True )
                        { applies = false; break; }
                        if( !requirement.Value && pu.Attributes.GetAttributeValue( requirement.Key ) == AttributePresent.True )
                        { applies = false; break; }
                    }

                    if( !applies ) continue;
                    // Groups with fewer than two values offer no choice and are not listed.
                    if( kvp.Value.Values.Count < 2 ) continue;

                    Label l = new Label();
                    l.Text = LanguageSupport.Instance().TranslateEntryWithDefault(kvp.Value.Name, kvp.Value.Name);
                    l.AutoSize = true;
                    l.Location = new Point( x, y );
                    Controls.Add( l );

                    y += offset;

                    int activecount = 0;
                    foreach( KeyValuePair<string, AttributeGroupEntry> kvp2 in kvp.Value.Values )
                    {
                        Label l2 = new Label();
                        l2.Text = LanguageSupport.Instance().TranslateEntryWithDefault(kvp2.Value.Name, kvp2.Value.Name);
                        l2.Location = new Point( x2, y );
                        l2.AutoSize = true;

                        _info[l2] = new DoubleStringEventArgs( "__/" + kvp.Key, kvp2.Key );

                        // Every row here is clickable; the group's current selection is only
                        // highlighted.
                        if( kvp.Value.Selected == kvp2.Value )
                        {
                            l2.ForeColor = Col.Col_Selected;
                            l2.Click += Option_Click;
                            activecount++;

                        }
                        else
                        {
                            l2.ForeColor = Col.Col_Normal;
                            l2.Click += Option_Click;
                        }

                        Controls.Add( l2 );

                        y += offset;
                    }
                }
            }
            #endregion
            // Scroll ranges are recomputed once, after all rows are added.
            UpdateScrollbar();

            if( manual )
            {
                bt_help.Visible = true;
                // bt_help is placed at the top right and shifted left by the scrollbar width when
                // the vertical scrollbar shows; the anchor keeps it there on resize.
                bt_help.Left = VerticalScrollBar.Visible ? Width - bt_help.Width - VerticalScrollBar.Width : Width - bt_help.Width;
                bt_help.Top = 10;
                bt_help.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                Controls.Add( bt_help );
            }
        }

        /// <summary>
        /// Passes the unit's ExcelFile path to Process.Start when the file exists; the unit comes
        /// from the Tag set in SelectPU.
        /// </summary>
        private void Pu_item_Clicked( object sender, ToolStripItemClickedEventArgs e )
        {
            if( e.ClickedItem.Selected )
            {
                string excelfilepath = ((ProcUnit)((object[])((ContextMenuStrip)sender).Tag)[0]).Shared.ExcelFile;
                if (System.IO.File.Exists(excelfilepath))
                {
                    System.Diagnostics.Process.Start(excelfilepath);
                }
            }
        }

        /// <summary>
        /// Shows the label text as a tooltip; this handler is attached only to member rows in
        /// manual mode.
        /// </summary>
        private void Option_MouseHover( object sender, EventArgs e )
        {
            Label l = sender as Label;
            ToolTipWindow.ShowToolTip( "", l.Text );
        }

        /// <summary>
        /// Forwards toggles of attribute checkboxes; controls without an _info entry are ignored.
        /// </summary>
        void Option_CheckedChanged( object sender, EventArgs e )
        {
            if( _info.ContainsKey( ( Control )sender ) )
            {
                AttributeClicked.Invoke( this, _info[( Control )sender] );
            }
        }

        /// <summary>
        /// Shared by all clickable rows; only rows that were given a Click handler, meaning the
        /// non-inactive ones, reach here.
        /// </summary>
        private void Option_Click( object sender, EventArgs e )
        {
            if( _info.ContainsKey( ( Control )sender ) )
            {
                AttributeClicked.Invoke( this, _info[( Control )sender] );
            }
        }
        #endregion


        #region Designer
        /// <summary>
        /// bt_help starts hidden, and SelectPU shows it in manual mode.
        /// </summary>
        private void InitializeComponent()
        {
            this.bt_help = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // bt_help
            // 
            this.bt_help.Location = new System.Drawing.Point(0, 0);
            this.bt_help.Name = "bt_help";
            this.bt_help.Size = new System.Drawing.Size(27, 27);
            this.bt_help.TabIndex = 0;
            this.bt_help.Text = "?";
            this.bt_help.UseVisualStyleBackColor = true;
            this.bt_help.Visible = false;
            this.bt_help.Click += new System.EventHandler(this.bt_help_Click);
            // 
            // PUSelectPanel
            // 
            AutoHorizontal = true;
            this.Resize += new System.EventHandler(this.PUSelectPanel_Resize);
            this.ResumeLayout(false);
        }

        private Button bt_help;

        /// <summary>
        /// Broadcasts the translated quick-help text for manual selection as an info message.
        /// </summary>
        private void bt_help_Click(object sender, EventArgs e)
        {
            TextBroadcaster.Broadcast(this,
                new SumoMessage(SumoMessageCategory.QuickHelp,
                LanguageSupport.Instance().Translate( "@TR_QUICKHELP_PUSELECTION_MANUAL" ), "", BasicErrorTypes.Info ) );

        }

        /// <summary>
        /// Keeps bt_help at the right edge after resizing, using the same rule as SelectPU.
        /// </summary>
        private void PUSelectPanel_Resize(object sender, EventArgs e)
        {
            GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: pu select panel");
            bt_help.Left = VerticalScrollBar.Visible ? Width - bt_help.Width - VerticalScrollBar.Width : Width - bt_help.Width;
        }
        #endregion
    }

}
