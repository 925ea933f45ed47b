/*
 * Public command contract with Execute, Undo and Redo, an undoable flag, a context test and a
 * message.
 */
namespace Sumo.Support.Undomanager
{
    public interface ICommand
    {
        bool Undoable();

        bool InContext(object context);

        void Execute();

        void Undo();

        void Redo();

        string Message();
    };
}
