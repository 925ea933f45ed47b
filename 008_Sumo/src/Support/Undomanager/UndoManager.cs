/*
 * A single shared manager runs commands and keeps undo and redo histories with the newest entry at
 * index 0. Execute checks the license and, for non-undoable commands, asks listeners to confirm
 * before wiping the histories. While a group is open, commands go into the innermost group
 * instead; finishing the group executes it as one entry. Undo, Redo and the string and drop
 * helpers all pick the newest entry whose InContext accepts the given context, so different
 * callers can work on their own part of one history. State tells listeners which operation is
 * running.
 */
using System;
using System.Collections.Generic;
using AlriBex.Support;

namespace Sumo.Support.Undomanager
{
    class UndoManager
    {
        /// <summary>
        /// Set by Execute only for commands run outside a group; Undo and Redo leave it unchanged.
        /// </summary>
        public ICommand LastExecutedCommand
        {
            get;
            set;
        }

        public UndoState State
        {
            get;
            private set;
        }

        /// <summary>
        /// Execute skips the license check when Core is null, but Undo and Redo require Core to be
        /// set.
        /// </summary>
        public Engine.SumoCore Core
        {
            get;
            set;
        }

        /// <summary>
        /// Both history stacks keep the newest entry at index 0, and _gcstack keeps the innermost
        /// open group at index 0.
        /// </summary>
        private List<ICommand> _undostack = new List<ICommand>();
        private List<ICommand> _redostack = new List<ICommand>();
        private List<GroupCommand> _gcstack = new List<GroupCommand>();

        //Eventhandlers
        public Event<NonUndoableCommandEventArgs> NonUndoableCommandConfirmation = new Event<NonUndoableCommandEventArgs>(true);
        public Event<UndoableCommandEventArgs> Undone = new Event<UndoableCommandEventArgs>(true);
        public Event<UndoableCommandEventArgs> Redone = new Event<UndoableCommandEventArgs>(true);
        public Event<UndoableCommandEventArgs> Executed = new Event<UndoableCommandEventArgs>(true);
        public Event<Sumo.Support.EventArguments.StringEventArgs> PopUpMessageToUndo = new Event<Sumo.Support.EventArguments.StringEventArgs>(true);
        public Event<Sumo.Support.EventArguments.IntEventArgs> LicenseInactive = new Event<Sumo.Support.EventArguments.IntEventArgs>(true);

        private UndoManager()
        {
            State = UndoState.Inactive;
        }

        /// <summary>
        /// Created once, eagerly; with the private constructor, Instance is the only way to reach
        /// the manager.
        /// </summary>
        private static UndoManager _instance = new UndoManager();
        public static UndoManager Instance { get { return _instance; } }

        public void PopUp(string msg)
        {
            PopUpMessageToUndo.Invoke(this, new Sumo.Support.EventArguments.StringEventArgs(msg));
        }

        /// <summary>
        /// Returns the newest undo entry that matches context, or null; for commands built on
        /// UndoableCommandBase, a null context matches every entry.
        /// </summary>
        public ICommand GetLastExecutedInContext(object context)
        {
            foreach (var undo in _undostack)
            {
                if (undo.InContext(context))
                {
                    return undo;
                }
            }
            return null;
        }

        public string GetLastExecutedMessageInContext(object context)
        {
            foreach (var undo in _undostack)
            {
                if (undo.InContext(context))
                {
                    return undo.Message();
                }
            }
            // Returns the literal "(null)" when no entry matches.
            return "(null)";
        }

        public void Execute(ICommand command)
        {
            State = UndoState.Command;
            //There is no Undo-Command-Context Active
            if (_gcstack.Count == 0)
            {
                //Some commands are also used for internal behaviour without the license.
                if (Core != null)
                {
                    var license = Core.CSumo_License_Is_Active();
                    // A nonzero license code stops the command before it runs and is passed on to
                    // LicenseInactive listeners.
                    if (license != 0)
                    {
                        this.LicenseInactive.Invoke(this, new Sumo.Support.EventArguments.IntEventArgs(license));
                        return;
                    }
                }
                // Any listener can cancel a non-undoable command by setting Cancel; otherwise both
                // histories are wiped first, so nothing from before it can be undone or redone.
                if (!command.Undoable())
                {
                    var e = new NonUndoableCommandEventArgs(command);
                    NonUndoableCommandConfirmation.Invoke(this, e);
                    if (e.Cancel)
                        return;
                    _undostack.Clear();
                    _redostack.Clear();
                }
                // The command is recorded only after Execute returns, so one that throws is not
                // recorded.
                command.Execute();
                _undostack.Insert(0, command);
                // A new command drops the redo history: after undoing A and then running B, A can
                // no longer be redone.
                _redostack.Clear();
                LastExecutedCommand = command;
                Executed.Invoke(this, new UndoableCommandEventArgs(command));
            }
            //There is an Undo-Command-Context active
            else
            {
                if (!command.Undoable())
                    throw new InvalidOperationException("Not undoable commands should not be executed during GroupExecution time");
                // Only the innermost open group receives the command, and AddCommand runs it at
                // once; no license check, event or history change happens until the group is
                // finished.
                _gcstack[0].AddCommand(command);
            }
            State = UndoState.Inactive;
        }

        public void Undo(object context = null)
        {
            var license = Core.CSumo_License_Is_Active();
            if (license != 0)
            {
                this.LicenseInactive.Invoke(this, new Sumo.Support.EventArguments.IntEventArgs(license));
                return;
            }

            State = UndoState.Undo;
            // Scans from newest to oldest for the first entry in context; when none matches,
            // position equals Count and nothing is undone. Example: for the stack [C3 in context
            // B, C2 in A, C1 in A], context A undoes C2 and leaves C3 on top.
            int position = 0;
            foreach (ICommand undo in _undostack)
            {
                if (undo.InContext(context))
                {
                    break;
                }
                position++;
            }

            if (_undostack.Count > position)
            {
                ICommand target = _undostack[position];
                _undostack.RemoveAt(position);
                target.Undo();
                // The undone command goes to the top of the redo stack, so Redo with the same
                // context replays it first.
                _redostack.Insert(0, target);
                Undone.Invoke(this, new UndoableCommandEventArgs(target));
            }
            State = UndoState.Inactive;
        }

        public void Redo(object context)
        {
            var license = Core.CSumo_License_Is_Active();
            if (license != 0)
            {
                this.LicenseInactive.Invoke(this, new Sumo.Support.EventArguments.IntEventArgs(license));
                return;
            }

            State = UndoState.Redo;
            int position = 0;
            foreach (ICommand redo in _redostack)
            {
                if (redo.InContext(context))
                {
                    break;
                }
                position++;
            }

            if (_redostack.Count > position)
            {
                ICommand target = _redostack[position];
                _redostack.RemoveAt(position);
                target.Redo();
                // Moves the command back to the top of the undo stack without clearing the other
                // redo entries.
                _undostack.Insert(0, target);
                Redone.Invoke(this, new UndoableCommandEventArgs(target));
            }
            State = UndoState.Inactive;
        }

        /// <summary>
        /// Leaves open groups and LastExecutedCommand in place.
        /// </summary>
        public void Clear()
        {
            _undostack.Clear();
            _redostack.Clear();
        }

        public string GetUndoString(object context)
        {
            //Implements correct Undo context
            int position = 0;
            foreach (ICommand config in _undostack)
            {
                if (config.InContext(context))
                {
                    break;
                }
                position++;
            }
            if (_undostack.Count > position)
                return _undostack[position].Message();
            // Returns "-" when no entry matches the context.
            return "-";
        }

        public string GetRedoString(object context)
        {
            //Implements correct Redo context
            int position = 0;
            foreach (ICommand config in _redostack)
            {
                if (config.InContext(context))
                {
                    break;
                }
                position++;
            }

            if (_redostack.Count > position)
                return _redostack[position].Message();
            return "-";
        }

        /// <summary>
        /// Removes the newest matching entry without undoing it, so its effects stay in place;
        /// DropRedoCommand does the same on the redo stack.
        /// </summary>
        public void DropUndoCommand(object context)
        {
            int position = 0;
            foreach (ICommand config in _undostack)
            {
                if (config.InContext(context))
                {
                    break;
                }
                position++;
            }
            if (_undostack.Count > position)
            {
                _undostack.RemoveAt(position);
            }
        }
        public void DropRedoCommand(object context)
        {
            int position = 0;
            foreach (ICommand config in _redostack)
            {
                if (config.InContext(context))
                {
                    break;
                }
                position++;
            }
            if (_redostack.Count > position)
            {
                _redostack.RemoveAt(position);
            }
        }

        public void BeginGroupCommandExecution(GroupCommand gc)
        {
            // Groups nest: a group opened while another is open becomes the target of Execute
            // until it is finished.
            _gcstack.Insert(0, gc);
        }

        public bool FinishGroupCommandExecution()
        {
            // Needs an open group. The finished group goes to Execute, which puts it into the
            // enclosing group if one is still open; otherwise Execute records it as one undo
            // entry, with the license check and events.
            GroupCommand group = _gcstack[0];
            _gcstack.RemoveAt(0);
            Execute(group);
            return true;
        }
    }
}
