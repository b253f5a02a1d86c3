/*
 * Shows a dialog over the window, placed beside a target element, and can disable another element
 * behind it. On Loaded it adds a command handler. When EffectTarget is set, it also disables that
 * element, sends an OverlayDlgMessage with IsShown true and the ShaderOpacity, and takes focus. On
 * Unloaded it removes the handler; if an element was disabled, it re-enables it, sends the
 * matching false message and hands focus back to whatever held it when the dialog was built. Each
 * layout pass runs AlignBorder, which resolves RealTarget and moves the inner dialog element by
 * Placement and the two offsets. Setting DialogContent swaps a UserControl into the content
 * placeholder and caps its size to the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Intuit.LORVIVIO.Common;
using QBPOSShell.Presentation.Interactivity;
using QBPOSShell.Presentation.KeyPad;

namespace QBPOSShell.Presentation.View
{
    /// <summary>
    /// Interaction logic for OverlayDialog.xaml
    /// </summary>
    public partial class OverlayDialog : UserControl
    {
        /// <summary>
        /// Cached result of RealTarget. Once set it is returned as is, so later changes to
        /// PlacementTarget or PlacementMemberName do not move the dialog.
        /// </summary>
        private FrameworkElement _realTarget;
        /// <summary>
        /// The element disabled on Loaded, kept so Unloaded re-enables that same element even if
        /// EffectTarget changes meanwhile. It stays null when EffectTarget was unset, and then
        /// Unloaded only removes the command handler.
        /// </summary>
        private UIElement _gloomed;
        /// <summary>
        /// Focus owner captured in the constructor, before the dialog takes focus, so it can be
        /// given focus again after unload.
        /// </summary>
        private readonly IInputElement _prevFocus;

        public OverlayDialog()
        {
            InitializeComponent();
            // Alignment runs after layout because the target's position and the sizes of both the
            // target and the dialog are only known then.
            LayoutUpdated += OverlayDialogLayoutUpdated;
            Loaded += OverlayDialogLoaded;
            Unloaded += OverlayDialogUnloaded;
            _prevFocus = Keyboard.FocusedElement;
        }

        private void OverlayDialogLoaded(object sender, RoutedEventArgs e)
        {
            // Paired with the removal in Unloaded, so a loaded dialog has one handler listening
            // for executed commands that reach it.
            CommandManager.AddExecutedHandler(this, ShowKeyboard);
            // Without an EffectTarget nothing is disabled, no message is sent and focus is not
            // moved here.
            if (EffectTarget == null) return;
            _gloomed = EffectTarget;
            _gloomed.IsEnabled = false;
            Messenger.SendMessage(new OverlayDlgMessage(true, ShaderOpacity));
            // Focus moves into the dialog, so keyboard input stops going to the element that was
            // just disabled.
            XamlHelper.SetFocus(this);
        }

        private void OverlayDialogUnloaded(object sender, RoutedEventArgs e)
        {
            CommandManager.RemoveExecutedHandler(this, ShowKeyboard);
            if (_gloomed == null) return;
            _gloomed.IsEnabled = true;
            Messenger.SendMessage(new OverlayDlgMessage(false, ShaderOpacity));
            // Focus is restored at Background priority, so the request runs after pending
            // dispatcher work of higher priority, such as the rest of this unload, has been
            // processed.
            if (_prevFocus != null)
                Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    (Action) (() => Keyboard.Focus(_prevFocus)));
        }

   
        /// <summary>
        /// Resolves the element the dialog is placed against: the named logical child of
        /// PlacementTarget if PlacementMemberName is set, else PlacementTarget itself. If the name
        /// is not found it switches Placement to Center and returns PlacementTarget; _realTarget
        /// stays null, so each later read searches again.
        /// </summary>
        public FrameworkElement RealTarget
        {
            get
            {
                if (_realTarget != null) return _realTarget;
                if (PlacementTarget == null) return null;
                if (!string.IsNullOrEmpty(PlacementMemberName))
                {
                    _realTarget = LogicalTreeHelper.FindLogicalNode(PlacementTarget, PlacementMemberName) as FrameworkElement;
                    if (_realTarget != null) return _realTarget;
                    Placement = OverlayDialogPlacementMode.Center;
                    return PlacementTarget;
                }
                _realTarget = PlacementTarget;
                return _realTarget;
            }
        }

        private void OverlayDialogLayoutUpdated(object sender, EventArgs e)
        {
            AlignBorder();
        }

        /// <summary>
        /// Places the inner dialog relative to RealTarget. The target's top-left corner is
        /// translated into this control's coordinates, shifted by Placement, then offset. For
        /// Center, with the target at (100, 50) sized 200 by 80 and the dialog 120 by 40, X is 100
        /// + (200 - 120) / 2 = 140 and Y is 50 + (80 - 40) / 2 = 70.
        /// </summary>
        private void AlignBorder()
        {
            FrameworkElement control = RealTarget;
            // With no PlacementTarget there is nothing to align to, and the dialog keeps its last
            // Canvas position.
            if (control == null) return;
            Point p = control.TranslatePoint(new Point(0, 0), this);

            switch (Placement)
            {
                // TopRight is the default: the dialog's left edge meets the target's right edge
                // and its bottom meets the target's top.
                case OverlayDialogPlacementMode.TopRight:
                    p.X = p.X + control.ActualWidth;
                    p.Y = p.Y - dialog.ActualHeight;
                    break;
                case OverlayDialogPlacementMode.BottomRight:
                    p.X = p.X + control.ActualWidth;
                    p.Y = p.Y + control.ActualHeight;
                    break;
                // BottomLeft: the dialog's right edge meets the target's left edge and its top
                // meets the target's bottom.
                case OverlayDialogPlacementMode.BottomLeft:
                    p.X = p.X - dialog.ActualWidth;
                    p.Y = p.Y + control.ActualHeight;
                    break;
                case OverlayDialogPlacementMode.TopLeft:
                    p.X = p.X - dialog.ActualWidth;
                    p.Y = p.Y - dialog.ActualHeight;
                    break;
                // TopLeftCorner keeps the left edges aligned and only lifts the dialog above the
                // target.
                case OverlayDialogPlacementMode.TopLeftCorner:
                    p.Y = p.Y - dialog.ActualHeight;
                    break;
                // The centered modes split the size difference in half. A dialog larger than its
                // target gets a negative shift and overhangs both sides equally.
                case OverlayDialogPlacementMode.TopCenter:
                    p.X = p.X + (control.ActualWidth - dialog.ActualWidth)/2;
                    p.Y = p.Y - dialog.ActualHeight;
                    break;
                case OverlayDialogPlacementMode.RightCenter:
                    p.X = p.X + control.ActualWidth;
                    p.Y = p.Y + (control.ActualHeight - dialog.ActualHeight)/2;
                    break;
                case OverlayDialogPlacementMode.BottomCenter:
                    p.X = p.X + (control.ActualWidth - dialog.ActualWidth)/2;
                    p.Y = p.Y + control.ActualHeight;
                    break;
                case OverlayDialogPlacementMode.LeftCenter:
                    p.X = p.X - dialog.ActualWidth;
                    p.Y = p.Y + (control.ActualHeight - dialog.ActualHeight)/2;
                    break;
                case OverlayDialogPlacementMode.Center:
                    p.X = p.X + (control.ActualWidth - dialog.ActualWidth)/2;
                    p.Y = p.Y + (control.ActualHeight - dialog.ActualHeight)/2;
                    break;
            }

            // The offsets are added after the placement rule, so they nudge every mode the same
            // way. MaxHeight then becomes the room left below the dialog's top inside this
            // control. With a height of 600 and a top of 70 it is 530. It is clamped at 0, because
            // a top below the bottom edge would otherwise give a negative value, which MaxHeight
            // does not accept.
            dialog.SetValue(Canvas.TopProperty, p.Y + VerticalOffset);
            dialog.SetValue(Canvas.LeftProperty, p.X + HorizontalOffset);
            //Set max height
            dialog.MaxHeight = Math.Max(0, ActualHeight - p.Y - VerticalOffset);
            
        }


        /// <summary>
        /// Show numpad and focus textbox if in the keyboard mode, 
        /// initially set as hidden and activated only if the trigger command is executed from textbox. 
        /// Making focus after that.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowKeyboard(object sender, ExecutedRoutedEventArgs e)
        {
            // Executed events for any command can reach this handler, so every command except
            // RequestKeyboard is ignored.
            if (e.Command != InputScopeBehavior.RequestKeyboard) return;
            // While KeyboardEnabled is false, its default, the number pad is left as it is.
            if (!KeyboardEnabled) return;
            numPad.Visibility = Visibility.Visible;
            // If numPad defines no "Active" state, GoToState changes nothing, but the visibility
            // set above still holds.
            VisualStateManager.GoToState(numPad, "Active", true);
        }


        /// <summary>
        /// Only UserControl values are placed into the dialog; other values are ignored by the
        /// change handler.
        /// </summary>
        public object DialogContent
        {
            get { return GetValue(DialogContentProperty); }
            set { SetValue(DialogContentProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DialogContent.  
        public static readonly DependencyProperty DialogContentProperty =
            DependencyProperty.Register("DialogContent", typeof (object), typeof (OverlayDialog),
                new FrameworkPropertyMetadata(null, OnDialogContentChanged));

        /// <summary>
        /// Puts a new UserControl into the placeholder, sized to the main window at the moment of
        /// the change. Width is capped at the window width minus 10. Height is capped at the window
        /// content's rendered height minus 60 when Borderless, or minus 10 otherwise, never below
        /// 0. With content 700 high, a borderless dialog gets MaxHeight 640 and a bottom margin of
        /// 20 on the border.
        /// </summary>
        private static void OnDialogContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = ((OverlayDialog)d).border;
            var ctrl=e.NewValue as UserControl;
            // Values that are not a UserControl, null included, return here, so the placeholder
            // keeps whatever it already held.
            if (ctrl == null) return;
            
            // These caps are computed once per content change, so later window resizes or changes
            // to Borderless do not redo them.
            ctrl.MaxWidth = Math.Max(0, Application.Current.MainWindow.ActualWidth - 10);
            if(((OverlayDialog)d).Borderless)
            {
                ctrl.MaxHeight = Math.Max(0, ((FrameworkElement)Application.Current.MainWindow.Content).RenderSize.Height - 60);
                ((OverlayDialog)d).border.Margin = new Thickness(0, 0, 0, 20);
            }
            else
            {
                ctrl.MaxHeight = Math.Max(0, ((FrameworkElement)Application.Current.MainWindow.Content).RenderSize.Height - 10);
                ((OverlayDialog)d).border.Margin = new Thickness(0, 0, 0, 0);
            }
            
            // The border copies the content's Background, whatever that value is.
            control.Background = ctrl.Background;
            var placeholder = ((OverlayDialog) d).contentPlaceholder;
            var previous = e.OldValue as UserControl;
            // Only the old value is removed, and only when it was a UserControl, so ordinary swaps
            // leave a single content control in the placeholder.
            if (previous != null) placeholder.Children.Remove(previous);
            // The attached Grid.Row of 1 takes effect when the placeholder is a Grid, putting the
            // content in its second row.
            ctrl.SetValue(Grid.RowProperty, 1);
            placeholder.Children.Add(ctrl);
        }

        /// <summary>
        /// Element the dialog is positioned against; RealTarget may narrow it to a named element in
        /// its logical tree.
        /// </summary>
        public FrameworkElement PlacementTarget
        {
            get { return (FrameworkElement) GetValue(PlacementTargetProperty); }
            set { SetValue(PlacementTargetProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PlacementTarget.  
        public static readonly DependencyProperty PlacementTargetProperty =
            DependencyProperty.Register("PlacementTarget", typeof (FrameworkElement), typeof (OverlayDialog));

        /// <summary>
        /// Name passed to LogicalTreeHelper.FindLogicalNode, starting from PlacementTarget.
        /// </summary>
        public string PlacementMemberName
        {
            get { return (string) GetValue(PlacementMemberNameProperty); }
            set { SetValue(PlacementMemberNameProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PlacementMemberName.  
        public static readonly DependencyProperty PlacementMemberNameProperty =
            DependencyProperty.Register("PlacementMemberName", typeof (string), typeof (OverlayDialog));

        /// <summary>
        /// Read by AlignBorder on every layout pass; defaults to TopRight.
        /// </summary>
        public OverlayDialogPlacementMode Placement
        {
            get { return (OverlayDialogPlacementMode) GetValue(PlacementProperty); }
            set { SetValue(PlacementProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Placement.  
        public static readonly DependencyProperty PlacementProperty =
            DependencyProperty.Register("Placement", typeof (OverlayDialogPlacementMode), typeof (OverlayDialog),
                new FrameworkPropertyMetadata(OverlayDialogPlacementMode.TopRight));

        /// <summary>
        /// Added to the computed left position after the placement rule.
        /// </summary>
        public double HorizontalOffset
        {
            get { return (double) GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        // Using a DependencyProperty as the backing store for HorizontalOffset.  
        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register("HorizontalOffset", typeof (double), typeof (OverlayDialog),
                new FrameworkPropertyMetadata((double) 0));

        /// <summary>
        /// Added to the computed top and subtracted again when MaxHeight is worked out, so a
        /// positive offset leaves less room below.
        /// </summary>
        public double VerticalOffset
        {
            get { return (double) GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        // Using a DependencyProperty as the backing store for VerticalOffset.  
        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.Register("VerticalOffset", typeof (double), typeof (OverlayDialog),
                new FrameworkPropertyMetadata((double) 0));


        /// <summary>
        /// Element disabled while the dialog is loaded. It is read only at Loaded, so a later
        /// change takes effect at the next load.
        /// </summary>
        public UIElement EffectTarget
        {
            get { return (UIElement) GetValue(EffectTargetProperty); }
            set { SetValue(EffectTargetProperty, value); }
        }

        // Using a DependencyProperty as the backing store for EffectTarget.  
        public static readonly DependencyProperty EffectTargetProperty =
            DependencyProperty.Register("EffectTarget", typeof (UIElement), typeof (OverlayDialog));

        public string Title
        {
            get { return (string) GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Title.  
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof (string), typeof (OverlayDialog));

        public bool Borderless
        {
            get { return (bool) GetValue(BorderlessProperty); }
            set { SetValue(BorderlessProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Borderless.  
        public static readonly DependencyProperty BorderlessProperty =
            DependencyProperty.Register("Borderless", typeof (bool), typeof (OverlayDialog),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Gates ShowKeyboard; while false, the number pad is not shown by the keyboard command.
        /// </summary>
        public bool KeyboardEnabled
        {
            get { return (bool) GetValue(KeyboardEnabledProperty); }
            set { SetValue(KeyboardEnabledProperty, value); }
        }

        // Using a DependencyProperty as the backing store for KeyboardEnabled.  
        public static readonly DependencyProperty KeyboardEnabledProperty =
            DependencyProperty.Register("KeyboardEnabled", typeof (bool), typeof (OverlayDialog),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Copied into the OverlayDlgMessage sent on load and the one sent on unload.
        /// </summary>
        public double ShaderOpacity
        {
            get { return (double) GetValue(ShaderOpacityProperty); }
            set { SetValue(ShaderOpacityProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ShaderOpacity.  
        public static readonly DependencyProperty ShaderOpacityProperty =
            DependencyProperty.Register("ShaderOpacity", typeof (double), typeof (OverlayDialog),
                new FrameworkPropertyMetadata(0.0));

        public Brush ShaderBrush
        {
            get { return (Brush) GetValue(ShaderBrushProperty); }
            set { SetValue(ShaderBrushProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ShaderBrush.  
        public static readonly DependencyProperty ShaderBrushProperty =
            DependencyProperty.Register("ShaderBrush", typeof (Brush), typeof (OverlayDialog),
                new FrameworkPropertyMetadata(Brushes.Black));
    }



    /// <summary>
    /// Maps a shader opacity of exactly 0 to a silver drop shadow, and any other value to no
    /// effect. The bound value must be a boxed double.
    /// </summary>
    public class OpacityToEffectConverter : global::System.Windows.Data.IValueConverter
    {
        public object Convert(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
        {
            if ((double)value != 0)
            {
                return null;
            }
            else
            {
                return new System.Windows.Media.Effects.DropShadowEffect() { Color = Colors.Silver };
            }
        }

        public object ConvertBack(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new global::System.NotImplementedException();
        }
    }




    /// <summary>
    /// Carries the overlay's shown state and its opacity. OverlayDialog sends one with IsShown true
    /// on load and one with false on unload, both only when EffectTarget was set.
    /// </summary>
    public class OverlayDlgMessage
    {
        public bool IsShown { get; private set; }
        public double ShaderOpacity { get; private set; }

        public OverlayDlgMessage(bool isShown, double shaderOpacity)
        {
            IsShown = isShown;
            ShaderOpacity = shaderOpacity;
        }
    }
}
