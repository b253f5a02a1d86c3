namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Values are implicit: Insert 0, Update 1, Delete 2, Reset 3. Reset alone describes no single
    /// POS row.
    /// </summary>
    public enum LogChangeType
    {
        /// <summary>
        /// The record in the LogBook occurred as a result of a new row being
        /// inserted into the POS data.
        /// </summary>
        Insert,
        /// <summary>
        /// The record in the LogBook occurred as a result of the POS data row
        /// being updated.
        /// </summary>
        Update,
        /// <summary>
        /// The record in the LogBook occurred as a result of the POS data row
        /// being deleted.
        /// </summary>
        Delete,
        /// <summary>
        /// Internal use. The LogBook has been cleared because of a change in
        /// schemas (POS data independent change)
        /// </summary>
        Reset,

        /// <summary>
        /// The name the shell's reports widget uses for Insert.
        /// </summary>
        Add = Insert,
        // Other versions' names.
        NewEntry = Insert, ChangeEntry = Update, DeleteEntry = Delete, FullReload = Reset
    }
}
