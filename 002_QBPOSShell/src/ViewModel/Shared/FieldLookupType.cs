namespace QBPOSShell.ViewModel.Shared
{
    public enum FieldLookupType
    {
        /// <summary>
        /// FixedList is a closed set of values; List is an open one.
        /// </summary>
        None,
        List,
        FixedList
    }
}
