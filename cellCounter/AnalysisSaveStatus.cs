namespace cellCounter
{
    // Whether or not analysis results saved.
     enum AnalysisSaveStatus
    {
        /// <summary>
        /// Default member (value 0), so uninitialised fields read as this.
        /// </summary>
        NotRequired, // no results saving needed
        Saved,
        /// <summary>
        /// Results exist that have not been saved yet.
        /// </summary>
        NotSaved,
    };
}
