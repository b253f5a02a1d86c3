using System.Reactive.Linq;
using System.Windows.Controls;

using System.Windows;
using System.ComponentModel;

namespace Intuit.LORVIVIO.QBPOSInterop.View
{
    /// <summary>
    /// Interaction logic for CustomConfirmationDialog.xaml
    /// </summary>
    public partial class CustomConfirmationDialog : Window
    {
        private UserInputDetails _details;

        public CustomConfirmationDialog(string message, string defaultAnswer = "")
        {
            this.InitializeComponent();
            this._details = new UserInputDetails();
            this._details.ConfirmationMessage = message;
            this._details.Answer = defaultAnswer;
            this.DataContext = this._details;
            Intuit.LORVIVIO.Common.XamlHelper.SetFocus(this.txtAnswer);
        }

        /// <summary>
        /// Setting DialogResult closes a window shown with ShowDialog; the typed text stays
        /// readable from Answer afterwards.
        /// </summary>
        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }


    public class UserInputDetails : INotifyPropertyChanged
    {
        private string _answer;

        private string _confirmationMessage;

        public string Answer
        {
            get { return _answer; }
            set { _answer = value; RaisePropertyChanged("Answer"); }
        }

        public string ConfirmationMessage
        {
            get { return _confirmationMessage; }
            set { _confirmationMessage = value; RaisePropertyChanged("ConfirmationMessage"); }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the property changed.
        /// This function gets invoked when ever a propename property is being changed.
        /// All other classes which binds to this property will be notified that the value of the property is being changed.
        /// </summary>
        /// <param name="name">The name.</param>
        public void RaisePropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
            // Every property change also asks WPF to re-evaluate command CanExecute, so buttons
            // bound to commands follow the answer as it is typed.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
        #endregion INotifyPropertyChanged Members
    }
}
