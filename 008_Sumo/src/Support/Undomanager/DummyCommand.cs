/*
 * A placeholder ICommand whose Message returns "None" and whose other members all throw
 * NotSupportedException, so any attempt to execute, undo, redo or query it fails at once.
 */
using System;

namespace Sumo.Support.Undomanager
{
    /// <summary>
    /// this command is just a replacement for empty constructors.
    /// </summary>
    class DummyCommand : ICommand
    {
        public bool Undoable()
        {
            throw new NotSupportedException();
        }

        public bool InContext(object context)
        {
            throw new NotSupportedException();
        }

        public void Execute()
        {
            throw new NotSupportedException();
        }

        public void Undo()
        {
            throw new NotSupportedException();
        }

        public void Redo()
        {
            throw new NotSupportedException();
        }

        public string Message()
        {
            return "None";
        }
    }
}
