/*
 * A Hyperlink whose click passes its NavigateUri text to Process.Start, letting the operating
 * system open it with its default handler, instead of running the base Hyperlink click behaviour.
 * Any exception, including one from a null NavigateUri, is caught and discarded, so a failed
 * launch gives no feedback. A type-specific default style key lets themes style it separately.
 */
using System.Windows.Documents;
using System.Windows;
using System.Diagnostics;

namespace QBPOSShell.Presentation.Controls  {
    /// <summary>
    /// Enhanced version of the Hyperlink class
    /// </summary>
    public class HyperlinkEx : Hyperlink {
        //###############################################################################
        //## CONSTRUCTOR ################################################################
        //###############################################################################
        static HyperlinkEx() {
            FrameworkContentElement.DefaultStyleKeyProperty.OverrideMetadata( typeof( HyperlinkEx ), new FrameworkPropertyMetadata( typeof( HyperlinkEx ) ) );
        }


        //###############################################################################
        //## PROTECTED METHODS ##########################################################
        //###############################################################################
        protected override void OnClick() {
            try {
                Process.Start(NavigateUri.ToString());
            }
            catch{
              
            }
        }
    }
}
