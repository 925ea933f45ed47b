/*
 * Wraps Clipboard calls in immediate retry loops, because the clipboard can be held by another
 * process and the calls then throw. Each method swallows every exception and gives up after a
 * fixed number of attempts, returning a neutral value instead of throwing.
 */
using System;
using System.Windows.Forms;

namespace SumoGUITools.Support
{
    public static class ClipboardWrapper
    {
        public static bool SetText(string text)
        {
            int tries = 0;
            while (true)
            {
                try
                {
                    Clipboard.SetText(text);
                    break;
                }
                catch (Exception)
                {
                    tries += 1;
                    // Allows 11 attempts: the eleventh failure makes tries 11, which exceeds 10.
                    if (tries > 10)
                    {
                        return false;
                    }
                    continue;
                }
            }
            return true;
        }
        public static string GetText()
        {
            int tries = 0;
            while (true)
            {
                try
                {
                    return Clipboard.GetText();
                }
                catch (Exception)
                {
                    tries += 1;
                    // Fewer attempts here: the sixth failure returns an empty string, so callers
                    // cannot tell failure from an empty clipboard.
                    if (tries > 5)
                    {
                        return "";
                    }
                    continue;
                }
            }
        }
        public static bool ContainsText()
        {
            int tries = 0;
            while (true)
            {
                try
                {
                    return Clipboard.ContainsText();
                }
                catch (Exception)
                {
                    tries += 1;
                    // After 11 failed attempts this reports no text.
                    if (tries > 10)
                    {
                        return false;
                    }
                    continue;
                }
            }
        }
    }
}
