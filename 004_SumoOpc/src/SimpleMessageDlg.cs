/*
 * Adapts library prompts to a console or a callback. Message stores the text and whether it asks a
 * question, and ShowAsync then acts on the stored pair. A question is printed to the console and
 * answered with one key press. Plain text goes to the callback and is answered true.
 */
using System;
using System.Threading.Tasks;
using Opc.Ua.Configuration;

namespace SumoOpc
{
    #region Message Dialog



    /// <summary>
    /// A simple message dialog to handle UI interaction and message display.
    /// </summary>
    public class SimpleMessageDlg : IApplicationMessageDlg
    {
        private readonly Action<string> MessageCallback;
        private string message = string.Empty;
        private bool ask = false;


        public SimpleMessageDlg(Action<string> messageCallback) => MessageCallback = messageCallback;


        public override void Message(string text, bool ask)
        {
            message = text;
            this.ask = ask;
        }
        public override async Task<bool> ShowAsync()
        {
            if (ask)
            {
                message += " (y/n, default y): ";
                Console.Write(message);
            }
            else
            {
                MessageCallback.Invoke(message);
            }

            if (ask)
            {
                try
                {
                    // If reading a key throws, the catch falls through and the answer defaults to
                    // true.
                    ConsoleKeyInfo result = Console.ReadKey();
                    Console.WriteLine();
                    // y, Y or Enter accept; any other key declines.
                    return await Task.FromResult(result.KeyChar == 'y' || result.KeyChar == 'Y' || result.KeyChar == '\r');
                }
                catch
                {
                    // intentionally fall through
                }
            }

            return await Task.FromResult(true);
        }
    }
    #endregion
}
