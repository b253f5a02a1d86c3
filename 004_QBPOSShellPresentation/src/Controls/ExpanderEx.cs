using System.Windows.Controls;
using System.Windows;

namespace QBPOSShell.Presentation.Controls  {
    /// <summary>
    /// Expander allows you to hide items.  This is an extended
    /// version of Expander that allows you specify when
    /// an Expander can be collapsed (hide items)
    /// </summary>
    public class ExpanderEx : Expander {
        //###############################################################################
        //## DEPENDENCY PROPERTIES ######################################################
        //###############################################################################
        /// <summary>
        /// Allows you to mask when the expander can collapsed
        /// </summary>
        public static readonly DependencyProperty IsCollapsableProperty =
                DependencyProperty.Register( "IsCollapsable", typeof( bool ), typeof( ExpanderEx ), new FrameworkPropertyMetadata( true ) );


        //###############################################################################
        //## CONSTRUCTOR ################################################################
        //###############################################################################
        static ExpanderEx() {
            // Makes the control look up a style keyed by ExpanderEx; without a matching style in
            // the theme it has no template.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata( typeof( ExpanderEx ), new FrameworkPropertyMetadata( typeof( ExpanderEx ) ) );
        }


        //###############################################################################
        //## PROPERTIES #################################################################
        //###############################################################################
        public bool IsCollapsable {
            get {
                return (bool)GetValue( IsCollapsableProperty );
            }
            set {
                SetValue( IsCollapsableProperty, value );
            }
        }
    }
}
