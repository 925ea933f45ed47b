using System.Windows.Forms;

namespace SumoGUITools.Controls
{
    /// <summary>
    /// A page shown by SumoTool: it paints itself, registers its buttons while painting and gets
    /// the clicks on them.
    /// </summary>
    public interface ISumoToolState
    {
        void Enter(SumoTool st);
        void Leave(SumoTool st);
        void Paint(SumoTool st, PaintEventArgs e);
        void ButtonPressed(SumoTool st, string button);
        void Resize(SumoTool st);
    }
}
