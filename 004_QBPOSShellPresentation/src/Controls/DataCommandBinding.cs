/*
 * A CommandBinding whose target command is found at run time by evaluating a Binding against the
 * data context of the element the command was raised on. On each CanExecute or Executed,
 * CheckSender attaches to that element and subscribes to its DataContextChanged. It then places a
 * copy of the Binding, with the data context as Source, on a private BoundCommand dependency
 * object, and the resolved ICommand receives the call. When a different element raises the
 * command, the old element is released and the binding rebuilt. With no Binding or no resolved
 * command, CanExecute reports false and Executed does nothing.
 */
using System.Windows.Input;
using System.Windows.Data;
using System.Windows;

namespace QBPOSShell.Presentation.Controls  {
    /// <summary>
    /// DataCommandBinding allows you to use a Binding object to determine
    /// which commmand to execute.
    /// 
    /// Note that DataContext must be available integraring the 
    /// data context tree (when Commands are executed)
    /// </summary>
    public sealed class DataCommandBinding : CommandBinding  {
        //###############################################################################
        //## PRIVATE FIELDS #############################################################
        //###############################################################################
        private FrameworkElement _uiElement;
        /// <summary>
        /// The data context the current copied binding was built for. Comparing against it avoids
        /// rebuilding when the same context arrives again.
        /// </summary>
        private object _data;
        /// <summary>
        /// BoundCommand exists only so a Binding can target its Command property, turning the
        /// Binding's result into an ICommand.
        /// </summary>
        BoundCommand _command;


        //###############################################################################
        //## CONSTRUCTOR ################################################################
        //###############################################################################
        public DataCommandBinding() {
            _command = new BoundCommand();
            // Both routed handlers funnel through CheckSender first, so whichever event arrives
            // first does the attaching.
            CanExecute += new CanExecuteRoutedEventHandler( CommandDataBinding_CanExecute );
            Executed += new ExecutedRoutedEventHandler( CommandDataBinding_Executed );
        }


        //###############################################################################
        //## PRIVATE METHODS ############################################################
        //###############################################################################
        private void CheckSender( FrameworkElement sender ) {
            // A sender that is not a FrameworkElement changes nothing. The previous attachment, if
            // any, stays in use.
            if( sender == null )
                return;

            // A command raised on a different element tears down the old attachment: its binding
            // is cleared and the DataContextChanged subscription is removed, so the new element's
            // context is used.
            if( _uiElement != null && sender != _uiElement ) {
                BindingOperations.ClearBinding( _command, BoundCommand.CommandProperty );
                if( Binding != null ) {
                    // Forgetting the old context forces AttachToSource to rebuild, even when the
                    // new element shares the same data context object.
                    _data = null;
                }
                _uiElement.DataContextChanged -= new DependencyPropertyChangedEventHandler( Element_DataContextChanged );
                _uiElement = null;
            }

            // Attaches only when a Binding is set. The cast cannot fail here because the sender
            // was already checked as a non-null FrameworkElement.
            if( _uiElement == null && Binding != null ) {
                _uiElement = sender as FrameworkElement;
                _uiElement.DataContextChanged += new DependencyPropertyChangedEventHandler( Element_DataContextChanged );
                AttachToSource( _uiElement.DataContext );
            }
        }

        private void AttachToSource( object dataContext ) {
            // A null context is ignored and the previously resolved command stays bound. A context
            // identical to the current one skips the rebuild.
            if( ( dataContext != null ) && ( _data != dataContext ) ) {
                _data = dataContext;
                BindingOperations.ClearBinding( _command, BoundCommand.CommandProperty );
                // A copy of the Binding gets the new Source, so the shared Binding object is left as is.
                BindingOperations.SetBinding( _command, BoundCommand.CommandProperty, CopyBinding( _data ) );
            }
        }

        private Binding CopyBinding( object source ) {
            Binding copy = new Binding();
            // Only the listed settings are carried over. Any other Binding settings keep their
            // defaults on the copy.
            copy.Path = Binding.Path;
            copy.XPath = Binding.XPath;
            copy.Mode = Binding.Mode;
            copy.Converter = Binding.Converter;
            copy.ConverterParameter = Binding.ConverterParameter;
            copy.ConverterCulture = Binding.ConverterCulture;
            copy.FallbackValue = Binding.FallbackValue;
            copy.TargetNullValue = Binding.TargetNullValue;
            copy.Source = source;
            return copy;
        }

      void Element_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e){
        // Rebinds to the element's new data context as soon as it changes, so the next CanExecute
        // query sees the new command.
        AttachToSource(e.NewValue);
      }

        private void CommandDataBinding_Executed( object sender, ExecutedRoutedEventArgs e ) {
            CheckSender( sender as FrameworkElement );
            if( e != null )
                _command.Execute( e.Parameter );
        }

        private void CommandDataBinding_CanExecute( object sender, CanExecuteRoutedEventArgs e ) {
            CheckSender( sender as FrameworkElement );
            if( e != null )
                e.CanExecute = _command.CanExecute( e.Parameter );
        }


        //###############################################################################
        //## PUBLIC PROPERTIES ##########################################################
        //###############################################################################
        public Binding Binding { get; set; }


        //###############################################################################
        //## PRIVATE CLASS ##############################################################
        //###############################################################################
        private class BoundCommand : DependencyObject {
            //###############################################################################
            //## DEPENDENCY PROPERTIES ######################################################
            //###############################################################################
            public static readonly DependencyProperty CommandProperty =
                DependencyProperty.Register( "Command", typeof( ICommand ), typeof( BoundCommand ),
                    new FrameworkPropertyMetadata( null, new PropertyChangedCallback( OnCommandChanged ) ) );


            //###############################################################################
            //## PROPERTIES #################################################################
            //###############################################################################
            public ICommand Command {
                get {
                    return (ICommand)GetValue( CommandProperty );
                }
                set {
                    SetValue( CommandProperty, value );
                }
            }


            //###############################################################################
            //## PRIVATE METHODS ############################################################
            //###############################################################################
            private static void OnCommandChanged( DependencyObject d, DependencyPropertyChangedEventArgs e ) { }

            /// <summary>
            /// Does nothing when the binding has not resolved to a command.
            /// </summary>
            public void Execute( object parameter ) {
                ICommand command = Command;
                if( command != null ) {
                    command.Execute( parameter );
                }
            }

            /// <summary>
            /// Returns false while no command is resolved, so controls using this binding appear
            /// disabled until a data context supplies one.
            /// </summary>
            public bool CanExecute( object parameter ) {
                ICommand command = Command;
                if( command != null ) {
                    return ( command.CanExecute( parameter ) );
                }
                return false;
            }
        }
    }
}
