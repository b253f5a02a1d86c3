using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Intuit.LORVIVIO.Common.View
{
    public static class AnimatedPanelHelper
    {
        /// <summary>
        /// Arranges the child in rect, and slides it there from where it showed before over the
        /// duration. A zero duration, or a child not arranged before, moves it at once.
        /// </summary>
        public static void ArrangeChild(Panel panel, UIElement child, Rect rect, TimeSpan duration)
        {
            var transform = child.RenderTransform as TranslateTransform;
            if (transform == null)
            {
                transform = new TranslateTransform();
                child.RenderTransform = transform;
            }

            var fe = child as FrameworkElement;
            var oldSlot = fe == null ? Rect.Empty : LayoutInformation.GetLayoutSlot(fe);
            var wasArranged = !oldSlot.IsEmpty && (oldSlot.Width > 0 || oldSlot.Height > 0);
            // Where the child shows now: its old slot moved by the running animation.
            var fromX = oldSlot.X + transform.X - rect.X;
            var fromY = oldSlot.Y + transform.Y - rect.Y;

            child.Arrange(rect);

            if (duration <= TimeSpan.Zero || !wasArranged)
            {
                transform.BeginAnimation(TranslateTransform.XProperty, null);
                transform.BeginAnimation(TranslateTransform.YProperty, null);
                transform.X = 0;
                transform.Y = 0;
                return;
            }

            transform.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(fromX, 0, duration), HandoffBehavior.SnapshotAndReplace);
            transform.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(fromY, 0, duration), HandoffBehavior.SnapshotAndReplace);
        }
    }
}
