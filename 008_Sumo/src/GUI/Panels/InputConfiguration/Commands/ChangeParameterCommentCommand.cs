/*
 * Undoable edit of a parameter's comment text. The old comment is read at construction, Execute
 * and Redo write the new one, and Undo writes the old one back; nothing is sent to the engine and
 * no view is refreshed here.
 */
using Sumo.GUI.Basic.Drawingboards.Commands;
using Sumo.GUI.Basic.TableViews;
using Sumo.GUI.Basic.TableViews.ArrayDescriptors;
using Sumo.Logic.Models;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using SumoOpc;
using AlriBex.Support;

namespace Sumo.GUI.Panels.InputConfiguration.Commands
{
    internal class ChangeParameterCommentCommand : ProjectModifyingCommand
    {
        Parameter _param;
        string _oldval, _newval;
        object _parent;

        public ChangeParameterCommentCommand(BasicProject project, Parameter param, string value,
            object parent)
            : base(project)
        {
            _param = param;
            _oldval = param.Comment;
            _newval = value;
            _parent = parent;
            _param = param;
        }

        public override void Execute()
        {
            _param.Comment = _newval;
        }

        public override void Redo()
        {
            Execute();
        }

        public override void Undo()
        {
            _param.Comment = _oldval;
        }

        public override string Message()
        {
            // The undo text names the parameter, not the comment.
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_PARAMETERCOMMENTCHANGE", _param.Name);
        }
    }
}
