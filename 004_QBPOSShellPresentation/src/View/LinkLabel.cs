/*
 * A templated control whose properties are plain dependency properties without defaults or change
 * callbacks. Drawing the text and choosing between Brush and HoverBrush is left to its theme
 * style. Its only behavior in code is the click: a left-button release runs Command with
 * CommandParameter when the command allows it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace QBPOSShell.Presentation.View
{
    /// <summary>
    /// Text that acts as a link: drawn with Brush, or HoverBrush under the mouse, and a click
    /// executes Command with CommandParameter.
    /// </summary>
    public class LinkLabel : Control
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(LinkLabel));

        public static readonly DependencyProperty TextTrimmingProperty =
            DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(LinkLabel));

        public static readonly DependencyProperty BrushProperty =
            DependencyProperty.Register("Brush", typeof(Brush), typeof(LinkLabel));

        public static readonly DependencyProperty HoverBrushProperty =
            DependencyProperty.Register("HoverBrush", typeof(Brush), typeof(LinkLabel));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(LinkLabel));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(LinkLabel));

        static LinkLabel()
        {
            // Points the control at its own default style, without which nothing would show, since
            // Control has no template of its own.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LinkLabel), new FrameworkPropertyMetadata(typeof(LinkLabel)));
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }

        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        public Brush HoverBrush
        {
            get { return (Brush)GetValue(HoverBrushProperty); }
            set { SetValue(HoverBrushProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // The base handler runs first, whatever the command does.
            base.OnMouseLeftButtonUp(e);
            // With no command, or one that refuses the parameter, the release stays unhandled and
            // keeps bubbling to parent elements.
            if (Command == null || !Command.CanExecute(CommandParameter))
                return;
            Command.Execute(CommandParameter);
            // Marking the event handled stops parents from also reacting to the same click.
            e.Handled = true;
        }
    }
}
