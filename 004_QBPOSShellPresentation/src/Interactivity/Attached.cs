/*
 * Defines a bool attached property, IsSet, that defaults to false and inherits down the element
 * tree, so setting it on a container makes its descendants read the same value unless they set
 * their own.
 */
using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.Presentation.Interactivity
{
    public static class Attached
    {
        public static bool GetIsSet(DependencyObject d)
        {
            return (bool)d.GetValue(IsSetProperty);
        }

        public static void SetIsSet(DependencyObject d, bool value)
        {
            d.SetValue(IsSetProperty, value);
        }

        public static readonly DependencyProperty IsSetProperty =
            DependencyProperty.RegisterAttached(
                "IsSet",
                typeof(bool),
                typeof(Attached),
                new FrameworkPropertyMetadata
                {
                    DefaultValue = false,
                    Inherits = true,
                });
    }
}
