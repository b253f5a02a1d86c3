namespace Intuit.LORVIVIO.BusinessLogic.PetaPoco
{
    /// <summary>
    /// Provides string value wrapper to be used as a parameter in a SQL Query
    /// </summary>
    public class AnsiString
    {
        /// <summary>
        /// Returns the wrapped string value
        /// </summary>
        public string Value
        {
            // Wrapping a string marks the query parameter as non-Unicode text instead of the
            // default Unicode string type.
            get;
            // Private setter means a wrapped value cannot change after construction.
            private set;
        }

        /// <summary>
        /// Contructor to initialize a new instance of Ansi string wrapper class
        /// </summary>
        /// <param name="str">String value to be wrapped as Ansi string</param>
        public AnsiString(string str)
        {
            // Null is stored as given; nothing here checks or converts it.
            Value = str;
        }
    }
}
