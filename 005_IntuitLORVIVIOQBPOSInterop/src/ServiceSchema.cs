/*
 * Builds an in-memory schema of a POS service entity from XML: a root ServiceScope holding
 * ServiceField entries and named child scopes, where any field may carry a ServiceFieldLookup of
 * allowed values. Scopes, fields and lookups are PropertyDescriptors whose ComponentType is
 * ServiceDataScope, so values are read and written through ServiceDataScope's GetScopeValue,
 * GetFieldValue and SetFieldValue. The XML constructor reads root attributes, then root fields,
 * then each Scope element with its fields. Clone yields a subset schema with chosen root fields
 * plus the key field. Names are unique within a scope: a repeated field name returns the existing
 * field, a repeated scope name returns null.
 */
using ZenvoVel.Logging;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Holds the parsed root scope and the key field name. Only the private constructor leaves the
    /// root null, and both public paths fill it before returning; Entity and IsTypeless still treat
    /// a null root as absent.
    /// </summary>
    public class ServiceSchema
    {
        private readonly Logger _logger;
        ServiceScope _root;
        /// <summary>
        /// Set true only by Clone, marking a schema that carries a chosen subset of the source's
        /// root fields.
        /// </summary>
        internal bool IsSubset;
        
        public string Entity
        {
            get { return _root != null ? _root.Name : null; }
        }

        /// <summary>
        /// Common start for both construction paths: the logger is created and the root stays null
        /// until the XML constructor or Clone fills it.
        /// </summary>
        private ServiceSchema()
        {
            _logger = new Logger(GetType());
            _root = null;
            IsSubset = false;
        }

        /// <summary>
        /// Attributes are matched by local name, so any namespace prefix is ignored. Only direct
        /// Field and Scope children of the root, and direct Field children of each Scope, are read;
        /// a Scope nested inside a Scope is not walked.
        /// </summary>
        public ServiceSchema(XElement schema)
            : this()
        {
            string entityName = null;
            string type = null;

            // byte.MaxValue marks a missing id. An id that is present but fails to parse, such as
            // "300" which exceeds a byte, ends up 0, because TryParse writes 0 on failure.
            byte scopeId = byte.MaxValue;
            foreach (XAttribute prop in schema.Attributes())
            {
                if (prop.Name.LocalName == "entity")
                {
                    entityName = prop.Value;
                }
                else if (prop.Name.LocalName == "key")
                {
                    // Key keeps its previous value, null on a new schema, when the attribute is
                    // absent.
                    this.Key = prop.Value;
                }
                else if (prop.Name.LocalName == "id")
                {
                    byte.TryParse(prop.Value, out scopeId);
                }
                else if (prop.Name.LocalName == "type")
                {
                    type = prop.Value;
                }
            }
            // A root without an entity attribute, or with an empty one, is rejected; the message
            // embeds the whole XML element.
            if (string.IsNullOrEmpty(entityName))
            {
                throw new System.Exception(string.Format("Error parsing the schema: {0}", schema));
            }
            _root = new ServiceScope(entityName, scopeId, ScopeLinkType.Root);
            _root.DataType = type;
            
            // Field elements directly under the root belong to the root scope; those under each
            // Scope element belong to that child scope.
            PopulateFields(schema, _root);

            ServiceScope scx;
            foreach (XElement scope in schema.Elements("Scope"))
            {
                // Reset for every Scope so a value from the root or from the previous Scope
                // doesn't leak into an element lacking that attribute.
                entityName = null;
                scopeId = byte.MaxValue;
                type = null;

                foreach (XAttribute prop in scope.Attributes())
                {
                    if (prop.Name.LocalName == "name")
                    {
                        entityName = prop.Value;
                    }
                    else if (prop.Name.LocalName == "id")
                    {
                        byte.TryParse(prop.Value, out scopeId);
                    }
                    else if (prop.Name.LocalName == "type")
                    {
                        type = prop.Value;
                    }
                }
                // Each child scope is created with ScopeLinkType.OneToMany.
                scx = _root.AppendScope(entityName, scopeId);
                // A Scope without a name, or with a name already added, gets no scope and is skipped.
                if (scx == null) continue;
                scx.DataType = type;

                PopulateFields(scope, scx);
            }
        }

        /// <summary>
        /// Turns each direct Field child into a ServiceField on the given scope. Missing attributes
        /// keep defaults: type String, ext type String, link Unknown, options None, sortable. When
        /// the name already exists the existing field is reused: length, caption and lookups change
        /// only if the new element supplies them, while link, options, sortability and ext type are
        /// always overwritten.
        /// </summary>
        private static void PopulateFields(XElement scopeXml, ServiceScope scope)
        {
            // One list reused for every field and cleared at the start of each, so lookup values
            // never carry over from the previous field.
            List<string> lookups = new List<string>();
            foreach (XElement field in scopeXml.Elements("Field"))
            {
                var fieldName = (string)null;
                var caption = (string)null;
                var fieldId = 0;
                var fieldLength = 0;
                var nonSortable = false;
                FieldType fieldType = FieldType.String;
                FieldExtType extType = FieldExtType.String;
                SchemaType entityLink = SchemaType.Unknown;
                FieldOptions options = FieldOptions.None;

                lookups.Clear();
                foreach (XAttribute prop in field.Attributes())
                {
                    switch (prop.Name.LocalName)
                    {
                        case "caption":
                            caption = prop.Value; break;
                        case "name":
                            fieldName = prop.Value; break;
                        case "id":
                            // An id or length that fails to parse becomes 0; a length of 0 is
                            // ignored further down, keeping the field's current length.
                            int.TryParse(prop.Value, out fieldId); break;
                        case "length":
                            int.TryParse(prop.Value, out fieldLength); break;
                        case "type":
                            fieldType = FieldTypeConverter.StringToFieldType(prop.Value); break;
                        case "nonsortable":
                            // An unparsable value leaves false, so the field stays sortable.
                            bool.TryParse(prop.Value, out nonSortable); break;
                        case "ext_type":
                            extType = FieldTypeConverter.StringToFieldExtType(prop.Value); break;
                        case "entity_link":
                            entityLink = SchemaHelper.GetEntityType(prop.Value); break;
                        case "options":
                            // Splits the text with ParseUtils.DelimitedText and sets NoList if any
                            // item equals "nolist" ignoring case; every other item is dropped.
                            // Aggregate starts from the current options, so one or several
                            // "NoList" items both give NoList.
                            options = ParseUtils.DelimitedText(prop.Value)
                                .Where(option => string.Compare(option, "nolist", true) == 0)
                                .Aggregate(options, (current, option) => current | FieldOptions.NoList);
                            break;
                    }
                }
                // Collects every value attribute of each Lookup child in document order; two
                // Lookup elements with value "A" and value "B" give [A, B].
                if (field.HasElements)
                {
                    foreach (XElement lookup in field.Elements("Lookup"))
                    {
                        lookups.AddRange(lookup.Attributes().Where(v => v.Name.LocalName == "value").Select(v => v.Value));
                    }
                }
                // Null when the name is missing or empty, in which case the whole Field element is
                // dropped.
                var foundField = scope.AppendField(fieldName, fieldType, fieldId);
                if (foundField != null)
                {
                    if (fieldLength > 0)
                    {
                        foundField.FieldLength = fieldLength;
                    }
                    if (!string.IsNullOrEmpty(caption))
                    {
                        foundField.Caption = caption;
                    }
                    // Replaces any fixed value list already on the field, but SetLookupValues
                    // leaves a function-backed lookup in place.
                    if (lookups.Count > 0)
                    {
                        foundField.SetLookupValues(lookups);
                    }
                    foundField.EntityLink = entityLink;
                    foundField.FieldOptions = options;
                    foundField.IsSortable = !nonSortable;
                    foundField.ExtType = extType;
                }
            }
        }

        /// <summary>
        /// The new root copies this root's name, id, link type and data type but gets no child
        /// scopes. With fields null every root field is copied; otherwise the names are joined to
        /// root fields by case-insensitive invariant name, so the result follows the order of the
        /// requested names, unknown names drop out, and a repeated name reaches AppendField again
        /// and just updates the same field.
        /// </summary>
        public ServiceSchema Clone(IEnumerable<string> fields)
        {
            ServiceSchema schema = new ServiceSchema();
            schema._root = new ServiceScope(_root.Name, _root.ScopeId, _root.ScopeLinkType);
            schema._root.DataType = _root.DataType;

            var flds = (fields == null)
                ? _root.Fields
                : fields.Join(
                    _root.Fields,
                    name => name,
                    f => f.Name,
                    (name, f) => f,
                    System.StringComparer.Create(CultureInfo.InvariantCulture, true));
            ServiceField createdField;
            foreach (ServiceField f in flds)
            {
                // A function-backed source lookup is evaluated here and copied as a fixed list of
                // its current values. Caption reads DisplayName, so a source with no caption
                // passes its name, which the copy then stores as its caption.
                createdField = schema._root.AppendField(f.Name, f.FieldType, f.FieldId);
                if (createdField != null)
                {
                    if (f.FieldLookup != null)
                    {
                        createdField.SetLookupValues(f.FieldLookup.LookupValues);
                    }
                    createdField.Caption = f.Caption;
                    createdField.FieldOptions = f.FieldOptions;
                    createdField.ExtType = f.ExtType;
                    createdField.IsSortable = f.IsSortable;
                }
            }
            schema.IsSubset = true;

            schema.Key = this.Key;
            // Appends the key field last, with only its name, type and id, when the requested set
            // left it out; Clone(["Name"]) with Key "ItemID" yields fields Name, ItemID.
            if (schema._root.GetFieldByName(this.Key) == null)
            {
                var keyField = this._root.GetFieldByName(this.Key);
                if (keyField != null)
                {
                    schema._root.AppendField(this.Key, keyField.FieldType, keyField.FieldId);
                }
            }

            // Runs after the key field is in place, so it receives the complete subset.
            LookupHelper.AttachLookups(schema);

            return schema;
        }

        /// <summary>
        /// A schema with no root counts as typeless. Setting acts and logs only when the value
        /// differs from the root's, and pushes it through the root to every field and nested scope,
        /// which makes their PropertyType object.
        /// </summary>
        public bool IsTypeless 
        {
            get { return _root == null || _root.IsTypeless; }
            set
            {
                if (_root != null && _root.IsTypeless != value)
                {
                    _root.IsTypeless = value;
                    _logger.Debug(_root.Name + " schema Typeless " + value);
                }
            }
        }
        public ServiceScope Root { get { return this._root; } }
        /// <summary>
        /// Set from the root's key attribute or copied by Clone; null when absent.
        /// </summary>
        public string Key { get; private set; }
    }

    /// <summary>
    /// A named group of fields and child scopes kept in insertion-ordered lists, each with a
    /// name-to-index dictionary using the default case-sensitive comparer. As a PropertyDescriptor
    /// it is read-only and reads a ServiceDataScopeList from a ServiceDataScope under its own name.
    /// </summary>
    public class ServiceScope : PropertyDescriptor, IScope
    {
        readonly byte _scopeId;
        readonly ScopeLinkType _scopeLink;
        readonly Dictionary<string, int> _fieldNameIdx;
        readonly List<ServiceField> _fields;

        /// <summary>
        /// Both created together on the first AppendScope; null means the scope has no children,
        /// which every child getter checks first.
        /// </summary>
        Dictionary<string, int> _scopeNameIdx;
        List<ServiceScope> _scopes;

        /// <summary>
        /// Wrappers built on the first read of ScopeFields and ScopeChildren and cached afterwards.
        /// </summary>
        EnumerableWrapper<IField> _scopeFields;
        EnumerableWrapper<IScope> _scopeChildren;
        bool _isTypeless;

        public string DataType { get; internal set; }

        internal ServiceScope(string scopeName, byte scopeId, ScopeLinkType scopeLink)
            :base(scopeName, null)
        {
            _scopeId = scopeId;
            _scopeLink = scopeLink;
            _fieldNameIdx = new Dictionary<string, int>();
            _fields = new List<ServiceField>();
        }

        /// <summary>
        /// Returns null for a null or empty name, the existing field if the name is already taken
        /// (its type and id stay unchanged), or else a new field appended at the end with its index
        /// recorded. Appending "Qty" twice returns the same object and leaves the count at one.
        /// </summary>
        internal ServiceField AppendField(string fieldName, FieldType fieldType, int fieldId)
        {
            ServiceField field = null;
            if (string.IsNullOrEmpty(fieldName))
            {
                return field;
            }

            int idx;
            if (!_fieldNameIdx.TryGetValue(fieldName, out idx))
            {
                field = new ServiceField(fieldName, fieldType, fieldId);

                _fieldNameIdx.Add(fieldName, _fields.Count);
                _fields.Add(field);
            }
            else
            {
                field = _fields[idx];
            }
            return field;
        }

        /// <summary>
        /// Unlike AppendField, a duplicate name returns null rather than the existing scope, so the
        /// first scope of a given name wins and can't be reconfigured through this call.
        /// </summary>
        internal ServiceScope AppendScope(string scopeName, byte scopeId)
        {
            ServiceScope scope = null;
            if (string.IsNullOrEmpty(scopeName))
            {
                return scope;
            }

            if (_scopes == null)
            {
                _scopes = new List<ServiceScope>();
                _scopeNameIdx = new Dictionary<string, int>();
            }

            int idx = -1;
            if (!_scopeNameIdx.TryGetValue(scopeName, out idx))
            {
                scope = new ServiceScope(scopeName, scopeId, ScopeLinkType.OneToMany);

                _scopeNameIdx.Add(scopeName, _scopes.Count);
                _scopes.Add(scope);
            }
            return scope;
        }

        /// <summary>
        /// Position in Fields, or -1 when the name is absent; the indexer relies on this.
        /// </summary>
        public int GetFieldNameIndex(string fieldName)
        {
            int idx;
            if (_fieldNameIdx.TryGetValue(fieldName, out idx))
            {
                return idx;
            }
            return -1;
        }

        public ServiceField GetServiceFieldByName(string fieldName)
        {
            ServiceField field = null;
            int idx;
            if (_fieldNameIdx.TryGetValue(fieldName, out idx))
            {
                field = _fields[idx];
            }
            return field;
        }

        /// <summary>
        /// The same lookup as GetServiceFieldByName, returned as IField; null when absent.
        /// </summary>
        public IField GetFieldByName(string fieldName)
        {
            return this.GetServiceFieldByName(fieldName);
        }

        public int GetFieldCount()
        {
            return _fields.Count;
        }

        /// <summary>
        /// -1 when there are no child scopes or the name is unknown.
        /// </summary>
        public int GetScopeNameIndex(string scopeName)
        {
            if (_scopes == null)
            {
                return -1;
            }
            int idx;
            if (_scopeNameIdx.TryGetValue(scopeName, out idx))
            {
                return idx;
            }
            return -1;
        }

        /// <summary>
        /// Null when there are no child scopes or the name is unknown.
        /// </summary>
        public IScope GetScopeByName(string scopeName)
        {
            ServiceScope scope = null;
            if (_scopes != null)
            {
                int idx = -1;
                if (_scopeNameIdx.TryGetValue(scopeName, out idx))
                {
                    scope = (ServiceScope)_scopes[idx];
                }
            }
            return scope;
        }

        /// <summary>
        /// Zero before any child scope has been appended.
        /// </summary>
        public int GetChildCount()
        {
            if (_scopes == null) 
                return 0;

            return _scopes.Count;
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }
        public override void ResetValue(object component)
        {
        }
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
        /// <summary>
        /// Returns the component's value for this scope's name cast to ServiceDataScopeList, or
        /// null when the component isn't a ServiceDataScope or has no value; a value of another
        /// type throws InvalidCastException.
        /// </summary>
        public override object GetValue(object component)
        {
            if (typeof(ServiceDataScope).IsAssignableFrom(component.GetType()))
            {
                ServiceDataScope serviceDataScope = (ServiceDataScope)component;
                var value = serviceDataScope.GetScopeValue(this.Name);
                if (value != null)
                {
                    return (ServiceDataScopeList)value;
                }
            }
            return null;
        }
        public override void SetValue(object component, object value)
        {
        }
        public override System.Type ComponentType
        {
            get { return typeof(ServiceDataScope); }
        }
        public override bool IsReadOnly
        {
            get { return true; }
        }
        public override System.Type PropertyType
        {
            get { return typeof(ServiceDataScopeList); }
        }

        public byte ScopeId
        {
            get { return _scopeId; }
        }

        public ScopeLinkType ScopeLinkType
        {
            get { return _scopeLink; }
        }

        /// <summary>
        /// Always null: scopes keep no link back to their parent.
        /// </summary>
        public IScope ScopeParent
        {
            get { return null; }
        }

        public IEnumerable<IField> ScopeFields
        {
            get
            {
                if (_scopeFields == null)
                {
                    _scopeFields = new EnumerableWrapper<IField>(_fields);
                }
                return _scopeFields;
            }
        }

        /// <summary>
        /// Null, not an empty sequence, while no child scope exists; once children exist the
        /// wrapper is created and cached.
        /// </summary>
        public IEnumerable<IScope> ScopeChildren
        {
            get
            {
                if (_scopeChildren == null && _scopes != null)
                {
                    _scopeChildren = new EnumerableWrapper<IScope>(_scopes);
                }
                return _scopeChildren;
            }
        }

        /// <summary>
        /// Builds a new list on each read: each field followed by its lookup descriptor if it has
        /// one, then every child scope. Fields Code (with lookup) and Name plus scope Lines give
        /// Code, Code_Lookup, Name, Lines.
        /// </summary>
        public IEnumerable<PropertyDescriptor> Properties
        {
            get 
            {
                List<PropertyDescriptor> properties = new List<PropertyDescriptor>();
                foreach (ServiceField fld in _fields)
                {
                    properties.Add(fld);
                    if(fld.FieldLookup != null)
                    {
                        properties.Add(fld.FieldLookup);
                    }
                }
                if (_scopes != null)
                {
                    foreach (ServiceScope scp in _scopes)
                    {
                        properties.Add(scp);
                    }
                }
                return properties;
            }
        }

        /// <summary>
        /// The live list in append order, not a copy.
        /// </summary>
        public IList<ServiceField> Fields
        {
            get { return _fields; }
        }

        internal IList<ServiceScope> Scopes
        {
            get { return _scopes; }
        }

        /// <summary>
        /// Null when no field has that name.
        /// </summary>
        public ServiceField this[string fieldName]
        {
            get 
            {
                int idx = GetFieldNameIndex(fieldName);
                return (idx < 0)
                    ? (ServiceField)null
                    : _fields[idx];
            }
        }

        /// <summary>
        /// Setting pushes the value to every field and, recursively, to every child scope before
        /// storing it, so the whole subtree matches.
        /// </summary>
        protected internal bool IsTypeless
        {
            get { return _isTypeless; }
            set
            {
                foreach (var field in _fields)
                {
                    field.IsTypeless = value;
                }
                if (_scopes != null)
                {
                    foreach (var service in Scopes)
                    {
                        service.IsTypeless = value;
                    }
                }
                _isTypeless = value;
            }
        }
    }

    /// <summary>
    /// A typed field descriptor read and written through ServiceDataScope by its name. FieldType
    /// and FieldId are fixed at construction; caption, length, lookup, options, link and
    /// sortability are set afterwards. A new field reports IsSortable false until set, which
    /// PopulateFields and Clone always do.
    /// </summary>
    public class ServiceField : PropertyDescriptor, IField
    {
        readonly FieldType _fieldType;
        readonly int _fieldId;

        int _fieldLength;
        string _caption;
        bool _isSortable;
        ServiceFieldLookup _fieldLookup;
        FieldOptions _options;
        FieldExtType _extType;
        SchemaType _entityLink;
 
        /// <summary>
        /// Set through ServiceScope.IsTypeless; when true, PropertyType reports object instead of
        /// the mapped CLR type.
        /// </summary>
        internal bool IsTypeless;

        public ServiceField(string fieldName, FieldType fieldType, int fieldId)
            : base(fieldName, null)
        {
            _fieldType = fieldType;
            _fieldId = fieldId;
            _extType = FieldExtType.String;
        }

        public bool IsSortable { get { return this._isSortable; } set { this._isSortable = value; } }
        public FieldExtType ExtType { get { return _extType; } set { _extType = value; } }

        /// <summary>
        /// Ignores null values and never replaces a function-backed lookup; otherwise replaces any
        /// existing lookup with a fixed copy named after the field, such as "Status_Lookup".
        /// </summary>
        public void SetLookupValues(IEnumerable<string> values)
        {
            if (values == null) 
                return;

            if (_fieldLookup != null && _fieldLookup.IsFuncion) 
                return;

            _fieldLookup = new ServiceFieldLookup(this.Name + '_' + "Lookup", values);
        }

        /// <summary>
        /// A function-backed lookup replaces whatever lookup exists, fixed or function; a null
        /// function is ignored.
        /// </summary>
        public void SetLookupFunction(System.Func<IEnumerable<string>> lookupFunction)
        {
            if(lookupFunction != null)
            {
                _fieldLookup = new ServiceFieldLookup(this.Name + '_' + "Lookup", lookupFunction);
            }
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
        public override bool CanResetValue(object component)
        {
            return false;
        }
        public override void ResetValue(object component)
        {
        }
        /// <summary>
        /// Returns the component's value for this field name, or null when the component isn't a
        /// ServiceDataScope.
        /// </summary>
        public override object GetValue(object component)
        {
            if (typeof(ServiceDataScope).IsAssignableFrom(component.GetType()))
            {
                ServiceDataScope serviceDataScope = (ServiceDataScope)component;
                var fldValue = serviceDataScope.GetFieldValue(this.Name);
                if (fldValue == null)
                {
                    return null;
                }

                return fldValue;
            }
            return null;
        }
        /// <summary>
        /// Writes through ServiceDataScope.SetFieldValue; any other component type is ignored
        /// without error.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            if (typeof(ServiceDataScope).IsAssignableFrom(component.GetType()))
            {
                var serviceDataScope = (ServiceDataScope)component;
                serviceDataScope.SetFieldValue(this.Name, value);
            }
        }
        public override System.Type ComponentType
        {
            get { return typeof(ServiceDataScope); }
        }
        public override bool IsReadOnly
        {
            get { return false; }
        }
        /// <summary>
        /// Typeless fields report object. Otherwise each FieldType maps to a CLR type; aliases
        /// share values, so Decimal, Float, Number and FixedPoint report double, and DateTime,
        /// equal to Date, reports System.DateTime.
        /// </summary>
        public override System.Type PropertyType
        {
            get 
            { 
                if (IsTypeless)
                {
                    return typeof(object);
                }

                switch (_fieldType)
                {
                    case FieldType.Boolean:
                        return typeof(bool);
                    case FieldType.Int32:
                        return typeof(int);
                    case FieldType.Int64:
                        return typeof(long);
                    case FieldType.Double:
                        return typeof(double);
                    case FieldType.Date:
                        return typeof(System.DateTime);
                    case FieldType.String:
                        return typeof(string);
                    default:
                        return typeof(string);
                }
            }
        }

        /// <summary>
        /// The caption when set and non-empty, else the base descriptor name, which is the field
        /// name.
        /// </summary>
        public override string DisplayName
        {
            get { return string.IsNullOrEmpty(_caption) ? base.DisplayName : _caption; }
        }

        public FieldOptions FieldOptions { get { return _options; } internal set { _options = value; } }
        public int FieldId { get { return _fieldId; } }
        public int FieldLength { get { return _fieldLength; } internal set { _fieldLength = value; } }
        public FieldType FieldType { get { return _fieldType; } }
        public FieldExtType ExtFieldType { get { return _extType; } }
        internal ServiceFieldLookup FieldLookup { get { return _fieldLookup; } }
        /// <summary>
        /// Reads through DisplayName, so a field with a name never yields an empty caption; setting
        /// null or empty falls back to the name.
        /// </summary>
        public string Caption
        {
            get { return this.DisplayName; }
            set { this._caption = value; }
        }
        public bool IsLookup
        {
            get { return _fieldLookup != null; }
        }
        /// <summary>
        /// Null when the field has no lookup; a function-backed lookup re-runs its function on
        /// every read.
        /// </summary>
        public IEnumerable<string> LookupValues
        {
            get 
            { 
                return (_fieldLookup == null) 
                    ? (IEnumerable<string>)null
                    : _fieldLookup.LookupValues; 
            }
        }
        public SchemaType EntityLink { get { return _entityLink; } internal set { _entityLink = value; } }
    }

    /// <summary>
    /// Represents the set of values that a certain service field may have
    /// </summary>
    public class ServiceFieldLookup : PropertyDescriptor
    {
        /// <summary>
        /// Set only by the function constructor; when present, values are recomputed on every read
        /// of LookupValues.
        /// </summary>
        private readonly System.Func<IEnumerable<string>> _valuesFunc;
        /// <summary>
        /// The fixed values, or for a function lookup the last result; stays null for a function
        /// lookup until its first read.
        /// </summary>
        private System.Collections.ObjectModel.Collection<string> _values;

        /// <summary>
        /// Copies the values into a new collection, so later changes to the source sequence don't
        /// show; null values give an empty list.
        /// </summary>
        internal ServiceFieldLookup(string name, IEnumerable<string> values)
            : base(name, null)
        {
            this._values = new System.Collections.ObjectModel.Collection<string>();

            if (values != null)
            {
                foreach (var item in values)
                {
                    this._values.Add(item);
                }
            }
        }

        internal ServiceFieldLookup(string name, System.Func<IEnumerable<string>> valuesFunc)
            :base(name, null)
        {
            this._valuesFunc = valuesFunc;
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        /// <summary>
        /// Returns the value list for any component, ignoring which one is passed.
        /// </summary>
        public override object GetValue(object component)
        {
            return this.LookupValues;
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        public override System.Type ComponentType
        {
            get { return typeof(ServiceDataScope); }
        }

        public override bool IsReadOnly
        {
            get { return true; }
        }

        public override System.Type PropertyType
        {
            get { return typeof(IEnumerable<string>); }
        }
        /// <summary>
        /// For a function lookup, calls the function and materializes the result; the stored
        /// collection is replaced only when the sequence differs. A function returning [A, B] twice
        /// yields the same collection object both times; returning [A, B, C] next yields a new one.
        /// </summary>
        public IEnumerable<string> LookupValues
        {
            get 
            {
                if (this._valuesFunc != null)
                {
                    var newValues = this._valuesFunc().ToList();
                    if (this._values == null || !(newValues.SequenceEqual(this._values)))
                    {
                        this._values = new System.Collections.ObjectModel.Collection<string>(newValues);
                        return this._values;
                    }
                }
                return this._values;
            }
        }
        /// <summary>
        /// True for a lookup built from a function; SetLookupValues checks it to avoid replacing
        /// such a lookup.
        /// </summary>
        public bool IsFuncion { get { return this._valuesFunc != null; } }

    }

    /// <summary>
    /// Pairs a field with a scope and exposes them as IField and IScope; both are fixed at
    /// construction.
    /// </summary>
    public class ServiceScopeLink
    {
        internal readonly ServiceField Field;
        internal readonly ServiceScope Scope;

        private ServiceScopeLink() { }
        public ServiceScopeLink(ServiceField field, ServiceScope scope)
            : this()
        {
            this.Field = field;
            this.Scope = scope;
        }

        public IField LinkField { get { return this.Field; } }
        public IScope LinkScope { get { return this.Scope; } }

    }
}
