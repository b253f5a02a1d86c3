/*
 * Extends ContextMenu with three bindable dependency properties: a caption string, a background
 * brush for the caption and a foreground brush for its text. The class draws nothing itself. The
 * values show only where a style or template for the menu binds to them, and, being dependency
 * properties, they can be set from styles, bindings or resources.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace QBPOSShell.Presentation.Controls  {
    /// <summary>
    /// This class allows for the ContextMenu caption to be color-coded.
    /// </summary>
    public class ColorCodedContextMenu : ContextMenu  {
        //###############################################################################
        //## DEPENDENCY PROPERTIES ######################################################
        //###############################################################################

        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register( "Caption", typeof( string ), typeof( ColorCodedContextMenu ) );
        /// <summary>
        /// Caption has no default and stays null until set. The two brushes default to the system
        /// menu-bar and menu-text brushes, so an unstyled caption looks like a normal menu bar.
        /// </summary>
        public static readonly DependencyProperty CaptionBackgroundProperty = DependencyProperty.Register( "CaptionBackground", typeof( Brush ), typeof( ColorCodedContextMenu ), new FrameworkPropertyMetadata( SystemColors.MenuBarBrush ) );
        public static readonly DependencyProperty CaptionBrushProperty = DependencyProperty.Register( "CaptionBrush", typeof( Brush ), typeof( ColorCodedContextMenu ), new FrameworkPropertyMetadata( System.Windows.SystemColors.MenuTextBrush ) );


        //###############################################################################
        //## PROPERTIES #################################################################
        //###############################################################################
        public string Caption {
            get {
                return (string)GetValue( CaptionProperty );
            }
            set {
                SetValue( CaptionProperty, value );
            }
        }

        public Brush CaptionBackground {
            get {
                return (Brush)GetValue( CaptionBackgroundProperty );
            }
            set {
                SetValue( CaptionBackgroundProperty, value );
            }
        }

        public Brush CaptionBrush {
            get {
                return (Brush)GetValue( CaptionBrushProperty );
            }
            set {
                SetValue( CaptionBrushProperty, value );
            }
        }
    }
}
