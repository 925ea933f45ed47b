using System;
using System.Collections.Generic;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.Support.Undomanager
{
    /// <summary>
    ///     A Parameterized UndoCommand. Note that it can't by serialized.
    /// </summary>
    /// <typeparam name="C">Captured argument which can't be never null</typeparam>
    /// <typeparam name="T">Type of the value</typeparam>
    internal class ValueChangeCommand<C, T> : UndoableCommandBase
    {
        /// <summary>
        ///     Store the operator.
        /// </summary>
        private Action<C, T> _set;

        /// <summary>
        ///     new value (to be set)
        /// </summary>
        private T _newval;

        /// <summary>
        ///     Old value (to be restored if commands is undone)
        /// </summary>
        private T _oldval;

        /// <summary>
        ///     Stores the capture.
        /// </summary>
        private C _capture;

        private String _message;

        /// <summary>
        /// Extra contexts from the constructor. The set matches them by Equals and hash code, while
        /// the fixed project check in InContext compares references.
        /// </summary>
        private HashSet<object> _context = new HashSet<object>();

        /// <summary>
        ///     This is the constructor.
        /// </summary>
        /// <param name="capture"></param>
        /// <param name="set"></param>
        /// <param name="newval"></param>
        /// <param name="oldval"></param>
        public ValueChangeCommand(C capture, Action<C, T> set, T newval, T oldval, string message, params object[] context)
        {
            // Both values are fixed at construction, so the caller must read the old value before
            // changing it. Execute and Redo apply the new value; Undo applies the old one.
            _set = set;
            _newval = newval;
            _oldval = oldval;
            _message = message;
            _capture = capture;
            // context is a params array, so leaving it out gives an empty set.
            foreach (var c in context) { _context.Add(c); }
        }

        /// <summary>
        ///     Executes the command, that is sets the value to the new object.
        /// </summary>
        public override void Execute()
        {
            _set(_capture, _newval);
        }

        /// <summary>
        ///     Redoes the command, that is sets the value to the new object. 
        /// </summary>
        public override void Redo()
        {
            _set(_capture, _newval);
        }

        /// <summary>
        ///     Undoes the command, that is sets the value back to the old value.
        /// </summary>
        public override void Undo()
        {
            _set(_capture, _oldval);
        }

        public override bool InContext(object context)
        {
            if(_context.Contains(context)) { return true; }
            // Every ValueChangeCommand also counts as project-modifying, whatever contexts it was
            // given.
            if (context == Constants.UndoManager.ProjectModifyingCommand) { return true; }
            return base.InContext(context);
        }

        public override string Message()
        {
            // Translated on every call, so the text follows the current language instead of the
            // one in use at construction.
            return LanguageSupport.Instance().Translate(_message);
        }
    }
}
