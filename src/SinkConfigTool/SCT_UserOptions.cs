namespace SinkConfigTool
{
    /// <summary>
    /// Holds two independent option flags, changed only by toggling.
    /// </summary>
    public class SCT_UserOptions
    {
        /// <summary>
        /// Construct user options into a control free setting class, which shall
        /// enable Studio to instruct the tool about its own running situation.
        /// </summary>
        public SCT_UserOptions()
        {
            // Repeats the field initialiser; help starts enabled because the constructor overrides
            // the field's false.
            trackChangesEnabled = false;
            helpDisplayEnabled = true;
        }

        /************************************************
         * Track changes option.
         ************************************************/
        private bool trackChangesEnabled = false;

        /// <summary>
        /// Returns the current status of the option to work towards a working configSet.
        /// </summary>
        /// <returns> true if process is enabled </returns>
        public bool IsTrackEnabled() 
        { 
            return trackChangesEnabled;
        }

        /// <summary>
        /// Set negation of current enable/disable tracking option.
        /// </summary>
        public void ToggleTrack()
        {
            // There is no setter, so a caller wanting a given value must read it first and toggle
            // only if it differs.
            trackChangesEnabled = !trackChangesEnabled;
        }

        /************************************************
         * help option
         ************************************************/
        private bool helpDisplayEnabled = false;

        /// <summary>
        /// Returns the current status of the option to display prescriptive help.
        /// </summary>
        /// <returns> true if process is enabled </returns>
        public bool IsHelpEnabled() 
        { 
            return helpDisplayEnabled;
        }

        /// <summary>
        /// Set negation of current enable/disable help option.
        /// </summary>
        public void ToggleHelp()
        {
            helpDisplayEnabled = !helpDisplayEnabled;
        }
    }
}
