/*
 * Stores the field values of one schema scope in arrays indexed by each field's position in
 * ScopeSchema. Child scopes are held as ServiceDataScopeList instances. ICustomTypeDescriptor
 * exposes the schema's fields as bindable properties, and IDataErrorInfo supplies per-field error
 * text. Error on/off changes are sent to the owning ServiceData's error stream. Field attributes
 * are kept as bit flags, one byte per field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Subjects;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using PropertyChangedEventHandler = System.ComponentModel.PropertyChangedEventHandler;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class ServiceDataScope : ICustomTypeDescriptor, INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Pairs an error message with the field value it was reported for.
        /// </summary>
        private class FieldError
        {
            public readonly object Value;
            public readonly string ErrorMessage;

            public FieldError(object value, string errorMessage)
            {
                Value = value;
                ErrorMessage = errorMessage;
            }
        }

        public ServiceDataScope()
        {
            Attributes = new AttributeProperty(this);
        }

        public ServiceDataScope(ServiceScope schema) : this()
        {
            SetSchema(schema);
        }

        public ServiceScope ScopeSchema { get; private set; }
        private object[] _fieldValues;
        private byte[] _fieldAttributes;
        private FieldError[] _errorValues;
        private ServiceDataScopeList[] _scopeValues;

        internal void SetSchema(ServiceScope schema)
        {
            // Assigning the same schema again keeps the current values. A different schema
            // reallocates every array and discards earlier values.
            if (ScopeSchema == schema)
                return;

            ScopeSchema = schema;
            _fieldValues = new object[ScopeSchema.GetFieldCount()];
            _errorValues = new FieldError[ScopeSchema.GetFieldCount()];
            _fieldAttributes = new byte[ScopeSchema.GetFieldCount()];

            _scopeValues = null;
            // A scope without child scopes has no child lists, so _scopeValues stays null.
            if (ScopeSchema.Scopes == null)
                return;

            _scopeValues = new ServiceDataScopeList[ScopeSchema.Scopes.Count];
            for (var i = 0; i < ScopeSchema.Scopes.Count(); i++)
                _scopeValues[i] = new ServiceDataScopeList(ScopeSchema.Scopes[i], this);
        }

        public ServiceDataScope Parent { get; private set; }

        protected internal void SetParent(ServiceDataScope parent)
        {
            Parent = parent;
        }

        public AttributeProperty Attributes { get; private set; }

        /// <summary>
        /// Sets or clears one bit per attribute index. With index 2, the mask is 4, so 0b001
        /// becomes 0b101 when set, and ANDing with ~4 clears it. Unknown field or attribute names
        /// are ignored.
        /// </summary>
        internal void SetFieldAttribute(string fieldName, string attributeName, bool value)
        {
            int fieldIndex = ScopeSchema.GetFieldNameIndex(fieldName);
            if (fieldIndex < 0)
                return;

            int attIndex = FieldAttributes.GetFieldAttributeIndex(attributeName);
            if (attIndex < 0)
                return;

            if (value)
                _fieldAttributes[fieldIndex] |= (byte)(1 << attIndex); 
            else
                _fieldAttributes[fieldIndex] &= (byte)(~(1 << attIndex));
        }

        internal bool GetFieldAttribute(string fieldName, string attributeName)
        {
            int fieldIndex = ScopeSchema.GetFieldNameIndex(fieldName);
            if (fieldIndex < 0)
                return false;

            int attIndex = FieldAttributes.GetFieldAttributeIndex(attributeName);
            if (attIndex < 0)
                return false;

            // Unknown names read as false rather than failing.
            return (_fieldAttributes[fieldIndex] & (1 << attIndex)) != 0;
        }

        private readonly Subject<FieldModifyEventArgs> _fldModifySub = new Subject<FieldModifyEventArgs>();

        public IObservable<FieldModifyEventArgs> NotifyFieldModify { get { return _fldModifySub; } }

        internal void FieldModified(ServiceDataScope scope, string fieldName, object value)
        {
            _fldModifySub.OnNext(new FieldModifyEventArgs(scope, fieldName, value));
        }

        /// <summary>
        /// Resets values, attributes and child lists; recorded errors are left as they are.
        /// </summary>
        public void Clear()
        {
            for (var i = 0; i < _fieldValues.Length; i++)
            {
                _fieldValues[i] = null;
                _fieldAttributes[i] = 0;
            }

            // ReSharper disable once LoopCanBeConvertedToQuery
            if (_scopeValues != null)
                foreach (var list in _scopeValues)
                    list.Clear();
        }

        /// <summary>
        /// Stores a value without notification or error handling. Empty or unknown names are
        /// ignored.
        /// </summary>
        internal void SetField(string name, object value)
        {
            if (string.IsNullOrEmpty(name))
                return;

            var index = ScopeSchema.GetFieldNameIndex(name);
            if (index < 0 || index >= _fieldValues.Length)
                return;

            _fieldValues[index] = value;
        }

        /// <summary>
        /// Stores the value, clears any error on the field, notifies bindings, then publishes the
        /// modification, in that order.
        /// </summary>
        public virtual void SetFieldValue(string name, object value)
        {
            SetField(name, value);
            ClearErrorValue(name);
            RaisePropertyChanged(name);

            FieldModified(this, name, value);
        }

        public virtual object GetFieldValue(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            var index = ScopeSchema.GetFieldNameIndex(name);
            if (index < 0)
                return null;
            
            return _fieldValues[index];
        }


        /// <summary>
        /// Records the message with the field's current value. The owner's error status is raised
        /// on each call, then the field's binding is refreshed.
        /// </summary>
        public void SetErrorValue(string name, string message)
        {
            if (string.IsNullOrEmpty(name))
                return;

            var index = ScopeSchema.GetFieldNameIndex(name);
            if (index < 0)
                return;

            _errorValues[index] = new FieldError(_fieldValues[index], message);

            PushErrStatus(true);

            RaisePropertyChanged(name);
        }

        public virtual bool HasErrors()
        {
            // ReSharper disable once LoopCanBeConvertedToQuery
            return _errorValues.Any(err => !ReferenceEquals(err, null));
        }


        public void ClearErrorValue(string name)
        {
            if (string.IsNullOrEmpty(name))
                return;

            var index = ScopeSchema.GetFieldNameIndex(name);
            if (index < 0)
                return;

            // ReSharper disable once LoopCanBeConvertedToQuery
            var errCount = _errorValues.Count(err => !ReferenceEquals(err, null));

            if (errCount == 1 && _errorValues[index] != null)
                PushErrStatus(false);

            _errorValues[index] = null;
        }

        /// <summary>
        /// Sends to the Parent, or to this scope when there is none. The cast requires that object
        /// to be a ServiceData.
        /// </summary>
        private void PushErrStatus(bool value)
        {
            var parent = Parent == null ? (ServiceData)this : (ServiceData)Parent;
            parent.ErrStatusSub.OnNext(value);
        }

        public virtual ServiceDataScopeList GetScopeValue(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            var index = ScopeSchema.GetScopeNameIndex(name);
            if (index < 0)
                return null;

            return _scopeValues[index];
        }

        // ReSharper disable once VirtualMemberNeverOverridden.Global
        protected internal virtual Type GetChildScopeType(string childType)
        {
            return null;
        }

        #region ICustomTypeDescriptor interface
        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            // The scope name is appended so each schema scope reports its own class name.
            return TypeDescriptor.GetClassName(this, true) + "_" + ScopeSchema.Name;
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(null);
        }

        /// <summary>
        /// Copies the reflected properties into a new collection and adds the schema's property
        /// descriptors, so bindings can see schema fields as properties.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            var original = TypeDescriptor.GetProperties(this, attributes, true);
            var copy = new PropertyDescriptor[original.Count];
            original.CopyTo(copy, 0);

            var collection = new PropertyDescriptorCollection(copy);

            if (ScopeSchema != null)
                foreach (var pd in ScopeSchema.Properties)
                    collection.Add(pd);

            return collection;
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }
        #endregion


        #region INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region IDataErrorInfo interface

        /// <summary>
        /// IDataErrorInfo treats an empty string as no error. Unknown columns and clean fields
        /// therefore both return "".
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                var index = ScopeSchema.GetFieldNameIndex(columnName);
                if (index < 0)
                    return "";

                var err = _errorValues[index];
                return err == null ? "" : err.ErrorMessage;
            }
        }

        public string Error
        {
            // The only object-level error reported is a missing schema.
            get { return ScopeSchema == null ? "Schema is not assigned" : ""; }
        }

        #endregion
    }
}
