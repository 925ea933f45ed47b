/*
 * Holds two settable strings and does not derive from EventArgs.
 */
namespace Sumo.Support.EventArguments
{
    class DoubleStringEventArgs
    {
        public DoubleStringEventArgs(string msg1, string msg2)
        {
            Msg1 = msg1;
            Msg2 = msg2;
        }

        public string Msg1 { get; set;  }
        public string Msg2 { get; set;  }
    }
}
