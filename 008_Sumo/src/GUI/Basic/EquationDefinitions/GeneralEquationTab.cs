/*
 * Hosts one GeneralEquation chart, docked to fill the tab, and exposes it through the ITCPage
 * members the dock pages read: text, icon, colour and enabled state. Project-level calls for XML
 * load and save, plant-wide code generation, parameter-tree building and model-load notification
 * are passed to the chart or to the scheme looked up from its Scheme. Loading from XML and
 * changing the title both re-run SetupParameters afterwards. StartUpdate and StopUpdate must be
 * called as a pair: they switch window redrawing off and back on around bulk changes.
 */
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.GUI.Basic.Panels;
using Sumo.Logic.Projects.V1;
using Sumo.Support.DataManipulation;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;


namespace Sumo.GUI.Basic.EquationDefinitions;

// This class is just a wrapper of GeneralEquation to make it work with DockPages
class GeneralEquationTab : UserControl, ITCPage
{
    /// <summary>
    /// Win32 message number; a wParam of 0 stops the window from redrawing and 1 lets it redraw
    /// again.
    /// </summary>
    const int WM_SETREDRAW = 11;

    public Control ITCPage_Control { get { return this; } }
    public Logic.Projects.V1.BasicProject Project { get { return _project; } }
    /// <summary>
    /// The normal background colour is shown while the project is closing or the chart's root
    /// element reports it is working; otherwise the tab is flagged with the error colour.
    /// </summary>
    public Color ITCPage_Color { get { return GSE.ClosingProject || Chart.RootElement.IsWorking() ? SumoSettings.CommonColors.Col_Back: SumoSettings.CommonColors.Col_Error; } set { } }

    public Image ITCPage_Icon {get {return SchemeStore.GetScheme(Chart.Scheme).GetIcon(Chart);} }
    public string ITCPage_Text { get { return Text; } set { Text = value; } }

    public GeneralEquation Chart { get; private set; }
    public string Title { get { return Text; } 
        // A call from a worker thread is marshalled synchronously to the UI thread. After the
        // rename, SetupParameters runs again so the scheme's parameters are rebuilt for the chart.
        set {
            if (this.InvokeRequired) {
                this.Invoke(new MethodInvoker(() => {
                    Text = value;
                    SetupParameters();
                }));
                return;
            }

            Text = value;
            SetupParameters();
        }
    }
    public List<VariableChoices> VariableChoices { get {return Chart.VariableChoices;}}
    public string SumoName {
        get {
            return Chart.SumoName;
        }
        set {
            Chart.SumoName = value;
        }
    }

    public bool ITCPage_Enabled { get; set; } = true;

    protected BasicProject _project;
    public GeneralEquationTab(BasicProject project, string title) {
        DoubleBuffered = true;
        _project = project;
        Text = title;

        // The chart gets this tab as its owner, and its SumoName starts out equal to the title.
        Chart = new GeneralEquation(project, this);
        Chart.SumoName = title;
        Controls.Add(Chart);
        Chart.Dock = DockStyle.Fill;
    }

    public virtual void StartUpdate() {
        // Sending straight to DefWndProc lets the default window procedure handle the message,
        // bypassing this control's own WndProc. Reading Handle creates the window handle if it
        // does not exist yet.
        Message msgSuspendUpdate = Message.Create(this.Handle, WM_SETREDRAW, IntPtr.Zero,
            IntPtr.Zero);

        NativeWindow window = NativeWindow.FromHandle(this.Handle);
        window.DefWndProc(ref msgSuspendUpdate);
    }

    public virtual void StopUpdate() {

        IntPtr wparam = new IntPtr(1);
        Message msgResumeUpdate = Message.Create(this.Handle, WM_SETREDRAW, wparam,
            IntPtr.Zero);

        NativeWindow window = NativeWindow.FromHandle(this.Handle);
        window.DefWndProc(ref msgResumeUpdate);

        // Nothing was painted while redraw was off, so the whole control is invalidated to show
        // the changes.
        Invalidate();
    }

    public void AddToTree(DisplayParameterTree dpt) {
        Chart.AddToTree(dpt);        
    }

    public void Init() {
        Chart.InitChoices();
    }

    public void SetupParameters() {
        // The scheme returns true when it set up parameters; only then are the plant-wide
        // parameters of the project's plant refreshed.
        if (SchemeStore.GetScheme(Chart.Scheme).SetupParameters(Chart)) {
            GSE.UnitExpander.UpdatePlantwideParameters(_project.Plant);
        }
    }

    public bool CheckCodeForVariable(string var, out string unit) {
        return SchemeStore.GetScheme(Chart.Scheme).CheckCodeForVariable(Chart, var, out unit);
    }

    public void FromXML(System.Xml.XmlNode node) {
        // Parameters are set up after the chart has read its XML, so they reflect the loaded
        // content.
        Chart.FromXml(node, _project.Plant);
        SetupParameters();
    }

    public void ObjectXML(IStringBuilder sbuilder, string tab) {
        Chart.ObjectXML(sbuilder, tab);
    }

    public void CreatePlantWideCode(Translation.PlantwideInfo pinfo) {
        Chart.CreatePlantWideCode(pinfo);
    }

    public void OnSuccessfulModelLoad(Sumo.Engine.ProtoEngine engine) {
        Chart.OnSuccessfulModelLoad(engine);
    }
}
