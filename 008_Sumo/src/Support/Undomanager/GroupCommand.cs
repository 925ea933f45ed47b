/*
 * Collects commands into one undo step. Each added command runs at once and is kept in order; Undo
 * reverses the commands last to first and Redo replays them first to last. The group's message is
 * either a translated key set for it or the message of its last command.
 */
using System.Collections.Generic;

namespace Sumo.Support.Undomanager
{
    class GroupCommand : UndoableCommandBase
    {
        public GroupCommand()
        {
        }

        public GroupCommand(string msg)
            : base()
        {
            this._message = msg;
        }

        private LinkedList<ICommand> _commands = new LinkedList<ICommand>();
        private string[] _args;
        private string _message = "";

        /// <summary>
        /// Does nothing, because AddCommand has already run every member; executing the finished
        /// group therefore does not run its members twice.
        /// </summary>
        public override void Execute()
        {
        }

        public virtual void AddCommand(ICommand command)
        {
            // Runs before storing, so a command whose Execute throws is not added to the group.
            command.Execute();
            _commands.AddLast(command);
        }

        public override void Undo()
        {
            LinkedListNode<ICommand> node;

            //better use of for than foreach
            for (node = _commands.Last; node != null; node = node.Previous)
            {
                node.Value.Undo();
            }
        }

        public override void Redo()
        {
            LinkedListNode<ICommand> node;

            for (node = _commands.First; node != null; node = node.Next)
            {
                node.Value.Redo();
            }
        }

        public override string Message()
        {
            // A set message key takes priority and is translated with its arguments if any; with
            // no key and no commands, Message returns an empty string.
            if (_message != "")
            {
                if (_args != null)
                    return Sumo.Support.Conversion.LanguageSupport.Instance().Translate(_message, _args);
                return Sumo.Support.Conversion.LanguageSupport.Instance().Translate(_message);
            }
            else
            {
                if (_commands.Last != null)
                    return _commands.Last.Value.Message();
                return "";
            }
        }

        public void SetMessage(string msg, params string[] args)
        {
            _message = msg;
            _args = args;
        }

        public int CommandCount()
        {
            return _commands.Count;
        }

        public override bool InContext(object context)
        {
            // The group is in a context if any of its members is, or if the base check accepts it.
            foreach (ICommand cmd in _commands)
                if (cmd.InContext(context))
                    return true;
            return base.InContext(context);
        }
    }
}
