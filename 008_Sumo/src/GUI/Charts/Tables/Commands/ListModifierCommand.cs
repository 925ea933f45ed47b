/*
 * Keeps a copy of a list's contents from when the command is built, along with replacement
 * contents, and switches the shared list between the two as an undoable project command. Execute
 * and Redo clear the referenced list, refill it with the new contents, and then run the optional
 * exec callback. Undo restores the copy and runs the undo callback. The list is changed in place,
 * so everything holding the same reference sees each switch. Remove and Append build the
 * replacement contents from the current list.
 */
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sumo.GUI.Charts.Tables.Commands
{
    internal class ListModifierCommand<T> : ProjectModifyingCommand
    {
        private List<T> _reference;
        private Action _exec;
        private Action _undo;
        private string _message;
        /// <summary>
        /// Filled in the constructor, so it holds the list as it was then, not as it is when
        /// Execute first runs.
        /// </summary>
        private List<T> _old = new List<T>();
        private List<T> _new = new List<T>();
        /// <summary>
        /// Being a set, it collapses duplicate context arguments.
        /// </summary>
        private HashSet<object> _context = new HashSet<object>();

        public ListModifierCommand(BasicProject project, List<T> reference, List<T> newList, Action exec, Action undo, string message, params object[] context)
            :base(project)
        {
            this._reference = reference;
            this._old.AddRange(reference);
            this._new.AddRange(newList);
            this._exec = exec;
            this._undo = undo;
            this._message = message;
            
            foreach(object c in context)
            {
                this._context.Add(c);
            }
        }

        public override void Execute()
        {
            this._reference.Clear();
            this._reference.AddRange(this._new);
            // Runs after the refill, so the callback sees the new contents.
            this._exec?.Invoke();
        }

        public override void Undo()
        {
            this._reference.Clear();
            this._reference.AddRange(this._old);
            this._undo?.Invoke();
        }

        public override void Redo()
        {
            this._reference.Clear();
            this._reference.AddRange(this._new);
            this._exec?.Invoke();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate(this._message);
        }

        /// <summary>
        /// Keeps items whose index lies outside the half-open range [start, end). For example,
        /// start 1 and end 3 on five items keep indices 0, 3 and 4.
        /// </summary>
        public static ListModifierCommand<T> Remove(BasicProject project, List<T> reference, int start, int end, Action exec, Action undo, string message, params object[] context)
        {
            int idx = 0;
            List<T> newList = new List<T>();

            foreach (T item in reference)
            {
                if (idx < start || idx >= end)
                {
                    newList.Add(item);
                }
                idx++;
            }

            return new ListModifierCommand<T>(project, reference, newList, exec, undo, message, context);
        }

        public static ListModifierCommand<T> Append(BasicProject project, List<T> reference, List<T> append, Action exec, Action undo, string message, params object[] context)
        {
            // Works on a copy, so the referenced list stays unchanged until Execute.
            List<T> newList = reference.ToList();
            newList.AddRange(append);

            return new ListModifierCommand<T>(project, reference, newList, exec, undo, message, context);
        }

        public override bool InContext(object context)
        {
            // Matches any object passed as context at construction, and otherwise defers to the
            // base check.
            return this._context.Contains(context) || base.InContext(context);
        }
    }
}
