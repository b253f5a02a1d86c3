using System;
using System.Collections.Generic;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Mirrors the hierarchical layout of the service data schema which is
    /// supplied by the SDK.
    /// </summary>
    public interface ISchema
    {
        IScope ScopeRoot { get; }

        /// <summary>
        /// Scope ids are bytes, so a schema can address at most 256 scopes, 0 through 255.
        /// </summary>
        IScope GetScopeById(Byte scopeId);

        IEnumerable<IScope> Scopes { get; }
    }

    // ==========================================================================

    /// <summary>
    /// Mirrors the hierarchical layout of the service data schema which is
    /// supplied by the SDK.
    /// </summary>
    public interface IScope
    {
        Byte ScopeId { get; }

        /// <summary>
        /// Tells how this scope joins its parent, as one of the ScopeLinkType values.
        /// </summary>
        ScopeLinkType ScopeLinkType { get; }

        IScope ScopeParent { get; }

        IEnumerable<IField> ScopeFields { get; }

        IEnumerable<IScope> ScopeChildren { get; }
    }
}
