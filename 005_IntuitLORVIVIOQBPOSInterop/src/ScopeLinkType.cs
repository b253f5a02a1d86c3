namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Defines how a scope is linked to (or if it has-a) parent scope.
    /// </summary>
    public enum ScopeLinkType
    {
        /// <summary>
        /// Root 0, OneToOne 1, OneToMany 2; Root is the default value.
        /// </summary>
        Root, OneToOne, OneToMany
    }
}
