/*
 * Converts a type name read from text into a FieldExtType or FieldType value. It first matches the
 * text against the enum's own member names, ignoring case, then tries a few fixed aliases, and
 * falls back to String when nothing matches. ReportHelper uses StringToFieldType to set each
 * report column's DataType from its dataType attribute.
 */
namespace Intuit.LORVIVIO.QBPOSInterop
{
    using System;

    public static class FieldTypeConverter
    {
        public static FieldExtType StringToFieldExtType(string type)
        {
            // Null or empty input returns String without scanning the names.
            if (string.IsNullOrEmpty(type))
            {
                return FieldExtType.String;
            }

            int index = -1;
            // Names are compared with a culture-aware, case-insensitive compare, so "int32" and
            // "INT32" both find Int32, and the first hit ends the scan.
            var names = Enum.GetNames(typeof(FieldExtType));
            for (int i = 0; i < names.Length; i++)
            {
                if (string.Compare(type, names[i], true) == 0)
                {
                    index = i;
                    break;
                }
            }

            if (index >= 0)
            {
                // Enum.GetNames and Enum.GetValues list the members in the same order, so the
                // index of the matched name picks its value.
                var values = Enum.GetValues(typeof(FieldExtType));
                return (FieldExtType)values.GetValue(index);
            }

            // The aliases are checked only after no member name matched, so "integer" gives Int32
            // and "largeint" gives Int64.
            if (string.Compare(type, "Integer", true) == 0)
            {
                return FieldExtType.Int32;
            }

            if (string.Compare(type, "Largeint", true) == 0)
            {
                return FieldExtType.Int64;
            }

            // Any other text, such as "money", falls back to String rather than throwing.
            return FieldExtType.String;
        }

        /// <summary>
        /// Uses the same lookup against FieldType, with the same String fallback for null, empty or
        /// unknown names.
        /// </summary>
        public static FieldType StringToFieldType(string type)
        {
            if (string.IsNullOrEmpty(type))
            {
                return FieldType.String;
            }

            int index = -1;
            var names = Enum.GetNames(typeof(FieldType));
            for (int i = 0; i < names.Length; i++)
            {
                if (string.Compare(type, names[i], true) == 0)
                {
                    index = i;
                    break;
                }
            }

            if (index >= 0)
            {
                var values = Enum.GetValues(typeof(FieldType));
                return (FieldType)values.GetValue(index);
            }

            if (string.Compare(type, "Integer", true) == 0)
            {
                return FieldType.Int32;
            }

            if (string.Compare(type, "Boolean", true) == 0)
            {
                return FieldType.Boolean;
            }

            if (string.Compare(type, "Double", true) == 0)
            {
                return FieldType.Double;
            }

            if (string.Compare(type, "Largeint", true) == 0)
            {
                return FieldType.Int64;
            }

            if (string.Compare(type, "Date", true) == 0)
            {
                return FieldType.Date;
            }

            return FieldType.String;
        }
    }
}
