/*
 * Supplies small helper types for data scopes: a map from attribute names to fixed slot indexes,
 * field-change event arguments, an indexer that turns "Is"-prefixed property names into field
 * attributes on an owning scope, and an ID/info pair for lookups. AttributeProperty strips the
 * prefix and forwards to its owner's GetFieldAttribute or SetFieldAttribute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    internal static class FieldAttributes
    {
        public const String ReadOnly = "readonly";
        public const String Required = "required";       
        public const String Hidden = "hidden";
        public const String Private = "masked";

        // index values
        public const Byte ReadOnlyPos = 0;
        public const Byte RequiredPos = 1;
        public const Byte HiddenPos = 2;
        public const Byte PrivatePos = 3;

        /// <summary>
        /// Searches the names as a tree in sorted order hidden &lt; masked &lt; readonly &lt;
        /// required, comparing case-insensitively. For "Masked": it sorts before "readonly", after
        /// "hidden", then equals "masked", giving PrivatePos 3. Null or empty returns -1 quietly;
        /// any other unknown name logs a warning and returns -1.
        /// </summary>
        public static int GetFieldAttributeIndex(String attribute)
        {
            if (String.IsNullOrEmpty(attribute))
                return -1;

            int result = String.Compare(attribute, ReadOnly, true);
            if (result == 0)
                return ReadOnlyPos;
            else if (result > 0)
            {
                result = String.Compare(attribute, Required, true);
                if (result == 0)
                    return RequiredPos;
            }
            else // (result<0)
            {
                result = String.Compare(attribute, Hidden, true);
                if (result == 0)
                    return HiddenPos;
                else if (result > 0)
                {
                    result = String.Compare(attribute, Private, true);
                    if (result == 0)
                        return PrivatePos;
                }
            }
        
            Trace.TraceWarning("ScopeData: Attribute \"{0}\" not found.", attribute);

            return -1;
        }
    }

    public class FieldModifyEventArgs : EventArgs
    {
        /// <summary>
        /// Readonly and set only by the constructor, so handlers cannot alter the values.
        /// </summary>
        public readonly ServiceDataScope Sender;
        public readonly String FieldName;
        public readonly Object Value;

        public FieldModifyEventArgs(ServiceDataScope sender, String fieldName, Object value)
        {
            Sender = sender;
            FieldName = fieldName;
            Value = value;
        }
    }

    public class AttributeProperty
    {
        private readonly ServiceDataScope _owner;

        internal AttributeProperty (ServiceDataScope owner)
	    {
            _owner = owner;
	    }

        /// <summary>
        /// Turns "IsHidden" into "Hidden". The prefix check is case-sensitive; names shorter than
        /// three characters or lacking the prefix are returned unchanged after a warning.
        /// </summary>
        private static String GetAttributeName(String propertyName)
        {
            if (propertyName.Length < 3)
            {
                Trace.TraceWarning("Invalid attribute name: {0}", propertyName);
                return propertyName;
            }

            if (!propertyName.Substring(0, 2).Equals("Is"))
            {
                Trace.TraceWarning("Invalid attribute name: {0}", propertyName);
                return propertyName;
            }

            return propertyName.Remove(0, 2);
        }

        /// <summary>
        /// propertyName is the "Is"-prefixed form and is converted before it reaches the owner.
        /// </summary>
        public Boolean this[String fieldName, String propertyName]
        {
            get
            {
                return _owner.GetFieldAttribute(fieldName, GetAttributeName(propertyName));
            }

            set
            {
                _owner.SetFieldAttribute(fieldName, GetAttributeName(propertyName), value);
            }
        }
    }

    public class LookupEntry
    {
        public String ID { get; set; }

        public String Info { get; set; }

        public LookupEntry(String id, String info)
        {
            ID = id;
            Info = info;
        }
    }
}
