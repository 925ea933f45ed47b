/*
 * Reports whether a save succeeded; Retry starts false and receivers may set it.
 */
namespace Sumo.Support.EventArguments
{
    class SaveEventArgs
    {
        public SaveEventArgs(bool succeed)
        {
            Succeed = succeed;
            Retry = false;
        }

        public bool Succeed { get; private set; }
        public bool Retry { get; set; }
    }
}
