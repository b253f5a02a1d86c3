/*
 * Exposes a PasswordBox's text as the two-way bindable BindablePassword, because
 * PasswordBox.Password is not a dependency property. Typing in the box copies the password into
 * the property. A value pushed from the bound source never puts its text into the box; it only
 * clears the box or shows a fixed placeholder.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace QBPOSShell.Presentation.Interactivity
{
    public class PasswordBoxBehaviour : Behavior<PasswordBox>
    {
        public static readonly DependencyProperty BindablePasswordProperty =
            DependencyProperty.Register("BindablePassword",
                                        typeof(string),
                                        typeof(PasswordBoxBehaviour),
                                        new FrameworkPropertyMetadata("",
                                                                      FrameworkPropertyMetadataOptions.
                                                                          BindsTwoWayByDefault,
                                                                      VMPasswordChanged));

        /// <summary>
        /// Set on the first PasswordChanged event and never cleared here; after that, values coming
        /// from the source are no longer reflected in the box.
        /// </summary>
        private bool _isDirty = false;

        public string BindablePassword
        {
            get { return (string)GetValue(BindablePasswordProperty); }
            set { SetValue(BindablePasswordProperty, value); }
        }

        private static void VMPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pbb = (PasswordBoxBehaviour)d;

            // This also stops AssociatedObjectPasswordChanged, which sets BindablePassword itself,
            // from having its text replaced by the placeholder.
            if (pbb._isDirty)
                return;

            var passwordBox = pbb.AssociatedObject;
            if (passwordBox == null)
                return;

            // A null or empty value clears the box. Any other value shows the same run of tildes,
            // so neither the content nor the length of the source value appears in the box.
            var pwd = e.NewValue as string;
            if (string.IsNullOrEmpty(pwd))
                passwordBox.Password = null;
            else
                passwordBox.Password = "~~~~~~~~~~~~";
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // This runs before PasswordChanged is hooked: when the box is not empty,
            // VMPasswordChanged fires with _isDirty still false and replaces the box text with the
            // placeholder, and that change does not reach AssociatedObjectPasswordChanged.
            BindablePassword = this.AssociatedObject.Password;
            this.AssociatedObject.PasswordChanged += AssociatedObjectPasswordChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.PasswordChanged -= AssociatedObjectPasswordChanged;
        }

        void AssociatedObjectPasswordChanged(object sender, RoutedEventArgs e)
        {
            _isDirty = true;
            PasswordBox passwordBox = (PasswordBox)sender;
            BindablePassword = passwordBox.Password;
        }
    }
}
