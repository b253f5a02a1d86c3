/*
 * Attaches a popup control and turns its preview mouse-up handling on or off.
 */
namespace QBPOSShell.Utils
{
    using System.Windows;

    internal interface IPopupClosingBehaviour
    {
        void SetPopup(FrameworkElement control);

        void SubscribePreviewMouseUpEvent();
   
        void UnSubscribePreviewMouseUpEvent();
    }
}
