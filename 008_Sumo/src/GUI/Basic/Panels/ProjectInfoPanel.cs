/*
 * Messages arrive from the broadcaster, and project issues come from PopulateProjectInfo. Both go
 * into one locked list, and ClearMessages takes them out. Every change, language switch or DPI
 * change ends in RefreshMessages. It moves to the UI thread, copies the list under the lock and
 * rebuilds the whole grid. Closing raises ProjectInfoPanelClose after the pane is hidden.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AlriBex.Support;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;

namespace Sumo.GUI.Basic.Panels
{
    /// <summary>
    /// The message pane of the main window: every broadcast message and the issues of the loaded
    /// project, grouped by category, with their suggestions.
    /// </summary>
    internal class ProjectInfoPanel : UserControl
    {
        /// <summary>
        /// Raised by ClosePanel once the pane is hidden.
        /// </summary>
        public Event ProjectInfoPanelClose { get; } = new Event(true);

        /// <summary>
        /// Messages may arrive from any thread, so the list is locked and the grid is refilled
        /// on the UI thread.
        /// </summary>
        private readonly List<SumoMessage> _messages = new List<SumoMessage>();
        private readonly DataGridView dgv;
        private readonly Label lb_title;
        private readonly Button bt_close;

        public ProjectInfoPanel()
        {
            lb_title = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
            bt_close = new Button { Dock = DockStyle.Right, Width = 24, Text = "X", FlatStyle = FlatStyle.Flat };
            bt_close.FlatAppearance.BorderSize = 0;
            bt_close.Click += (s, e) => ClosePanel();
            var pn_top = new Panel { Dock = DockStyle.Top, Height = 24 };
            pn_top.Controls.Add(lb_title);
            pn_top.Controls.Add(bt_close);

            dgv = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                BackgroundColor = SystemColors.Window,
                BorderStyle = BorderStyle.None,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            };
            foreach (var header in new[] { "CATEGORY", "MESSAGE", "SUGGESTION" })
            {
                var col = new DataGridViewTextBoxColumn { SortMode = DataGridViewColumnSortMode.NotSortable };
                // Weights 20 : 100 : 100 give the category column about 20/220, or 9%, of the
                // width.
                col.FillWeight = header == "CATEGORY" ? 20 : 100;
                dgv.Columns.Add(col);
                // The header text comes from the language table, for example
                // @TR_PROJECTINFOPANEL_HEADER_MESSAGE, and follows language changes.
                LanguageSupport.Instance().AddControl(col, LanguageSupport.DataGridViewColumnHeaderText, "@TR_PROJECTINFOPANEL_HEADER_" + header);
            }
            // The top strip is added after the grid, so it docks first and takes the top. The grid
            // fills the rest. In the same way, bt_close, added after the title, docks at the right
            // before the label fills the strip.
            Controls.Add(dgv);
            Controls.Add(pn_top);
            LanguageSupport.Instance().AddControl(lb_title, LanguageSupport.ControlText, "@TR_PROJECTINFOPANEL_TITLE");
            // Category names are translated while the grid is filled, so a language change needs a
            // full refill.
            LanguageSupport.Instance().LanguageChanged.RegisterPermanent((s, e) => RefreshMessages());

            // The handler may run on a broadcasting thread. It only locks the list and leaves the
            // grid to RefreshMessages.
            TextBroadcaster.BroadcastingMsg.RegisterPermanent(OnMessageArrived);
        }

        private void OnMessageArrived(object sender, MessageBroadcasterArgs e)
        {
            // Only the list change is under the lock. RefreshMessages takes its own copy
            // afterwards.
            lock (_messages)
                _messages.Add(e.Message);
            RefreshMessages();
        }

        /// <summary>
        /// Hides the pane and tells the main window, which marks the messages as read.
        /// </summary>
        public void ClosePanel()
        {
            Hide();
            ProjectInfoPanelClose.Invoke(this, EventArgs.Empty);
        }

        public void ClearMessages(SumoMessageCategory category)
        {
            lock (_messages)
                _messages.RemoveAll(m => m.Category == category);
            RefreshMessages();
        }

        /// <summary>
        /// Shows the issues found while the project was loaded, in their priority order, in place
        /// of the ones shown before.
        /// </summary>
        public void PopulateProjectInfo(BasicProject project)
        {
            // Sorting a copy leaves the project's own error list in its order.
            var errors = project.ErrorManager.ErrorsList.ToList();
            errors.Sort();
            lock (_messages)
            {
                // Old project issues are replaced, so loading a project again adds no duplicates.
                _messages.RemoveAll(m => m.Category == SumoMessageCategory.ProjectIssues);
                _messages.AddRange(errors.Select(er => new SumoMessage(SumoMessageCategory.ProjectIssues, er.ErrorMessage, er.SuggestionMessage, er.ErrorType)));
            }
            RefreshMessages();
        }

        public void DPIChanged(object sender, SumoGUITools.Support.DPIChangedEventArgs e)
        {
            // At a DPI scale of 1.5, the rows become (int)(22 × 1.5) = 33 pixels high.
            dgv.RowTemplate.Height = (int)(22 * Constants.DPI.DPIScale);
            RefreshMessages();
        }

        private void RefreshMessages()
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues the call and returns, so a broadcasting thread does not wait
                // for the UI.
                BeginInvoke((MethodInvoker)RefreshMessages);
                return;
            }
            List<SumoMessage> messages;
            lock (_messages)
                messages = _messages.OrderBy(m => m.Category).ToList();
            dgv.Rows.Clear();
            foreach (var m in messages)
            {
                // The key is built from the category name in upper case, so ProjectIssues becomes
                // @TR_PROJECTINFOPANEL_CATEGORY_PROJECTISSUES.
                int i = dgv.Rows.Add(LanguageSupport.Instance().Translate("@TR_PROJECTINFOPANEL_CATEGORY_" + m.Category.ToString().ToUpperInvariant()), m.Message, m.Suggestion);
                dgv.Rows[i].DefaultCellStyle.ForeColor = TypeColor(m.MessageType);
            }
        }

        private static Color TypeColor(BasicErrorTypes type)
        {
            switch (type)
            {
                case BasicErrorTypes.Error: return Color.Red;
                case BasicErrorTypes.Warning: return Color.DarkOrange;
                case BasicErrorTypes.Fix: return Color.Green;
                // Any other message type, including ones added later, shows in black.
                default: return Color.Black;
            }
        }
    }
}
