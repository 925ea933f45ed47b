/*
 * Event arguments for the undo manager, plus UndoGroupContext. That class opens a new group on the
 * shared UndoManager when built and finishes it when disposed, so commands executed inside a using
 * block become one undo step.
 */
using System;

namespace Sumo.Support.Undomanager
{
    class NonUndoableCommandEventArgs : EventArgs
    {
        public ICommand Command { get; set; }
        /// <summary>
        /// Listeners set Cancel to true to stop a non-undoable command before it runs.
        /// </summary>
        public bool Cancel { get; set; }
        public NonUndoableCommandEventArgs(ICommand command)
        {
            Cancel = false;
            Command = command;
        }
    }
    class UndoableCommandEventArgs : EventArgs
    {
        public ICommand Command { get; set; }
        public UndoableCommandEventArgs(ICommand command)
        {
            Command = command;
        }
    }
    class UndoGroupContext : IDisposable
    {
        public UndoGroupContext()
        {
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
        }

        public UndoGroupContext(string msg)
        {
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand(msg));
        }

        public void Dispose()
        {
            UndoManager.Instance.FinishGroupCommandExecution();
        }
    }
}
