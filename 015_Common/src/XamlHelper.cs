using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace Intuit.LORVIVIO.Common
{
    public static class XamlHelper
    {
        /// <summary>
        /// Gives the element logical and keyboard focus; a TextBox also gets its text selected
        /// unless selectAll is false.
        /// </summary>
        public static void SetFocus(this UIElement el, bool selectAll = true)
        {
            if (el == null)
                return;
            el.Focus();
            Keyboard.Focus(el);
            var tb = el as TextBox;
            if (tb != null && selectAll)
                tb.SelectAll();
        }

        /// <summary>
        /// Sets the focus once the dispatcher has nothing more urgent to do, so the element has
        /// been laid out by then.
        /// </summary>
        public static void BackgroundFocus(UIElement el)
        {
            el.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => SetFocus(el)));
        }

        /// <summary>
        /// The first visual descendant of the type, depth first; null when there is none.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var found = child as T ?? FindChild<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// The element itself or its nearest ancestor of the type; null when there is none.
        /// </summary>
        public static T ParentOfType<T>(this DependencyObject el) where T : DependencyObject
        {
            return (T)ParentOfType(el, typeof(T));
        }

        public static DependencyObject ParentOfType(this DependencyObject el, Type type)
        {
            while (el != null && !type.IsInstanceOfType(el))
                el = GetParent(el);
            return el;
        }

        /// <summary>
        /// The element itself or its nearest ancestor of the type with the given name.
        /// </summary>
        public static T FindAncestorElementByName<T>(DependencyObject el, string name) where T : FrameworkElement
        {
            while (el != null)
            {
                var fe = el as T;
                if (fe != null && fe.Name == name)
                    return fe;
                el = GetParent(el);
            }
            return null;
        }

        /// <summary>
        /// Reads a XAML resource of the application (a relative pack URI), lets textMapper
        /// rewrite its text, and parses the result.
        /// </summary>
        public static object LoadXamlFromResource(this string packUri, Func<string, string> textMapper)
        {
            var text = packUri.LoadStringFromResource();
            return XamlReader.Parse(textMapper == null ? text : textMapper(text));
        }

        /// <summary>
        /// The text of a resource of the application; backslashes in the path are taken as
        /// slashes.
        /// </summary>
        public static string LoadStringFromResource(this string uri)
        {
            var info = Application.GetResourceStream(new Uri(uri.Replace('\\', '/'), UriKind.Relative));
            if (info == null)
                throw new FileNotFoundException("Resource not found", uri);
            using (var reader = new StreamReader(info.Stream))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// The visual parent, or the logical one for elements outside the visual tree (content
        /// elements, popups).
        /// </summary>
        private static DependencyObject GetParent(DependencyObject el)
        {
            var parent = el is Visual || el is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(el) : null;
            return parent ?? LogicalTreeHelper.GetParent(el);
        }
    }
}
