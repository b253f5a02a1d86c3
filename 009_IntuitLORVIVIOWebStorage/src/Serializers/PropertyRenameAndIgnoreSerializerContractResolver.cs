/*
 * Json.NET contract resolver that renames or conditionally omits properties, by rules registered
 * per declaring type. Callers register rules with IgnoreProperty and RenameProperty before
 * serializing. When a property's contract is built, CreateProperty looks that property up in both
 * tables. Ignored properties get a ShouldSerialize check that runs per instance, and renamed ones
 * get their new JSON name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Intuit.LORVIVIO.WebStorage.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public class PropertyRenameAndIgnoreSerializerContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Keyed by the type that declares the property; the names are those the base resolver
        /// reports, before any rename.
        /// </summary>
        private readonly Dictionary<Type, HashSet<string>> _ignores;
        /// <summary>
        /// For each declaring type, maps an original property name to its output name.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<string, string>> _renames;

        public PropertyRenameAndIgnoreSerializerContractResolver()
        {
            _ignores = new Dictionary<Type, HashSet<string>>();
            _renames = new Dictionary<Type, Dictionary<string, string>>();
        }

        /// <summary>
        /// Rules accumulate across calls, and the HashSet absorbs duplicates.
        /// </summary>
        public void IgnoreProperty(Type type, params string[] jsonPropertyNames)
        {
            if (!_ignores.ContainsKey(type))
                _ignores[type] = new HashSet<string>();

            foreach (var prop in jsonPropertyNames)
                _ignores[type].Add(prop);
        }

        public void RenameProperty(Type type, string propertyName, string newJsonPropertyName)
        {
            if (!_renames.ContainsKey(type))
                _renames[type] = new Dictionary<string, string>();

            // A later rename of the same property replaces the earlier one.
            _renames[type][propertyName] = newJsonPropertyName;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var prop = base.CreateProperty(member, memberSerialization);

            // The ignore check uses the pre-rename name, so ignore rules must name CLR properties.
            if (IsIgnored(prop.DeclaringType, prop.PropertyName))
            {
                // The lambda runs at serialization time and reads prop.PropertyName then, so it
                // sees the new name if the rename below applied.
                prop.ShouldSerialize = instance => { return IsPropertyNeedRenameAndIgnore(prop.DeclaringType, instance, prop); };
            }
            string newPropertyName;
            if (IsRenamed(prop.DeclaringType, prop.PropertyName, out newPropertyName))
            {
                prop.PropertyName = newPropertyName;
            }
            return prop;
        }

        private bool IsIgnored(Type type, string jsonPropertyName)
        {
            if (!_ignores.ContainsKey(type))
                return false;

            return _ignores[type].Contains(jsonPropertyName);
        }

        private bool IsRenamed(Type type, string jsonPropertyName, out string newJsonPropertyName)
        {
            Dictionary<string, string> renames;

            // False when either the type or the name has no entry; the out value is then null.
            if (!_renames.TryGetValue(type, out renames) || !renames.TryGetValue(jsonPropertyName, out newJsonPropertyName))
            {
                newJsonPropertyName = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true to serialize, false to omit. For MetaData, Department, Item and ItemImage
        /// every listed property is always omitted; other types keep it.
        /// </summary>
        private bool IsPropertyNeedRenameAndIgnore(Type type, object instance, JsonProperty property)
        {
            bool result = true;

            // Id and SyncToken are dropped only when Id has no value and those names are
            // registered as ignored. Example: with Id null and an ignore rule on SyncToken,
            // SyncToken is omitted; with Id set to 5, it is kept.
            if (type == typeof (POSEntity))
            {
                var posEntity = (POSEntity) instance;

                if (!posEntity.Id.HasValue)
                {
                    if (property.PropertyName == "Id" || property.PropertyName == "SyncToken")
                        return false;
                }
                if (property.PropertyName == "SID" || property.PropertyName == "SyncTokenSpecified" ||
                    property.PropertyName == "IdSpecified")
                    return false;
            }
            else if (type == typeof (MetaData))
            {
                return false;
            }
            else if (type == typeof (Department))
            {
                //restrict copying some element having department as a parent to another JSON object to avoid infinite loop
                var department = (Department) instance;
                return false;
            }
            else if (type == typeof (Item))
            {
                var item = (Item) instance;
                return false;
            }
            else if (type == typeof (ItemImage))
            {
                var images = (ItemImage) instance;
                return false;
            }

            return result;
        }
    }
}
