/*
 * Extension helpers that read typed values from LINQ to XML nodes, returning a fixed default when
 * the node is absent. The defaults are an empty string, -1 for attribute ints, false, 0 or
 * DateTime.MinValue. Date readers and the path-based double use TryParse and fall back to the
 * default on bad text. The other numeric and bool readers use Parse and throw on malformed
 * content. The sync code relies on these defaults, for example a missing marker attribute reading
 * as MinValue.
 */
using System;
using System.Xml.Linq;

namespace Intuit.LORVIVIO.QBOEConnector
{
    public static class XDomHelper
    {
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
        /// -1 rather than 0 marks a missing attribute, so a stored -1 cannot be told apart from
        /// absence.
        /// </summary>
        public static int AttributeInt(this XElement el, XName attributeName)
        {
            var attribute = el.Attribute(attributeName);

            return attribute == null
                       ? -1
                       : int.Parse(attribute.Value);
        }

        /// <summary>
        /// A missing attribute gives false; text other than true or false, case-insensitively,
        /// throws FormatException.
        /// </summary>
        public static bool AttributeBool(this XElement el, XName attributeName)
        {
            var attribute = el.Attribute(attributeName);

            return attribute != null && bool.Parse(attribute.Value);
        }

        public static DateTime AttributeDate(this XElement el, XName attributeName)
        {
            var attribute = el.Attribute(attributeName);

            DateTime ret;
            if (attribute == null)
                return DateTime.MinValue;
			return DateTime.TryParse(attribute.Value, out ret) ? ret : DateTime.MinValue;
        }

        public static bool ElementBool(this XElement el, XName elementName)
        {
            var element = el.Element(elementName);

            return element != null && bool.Parse(element.Value);
        }

        public static long ElementLong(this XElement el, XName elementName)
        {
            var element = el.Element(elementName);

            return element == null
                       ? 0
                       : long.Parse(element.Value);
        }

        public static uint ElementUint(this XElement el, XName elementName)
        {
            var element = el.Element(elementName);

            return element == null
                       ? 0
                       : uint.Parse(element.Value);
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
        /// Follows the names as a path of child elements, so ("a", "b") reads the b child of the a
        /// child. It returns an empty string as soon as a step is missing, and with no names it
        /// returns the element's own value.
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

        /// <summary>
        /// A missing element and a missing attribute both give an empty string.
        /// </summary>
        public static string ElementAttributeString(this XElement e1, string elementName, string attributeName)
        {
            var el = e1.Element(elementName);

            if (el == null)
                return "";
            return el.AttributeString(attributeName);
        }

        /// <summary>
        /// A missing path and unparseable text both give 0.
        /// </summary>
        public static double ElementsDouble(this XElement el, params XName[] elementNames)
        {
            double value;
            return double.TryParse(ElementsString(el,elementNames), out value) ? value : 0;
        }

        public static DateTime ElementsDate(this XElement el, params XName[] elementNames)
        {
            DateTime value;
            return DateTime.TryParse(ElementsString(el,elementNames), out value) ? value : DateTime.MinValue;
        }

        /// <summary>
        /// Normalizes date text by parsing it and reformatting it with DateTime.ToString under the
        /// current culture. Text that does not parse is returned unchanged.
        /// </summary>
        public static string DateString(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return "";

            DateTime date;
            return DateTime.TryParse(s, out date)
                       ? date.ToString()
                       : s;
        }

        /// <summary>
        /// Returns the new child rather than the target, so callers can go on filling the child.
        /// </summary>
        public static XElement AddElement(this XElement target, XName elementName)
        {
            var el = new XElement(elementName);
            target.Add(el);
            return el;
        }
    }
}
