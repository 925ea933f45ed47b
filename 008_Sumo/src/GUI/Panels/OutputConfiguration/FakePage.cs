/*
 * Placeholder output tab that shows nothing and takes part in nothing. It is disabled, has empty
 * text and no icon, reports itself as unregistered, refuses drops, and every lifecycle,
 * serialization and engine-update method does nothing.
 */
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.GUI.Charts;
using Sumo.GUI.Charts.Popups;
using Sumo.GUI.Charts.Tables;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Panels.OutputConfiguration
{
    internal class FakePage : OutputTab
    {
        /// <summary>
        /// Base receives "fake", then Text is reset to empty so the header shows no label.
        /// </summary>
        public FakePage() : base("fake")
        {
            Text = "";
            Enabled = false;

        }

        public override System.Drawing.Image ITCPage_Icon => null;

        public override bool IsRegistered => false;

        /// <summary>
        /// Returns the same instance, so cloning a placeholder never creates a second object.
        /// </summary>
        public override object Clone() => this;

        public override bool EnableDrop(DragEventArgs e) => false;

        public override void ExecuteDrop(DragEventArgs e)
        {
        }

        public override void ObjectXML(IStringBuilder sbuilder, string tab)
        {
        }

        public override void RegisterListeners(bool simStart)
        {
        }

        public override void Reset()
        {
        }

        public override void StartUpdate()
        {
        }

        public override void StopUpdate()
        {
        }

        public override void UnregisterListeners()
        {
        }

        public override void UpdateFromEngine(ProtoEngine engine)
        {
        }
    }
}
