namespace Intuit.LORVIVIO.QBPOSInterop
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Lookup helper class
    /// </summary>
    public static class LookupHelper
    {
        /// <summary>
        /// Registered lookups per entity type and field name; at most one per pair.
        /// </summary>
        private static readonly List<Tuple<SchemaType, string, Func<IEnumerable<string>>>> Lookups =
            new List<Tuple<SchemaType, string, Func<IEnumerable<string>>>>();

        /// <summary>
        /// Attaches lookups to schema
        /// </summary>
        /// <param name="schema">schema to be lookuped</param>
        public static void AttachLookups(ServiceSchema schema)
        {
            // Schemas whose entity name is unrecognised map to Unknown and only get lookups
            // registered for Unknown.
            var schemaType = SchemaHelper.GetEntityType(schema.Entity);
            Lookups.Where(x => x.Item1 == schemaType).AsEnumerable().ForEach(
                x =>
                {
                    ServiceField field = schema.Root[x.Item2];
                    if (field == null)
                    {
                        // Lookups for fields absent from this schema are skipped.
                        return;
                    }

                    field.SetLookupFunction(x.Item3);
                });
        }

        /// <summary>
        ///  Registers new or overrides existing lookup function for specified field
        /// </summary>
        /// <param name="schemaType">Type of entity</param>
        /// <param name="fieldName">Name of entity field</param>
        /// <param name="lookupFunc">Lookup function</param>
        public static void RegisterLookup(
            SchemaType schemaType, string fieldName, Func<IEnumerable<string>> lookupFunc)
        {
            Tuple<SchemaType, string, Func<IEnumerable<string>>> rec =
                Lookups.FirstOrDefault(x => x.Item1 == schemaType && x.Item2 == fieldName);
            if (rec != null)
            {
                Lookups.Remove(rec);
            }

            Lookups.Add(Tuple.Create(schemaType, fieldName, lookupFunc));
        }
    }
}
