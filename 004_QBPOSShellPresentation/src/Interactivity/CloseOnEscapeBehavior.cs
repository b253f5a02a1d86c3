/*
 * Closes a document view on Escape by running the CancelDocument command of the UserControl's
 * DataContext, which it finds by reflection. The key is ignored when it isn't Escape, when there
 * is no DataContext, or when the control reports through an InEditingMode property that it is
 * editing. The DataContext must expose CancelDocument as a DelegatingCommand. The key is marked
 * handled only when the command can execute.
 */
namespace QBPOSShell.Presentation.Interactivity
{
    using System.Reflection;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Intuit.LORVIVIO.Common;

    using WpfInteractivity = System.Windows.Interactivity;

    public class CloseOnEscapeBehavior : WpfInteractivity.Behavior<UserControl>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.PreviewKeyDown += this.CloseOnEscape;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.PreviewKeyDown -= this.CloseOnEscape;
        }

        private void CloseOnEscape(object sender, KeyEventArgs e)
        {
            var selectInEdit = false;
            if (e.Key != Key.Escape || this.AssociatedObject.DataContext == null)
            {
                return;
            }

            // sender is the UserControl this handler is attached to; a control type without an
            // InEditingMode property counts as not editing.
            var propInfo = sender.GetType().GetProperty("InEditingMode");
            if (propInfo != null)
            {
                //// dirty read on default false
                selectInEdit = (bool)propInfo.GetValue(sender, null);
            }

            if (!selectInEdit)
            {
                var closeCommand = (DelegatingCommand)this.AssociatedObject.DataContext.GetType().GetProperty("CancelDocument")
                            .GetValue(this.AssociatedObject.DataContext, null);
 
                if (closeCommand == null || !closeCommand.CanExecute(null))
                {
                    return;
                }

                e.Handled = true;
                closeCommand.Execute(null);               
            }
        }
    }
}
