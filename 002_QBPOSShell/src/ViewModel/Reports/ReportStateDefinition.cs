namespace QBPOSShell.ViewModel.Reports
{
    /// <summary>
    /// Report state definition.
    /// </summary>
    public class ReportStateDefinition
    {
        /// <summary>
        /// Gets the report's name.
        /// </summary>
        public string ReportName 
        { 
            get; 
            private set; 
        }

        /// <summary>
        /// Gets the name of the state.
        /// </summary>
        public string StateName 
        { 
            get; 
            private set; 
        }

        /// <summary>
        /// gets the report data set identity
        /// </summary>
        public string DataSetID
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the ReportStateDefinition class.
        /// </summary>
        /// <param name="reportName">Report name.</param>
        /// <param name="stateName">Visual State name.</param>
        public ReportStateDefinition(string reportName, string stateName, string dataSetID)
        {
            // StateName must match a visual state in the view, since SelectedReportState is bound
            // two-way to the state synchronizer.
            this.ReportName = reportName;
            this.StateName = stateName;
            this.DataSetID = dataSetID;
        }

        /// <summary>
        /// Returns the friendly name.
        /// </summary>
        /// <returns>Returns the friendly name.</returns>
        public override string ToString()
        {
            // The combo box shows items through ToString, so this is the text users see.
            return this.ReportName;
        }
    }
}
