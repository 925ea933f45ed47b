namespace Sumo.GUI.Basic.EquationDefinitions.Commands
{
    #region Imports
    using Sumo.Logic;
    using Sumo.Logic.Projects;
    using Sumo.Logic.Projects.V1;
    using Sumo.Support.Conversion;
    using Sumo.Support.DataManipulation;
    #endregion

    /// <summary>
    /// Command for selecting an option.
    /// </summary>
    internal class SelectVariableChoiceCommand : PlantModifyingCommand
    {
        /// <summary>
        /// The new or old information.
        /// </summary>
        private GeneralEquation.GUIChoiceEntry _guip;
        /// <summary>
        /// These fields hold the new and the previous values: the primary choice index, the
        /// secondary index, the custom text and the action name.
        /// </summary>
        private int _index1;
        private int _index2;
        private string _custom;
        private string _oldcustom;
        private int _oldindex1;
        private int _oldindex2;
        private string _actionString;
        private string _oldActionString;

        /// <summary>
        /// The tab.
        /// </summary>
        private GeneralEquation _tab;
        
        /// <summary>
        /// Initializes a new instance of the SelectVariableChoiceCommand class
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="tab">The tab.</param>
        /// <param name="guip">The new or old information.</param>
        /// <param name="index1">The primary index.</param>
        /// <param name="index2">The secondary index.</param>
        /// <param name="custom">The custom name.</param>
        /// <param name="actionString">The name of the function to execute.</param>
        public SelectVariableChoiceCommand(BasicProject project, GeneralEquation tab, GeneralEquation.GUIChoiceEntry guip, int index1, int index2, string custom, string actionString)
            : base(project)
        {
            _tab = tab;
            _guip = guip;
            _custom = custom;
            _oldcustom = guip.Choices.CustomChoice;
            _index1 = index1;
            _index2 = index2;
            _actionString = actionString;
            _oldActionString = guip.Choices.LastAction;
            // The old state is read in the constructor, so the command has to be built before the
            // choice changes.
            _oldindex1 = guip.Choices.SelectedIndex;
            // The secondary index is read only when the old primary index points at an existing
            // choice; otherwise 0 is stored.
            if (_oldindex1 >= 0 && _oldindex1 < guip.Choices.Choices.Count)
            {
                _oldindex2 = guip.Choices.Choices[guip.Choices.SelectedIndex].SecondaryIndex;
            }
            else
            {
                _oldindex2 = 0;
            }
        }
        
        public bool HasPendingTextChange()
        {
            // This is false when no entry was given.
            return _guip != null && _guip.TextChanged;
        }
        
        /// <summary>
        /// Executes the command
        /// </summary>
        public override void Execute()
        {
            // The selected index is always stored; the secondary index is written only when the
            // index is in range, so -1 changes nothing else.
            _guip.Choices.SelectedIndex = _index1;
            if (_index1 >= 0 && _index1 < _guip.Choices.Choices.Count)
            {
                _guip.Choices.Choices[_index1].SecondaryIndex = _index2;
            }
            // The text box and the stored custom choice receive the same value in a single
            // assignment.
            _guip.TextBox.Text = _guip.Choices.CustomChoice = _custom;
            // The action runs last, after the index and text are in place.
            _guip.Choices.Action(_actionString);
        }

        /// <summary>
        /// Redoes the command
        /// </summary>
        public override void Redo()
        {
            this.Execute();
            // Only redo updates the combo boxes; execute leaves the controls for the caller to
            // set.
            _guip.ComboBox.SelectedIndex = _index1;
            // This accepts only an index below the item count.
            if (_index2 < _guip.ComboBox2.Items.Count)
            {
                _guip.ComboBox2.SelectedIndex = _guip.ComboBox2.SelectedIndex = _index2;
            }
        }

        /// <summary>
        /// Undoes the command
        /// </summary>
        public override void Undo()
        {
            _guip.ComboBox.SelectedIndex = _guip.Choices.SelectedIndex = _oldindex1;
            // The range check uses the new index, not the old one, when deciding where to restore
            // the old secondary index.
            if (_index1 >= 0 && _index1 < _guip.Choices.Choices.Count)
            {
                _guip.ComboBox2.SelectedIndex = _guip.Choices.Choices[_index1].SecondaryIndex = _oldindex2;
            }
            _guip.TextBox.Text = _guip.Choices.CustomChoice = _oldcustom;
            // The old action runs after the old values are in place, so it sees the restored
            // state.
            _guip.Choices.Action(_oldActionString);
        }

        /// <remarks>
        /// ControlModifyingCommand is special,
        /// it is not associated with any particular control, it affects any control because it scans the entire GUI.
        /// </remarks>
        public override bool InContext(object context)
        {
            if (context == Constants.UndoManager.ControlModifyingCommand)
            {
                return true;
            }

            if (context == _tab)
            {
                return true;
            }

            return base.InContext(context);
        }

        /// <summary>
        /// Returns the message of the command instance
        /// </summary>
        /// <returns>The message to present to the user</returns>
        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_VARIABLECHOICE");
        }
    }
}
