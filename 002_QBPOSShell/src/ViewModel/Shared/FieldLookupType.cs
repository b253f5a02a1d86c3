namespace QBPOSShell.ViewModel.Shared
{
    public enum FieldLookupType
    {
        /// <summary>
        /// FixedList is a closed set of values; List is an open one.
        /// </summary>
        None,
        List,
        FixedList,
        // Other versions' names: a field's own values, or values a formula makes.
        BasicLookup = List, CalculatedLookup = FixedList
    }
}
