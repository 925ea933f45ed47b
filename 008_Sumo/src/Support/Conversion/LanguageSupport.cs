/*
 * Keeps a single shared translator that remembers which UI objects show which message keys, and
 * re-applies their text whenever the language changes. AddControl registers an object with a
 * setter delegate and sets its text at once. ChangeLanguage then replays every stored setter, and
 * disposing a registered component unregisters it. AnalyzeCode scans source folders for "@" keys
 * and reports unknown keys, keys used only as prefixes, and English keys that never appear.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Sumo.Logic.Projects;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using AlriBex.Support;
using ProcessCodeReader;

namespace Sumo.Support.Conversion
{
    //translation helper class
    class LanguageSupport : LanguageSupportBase
    {
        private LanguageSupport()
            : base()
        {
        }
        private static LanguageSupport _instance = new LanguageSupport();

        /// <summary>
        /// Maps each registered object to its setters, with each setter keyed to the message it was
        /// given. Because the static setter fields are single delegate instances, registering the
        /// same setter again replaces the message rather than adding an entry.
        /// </summary>
        private Dictionary<object, Dictionary<Action<object, string>, string>> _controls = new Dictionary<object, Dictionary<Action<object, string>, string>>();

        /// <summary>
        /// The plain setters translate every "@" token inside the message. The PC variants look the
        /// whole message up as one key and fall back to the message itself.
        /// </summary>
        static public readonly Action<object, string> ControlText = (x, val) => ((Control)x).Text = _instance.Translate(val);

        static public readonly Action<object, string> ControlTextPC = (x, val) => ((Control)x).Text = _instance.TranslateEntryWithDefault(val, val);

        static public readonly Action<object, string> MenuItemText = (x, val) =>
  ((ToolStripMenuItem)x).Text = _instance.Translate(val);

        static public readonly Action<object, string> MenuItemTextPC = (x, val) => ((ToolStripMenuItem)x).Text = _instance.TranslateEntryWithDefault(val, val);

        static public readonly Action<object, string> DataGridViewColumnHeaderText = (x, val) => ((DataGridViewColumn)x).HeaderText = _instance.Translate(val);

        static public readonly Action<object, string> ToolStripStatusLabelText = (x, val) => ((ToolStripStatusLabel)x).Text = _instance.Translate(val);

        private void ElementDisposed(object sender, EventArgs e)
        {
            // Without this, disposed components would stay referenced and ChangeLanguage would
            // keep setting their text.
            _controls.Remove(sender);
        }

        public static LanguageSupport Instance()
        {
            return _instance;
        }

        string _backupLang = "English";

        public void SwapLanguages()
        {
            // Toggles between two languages. From "German" with backup "English", it switches to
            // English and the backup becomes "German". The next call switches back, and although
            // ChangeLanguage resets the backup to "English", the assignment below keeps it
            // "English".
            var oldlang = _language;
            ChangeLanguage(_backupLang);
            _backupLang = oldlang;
        }

        override public void ChangeLanguage(string lang)
        {
            // Set before the setters run, so Translate inside them already uses the new language.
            _language = lang;
            if (lang != "English")
            {
                _backupLang = "English";
            }
            foreach (var control in _controls)
            {
                foreach (var action in control.Value)
                {
                    // Each stored setter is called again with its original message, not with the
                    // previously translated text.
                    action.Key(control.Key, action.Value);
                }
            }
            base.ChangeLanguage(lang);
        }

        public void AddControl(object obj, Action<object, string> act, string msg)
        {
            if (!_controls.ContainsKey(obj))
            {
                _controls[obj] = new Dictionary<Action<object, string>, string>();
                // Only IComponent objects are unregistered automatically; other objects stay until
                // RemoveControl.
                if (obj is IComponent)
                {
                    ((IComponent)obj).Disposed += ElementDisposed;
                }
                //store it only the first time
            }
            // Applied immediately, so an object shows translated text as soon as it is registered.
            _controls[obj][act] = msg;
            act(obj, Translate(msg));
        }

        public void RemoveControl(object obj)
        {
            _controls.Remove(obj);
        }

        private void AnalyzeCode(DirectoryInfo dir, ref Dictionary<string, int> usages)
        {
            foreach (var file in dir.GetFiles("*.cs"))
            {
                StreamReader sr = new StreamReader(file.FullName);
                string text = sr.ReadToEnd();
                sr.Close();
                // Every "@identifier" occurrence in the file text counts, including occurrences in
                // comments and strings.
                foreach (Match m in _DictReg.Matches(text))
                {
                    if (usages.ContainsKey(m.Value))
                    {
                        usages[m.Value]++;
                    }
                    else
                    {
                        // An unknown token is reported as a prefix use when some known key starts
                        // with it; otherwise it is reported as an error.
                        bool okay = true;
                        foreach (var s in usages.Keys)
                        {
                            if (s.StartsWith(m.Value))
                            {
                                okay = false;
                                break;
                            }
                        }

                        if (okay)
                        {
                            TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, m.Value + " not found", file.FullName, BasicErrorTypes.Error));
                        }
                        else
                        {
                            TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, m.Value + " is  only used as a prefix", file.FullName, BasicErrorTypes.Info));
                        }
                    }
                }
            }

            foreach (var subdir in dir.GetDirectories())
            {
                AnalyzeCode(subdir, ref usages);
            }
        }

        public void AnalyzeCode(string folder)
        {
            Dictionary<string, int> _usages = new Dictionary<string, int>();
            // Counts are seeded from the English table only, so keys found only in other languages
            // are reported as not found.
            foreach (var key in _dict["English"].Keys)
            {
                _usages[key] = 0;
            }
            var dir = new DirectoryInfo(folder);
            AnalyzeCode(dir, ref _usages);

            foreach (var u in _usages)
            {
                if (u.Value == 0)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, u.Key + " is not used", "", BasicErrorTypes.Warning));
                }
            }
        }
    }
}
