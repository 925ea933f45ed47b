namespace Sumo.Support.Undomanager
{
    abstract class UndoableCommandBase : ICommand
    {
        public abstract void Execute();
        public abstract void Undo();
        public abstract void Redo();
        public abstract string Message();

        public object Context { get; set; }
        /// <summary>
        /// A null context matches every command, so passing null picks the newest command.
        /// </summary>
        public virtual bool InContext(object context)
        {
            return context == this.Context || context == null;
        }

        public virtual bool Undoable()
        {
            //Most commands exist purely to be undoable, so unless explicitly declared otherwise, we are undoable
            return true;
        }
    }
}
