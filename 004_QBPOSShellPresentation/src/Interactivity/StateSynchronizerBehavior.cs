/*
 * Drives the visual states of an enclosing control in two ways. StateSynchronizerBehavior mirrors
 * one VisualStateGroup declared on its element into the two-way VisualState property and back: a
 * group transition writes the new state name into the property, and a value set on the property is
 * applied with VisualStateManager.GoToState on the element's parent Control. ToggleStateAction,
 * run as a trigger action, switches the nearest UserControl between FirstState and SecondState,
 * based on which of the two was entered last.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace QBPOSShell.Presentation.Interactivity
{
    public class StateSynchronizerBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty VisualStateProperty =
            DependencyProperty.Register("VisualState",
                                        typeof(string),
                                        typeof(StateSynchronizerBehavior),
                                        new FrameworkPropertyMetadata("",
                                                                      FrameworkPropertyMetadataOptions.
                                                                          BindsTwoWayByDefault,
                                                                      VisualStateChanged));

        public static readonly DependencyProperty GroupNameProperty =
            DependencyProperty.Register("GroupName",
                                        typeof(string),
                                        typeof(StateSynchronizerBehavior));

        /// <summary>
        /// The element's logical parent; GoToState is called on it, and it is null until Loaded.
        /// </summary>
        private Control _root;
        private VisualStateGroup _myGroup;
        /// <summary>
        /// Guards the round trip: while a group change is writing VisualState, VisualStateChanged
        /// must not call GoToState again.
        /// </summary>
        private bool _isChangingState;
        /// <summary>
        /// State requested before Loaded, applied once _root is known.
        /// </summary>
        private string _proposedState;

        public string VisualState
        {
            get { return (string)GetValue(VisualStateProperty); }
            set { SetValue(VisualStateProperty, value); }
        }

        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObject_Loaded;
            AssociatedObject.Unloaded += AssociatedObject_Unloaded;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            AssociatedObject.Unloaded -= AssociatedObject_Unloaded;
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            var associatedObject = AssociatedObject;
            // The parent must be a Control, or this cast throws.
            _root = (Control)associatedObject.Parent;
            var groups = VisualStateManager.GetVisualStateGroups(associatedObject);
            // With no groups nothing is hooked, so the property does not follow state changes and
            // any pending _proposedState is not applied.
            if (groups.Count == 0)
                return;

            // GroupName is matched ignoring case, so 'layout' selects a group named 'Layout'; when
            // GroupName is empty or matches no group, the first group is used.
            if (!String.IsNullOrEmpty(GroupName))
                _myGroup = groups.Cast<VisualStateGroup>()
                    .Where(g => g.Name.Equals(GroupName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

            if (_myGroup == null)
                _myGroup = (VisualStateGroup)groups[0];

            _myGroup.CurrentStateChanging += MyGroupCurrentStateChanging;
            // A state requested before loading is applied now, with transitions, and then
            // discarded.
            if (!String.IsNullOrEmpty(_proposedState))
            {
                VisualStateManager.GoToState(_root, _proposedState, true);
                _proposedState = null;
            }
        }

        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_myGroup == null)
                return;
            _myGroup.CurrentStateChanging -= MyGroupCurrentStateChanging;
        }

        private void MyGroupCurrentStateChanging(object sender, VisualStateChangedEventArgs e)
        {
            // try/finally resets the guard even if the setter or a binding throws.
            _isChangingState = true;
            try
            {
                VisualState = e.NewState.Name;
            }
            finally
            {
                _isChangingState = false;
            }
        }

        private static void VisualStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null VisualState is ignored.
            if (e.NewValue == null)
                return;

            var ssb = (StateSynchronizerBehavior)d;
            if (ssb._isChangingState)
                return;

            // Before Loaded there is no target control, so only the latest requested state is
            // kept: setting 'A' and then 'B' before load applies only 'B'.
            if (ssb._root == null)
            {
                ssb._proposedState = (string)e.NewValue;
                return;
            }

            // Always uses transitions; the boolean result of GoToState is not checked, so an
            // unknown state name changes nothing.
            VisualStateManager.GoToState(ssb._root, (string)e.NewValue, true);
        }
    }

    public class ToggleStateAction : TriggerAction<FrameworkElement>
    {
        public static readonly DependencyProperty UseTransitionProperty =
            DependencyProperty.Register("UseTransition", typeof(bool), typeof(ToggleStateAction), new UIPropertyMetadata(true));

        public static readonly DependencyProperty FirstStateProperty =
            DependencyProperty.Register("FirstState", typeof(string), typeof(ToggleStateAction), new UIPropertyMetadata(""));

        public static readonly DependencyProperty SecondStateProperty =
            DependencyProperty.Register("SecondState", typeof(string), typeof(ToggleStateAction), new UIPropertyMetadata(""));

        /// <summary>
        /// Nearest UserControl ancestor in the logical tree; GoToState targets it.
        /// </summary>
        private UserControl _root;
        /// <summary>
        /// The UserControl's Content, whose VisualStateGroups are watched; the cast requires
        /// Content to be a FrameworkElement.
        /// </summary>
        private FrameworkElement _grid;
        /// <summary>
        /// The last entered state whose name matches FirstState or SecondState; states with other
        /// names leave it unchanged.
        /// </summary>
        private VisualState _currentState;

        public bool UseTransition
        {
            get { return (bool)GetValue(UseTransitionProperty); }
            set { SetValue(UseTransitionProperty, value); }
        }

        public string FirstState
        {
            get { return (string)GetValue(FirstStateProperty); }
            set { SetValue(FirstStateProperty, value); }
        }

        public string SecondState
        {
            get { return (string)GetValue(SecondStateProperty); }
            set { SetValue(SecondStateProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            DependencyObject myParent = AssociatedObject;
            // Walks up the logical parents, starting from the associated element's parent, and
            // stops at the first UserControl.
            while (myParent != null)
            {
                myParent = LogicalTreeHelper.GetParent(myParent);
                if (myParent is UserControl)
                {
                    _root = (UserControl)myParent;
                    _grid = (FrameworkElement)_root.Content;
                    break;
                }
            }

            // Without a UserControl ancestor nothing is subscribed, and Invoke does nothing.
            if (_root == null)
                return;
            // Every group is subscribed, so a matching state from any group updates _currentState.
            foreach (VisualStateGroup group in VisualStateManager.GetVisualStateGroups(_grid))
                group.CurrentStateChanged += GroupCurrentStateChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (_grid == null)
                return;
            foreach (VisualStateGroup group in VisualStateManager.GetVisualStateGroups(_grid))
                group.CurrentStateChanged -= GroupCurrentStateChanged;
        }

        private void GroupCurrentStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            // Names are compared ignoring case.
            if (e.NewState.Name.Equals(FirstState, StringComparison.OrdinalIgnoreCase) ||
                e.NewState.Name.Equals(SecondState, StringComparison.OrdinalIgnoreCase))
                _currentState = e.NewState;
        }

        protected override void Invoke(object parameter)
        {
            if (_root == null)
                return;
            // From no known state, or from SecondState, the action goes to FirstState; from
            // FirstState it goes to SecondState. Starting fresh, the first Invoke goes to
            // FirstState, and the next goes to SecondState only if that change raised
            // CurrentStateChanged.
            if (_currentState == null || _currentState.Name.Equals(SecondState, StringComparison.OrdinalIgnoreCase))
                VisualStateManager.GoToState(_root, FirstState, UseTransition);
            else if (_currentState.Name.Equals(FirstState, StringComparison.OrdinalIgnoreCase))
                VisualStateManager.GoToState(_root, SecondState, UseTransition);
        }
    }
}
