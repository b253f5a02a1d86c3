using System;
using System.Xml.Linq;

namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// XElement read extensions, from the QBOE connector's XDomHelper (which keeps its own copy),
    /// with the readers the cloud sync models need.
    /// </summary>
    public static class XdomHelper
    {
        /// <summary>
        /// A missing element reads as an empty string, so callers need no null check.
        /// </summary>
        public static string ElementString(this XElement el, XName elementName)
        {
            var element = el.Element(elementName);

            return element == null
                ? ""
                : element.Value;
        }

        public static string AttributeString(this XElement el, XName attributeName)
        {
            var attribute = el.Attribute(attributeName);

            return attribute == null
                       ? ""
                       : attribute.Value;
        }

        /// <summary>
        /// -1 marks a missing attribute. A present but non-numeric value throws FormatException.
        /// </summary>
        public static int AttributeInt(this XElement el, XName attributeName)
        {
            var attribute = el.Attribute(attributeName);

            return attribute == null
                       ? -1
                       : int.Parse(attribute.Value);
        }

        /// <summary>
        /// A missing attribute reads as 0, like ElementDouble.
        /// </summary>
        public static double AttributeDouble(this XElement el, XName attributeName)
        {
            var attribute = el.Attribute(attributeName);

            return attribute == null
                       ? 0
                       : double.Parse(attribute.Value);
        }

        /// <summary>
        /// A missing attribute means false. Text other than true or false, in any case, throws
        /// FormatException.
        /// </summary>
        public static bool AttributeBool(this XElement el, XName attributeName)
        {
            var attribute = el.Attribute(attributeName);

            return attribute != null && bool.Parse(attribute.Value);
        }

        public static bool ElementBool(this XElement el, XName elementName)
        {
            var element = el.Element(elementName);

            return element != null && bool.Parse(element.Value);
        }

        /// <summary>
        /// A missing element reads as 0, but unparsable text throws, unlike the date readers, which
        /// fall back to MinValue.
        /// </summary>
        public static long ElementLong(this XElement el, XName elementName)
        {
            var element = el.Element(elementName);

            return element == null
                       ? 0
                       : long.Parse(element.Value);
        }

        public static int ElementInt(this XElement el, XName elementName)
        {
            var element = el.Element(elementName);

            return element == null
                       ? 0
                       : int.Parse(element.Value);
        }

        public static DateTime ElementDate(this XElement el, XName elementName)
        {
            var element = el.Element(elementName);

            DateTime ret;
            if (element == null)
                return DateTime.MinValue;
			return DateTime.TryParse(element.Value, out ret) ? ret : DateTime.MinValue;
        }

        public static double ElementDouble(this XElement el, XName elementName)
        {
            var element = el.Element(elementName);

            return element == null
                       ? 0
                       : double.Parse(element.Value);
        }

        /// <summary>
        /// Walks a path of child names, so ("a", "b") reads &lt;a&gt;&lt;b&gt;. Any missing step
        /// gives an empty string.
        /// </summary>
        public static string ElementsString(this XElement el, params XName[] elementNames)
        {
            var element = el;

            foreach (var elementName in elementNames)
            {
                element = element.Element(elementName);

                if (element == null)
                    return "";
            }

            return element == null
                ? ""
                : element.Value;
        }

        public static string ElementAttributeString(this XElement e1, string elementName, string attributeName)
        {
            var el = e1.Element(elementName);

            if (el == null)
                return "";
            return el.AttributeString(attributeName);
        }

        /// <summary>
        /// The cloud id of a record. The point-of-sale system writes an empty element (or 0) for a
        /// record that has none yet; both read as null, so the id is left out when sent.
        /// </summary>
        public static ulong? ElementId(this XElement el, XName elementName)
        {
            var value = el.ElementStringCloud(elementName);
            if (value == null)
                return null;
            var id = ulong.Parse(value);
            return id == 0 ? (ulong?)null : id;
        }

        /// <summary>
        /// A missing or empty sync token reads as null.
        /// </summary>
        public static uint? ElementSyncToken(this XElement el, XName elementName)
        {
            var value = el.ElementStringCloud(elementName);
            return value == null ? (uint?)null : uint.Parse(value);
        }

        /// <summary>
        /// A missing or empty element reads as 0.
        /// </summary>
        public static ulong ElementULong(this XElement el, XName elementName)
        {
            var value = el.ElementStringCloud(elementName);
            return value == null ? 0 : ulong.Parse(value);
        }

        /// <summary>
        /// Like ElementString, but a missing or empty element reads as null, which the cloud
        /// serializer leaves out.
        /// </summary>
        public static string ElementStringCloud(this XElement el, XName elementName)
        {
            var element = el.Element(elementName);

            return element == null || element.Value.Length == 0
                ? null
                : element.Value;
        }
    }
}
