/*
 * Code-behind for a side panel of buttons that is either shown at PanelWidth or collapsed to zero
 * width, following an IsSideButtonsCollapsed property read by reflection from the current
 * DataContext. A DataContext change only records the state and the minimum width, and Loaded
 * applies the visible layout. Later PropertyChanged notifications for that property apply the
 * layout at once. A listener on the scroll viewer's computed vertical scrollbar visibility keeps a
 * padding in step with the scrollbar; it is added in the constructor and removed on Unloaded.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace QBPOSShell.View.HomePage
{
	public partial class SideButtons
	{
		public SideButtons()
		{
			InitializeComponent();
			DataContextChanged += SideButtonsDataContextChanged;
			Loaded += SideButtonsLoaded;
			Unloaded += SideButtonsUnloaded;
			DependencyPropertyDescriptor.FromProperty(ScrollViewer.ComputedVerticalScrollBarVisibilityProperty, typeof(ScrollViewer)).AddValueChanged(scroll, VerticalScrollBarIsChanged);
		}

		public void PanelWidthChanged()
		{
			// While the collapsed layout is shown, the panel keeps width 0. The new PanelWidth is
			// applied by the next Expand.
			if (collapsedLayout.Visibility == Visibility.Visible)
			{
				return;
			}

			layout.Width = PanelWidth;
		}

		private void CheckPadding()
		{
			// There is no padding when the vertical scrollbar is visible, and otherwise it is a
			// tenth of the panel width. With the default PanelWidth of 200, the padding is 20.
			padding.Width = scroll.ComputedVerticalScrollBarVisibility == Visibility.Visible ? 0 : PanelWidth * 0.1;
		}

		private void VerticalScrollBarIsChanged(object sender, EventArgs e)
		{
			// The check is queued on the dispatcher at Send priority rather than run inside the
			// change notification.
			Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)CheckPadding);
		}

		private void SideButtonsLoaded(object sender, RoutedEventArgs e)
		{
			if (_isCollapsed)
			{
				Collapse();
			}
			else
			{
				Expand();
			}
			sideButtons.IsEnabled = !_isCollapsed;
		}

		private void SideButtonsUnloaded(object sender, RoutedEventArgs e)
		{
            DependencyPropertyDescriptor.FromProperty(ScrollViewer.ComputedVerticalScrollBarVisibilityProperty, typeof(ScrollViewer)).RemoveValueChanged(scroll, VerticalScrollBarIsChanged);
		}

		private void SideButtonsDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var oldContext = e.OldValue as INotifyPropertyChanged;
			if (oldContext != null)
			{
				oldContext.PropertyChanged -= SideButtonsPropertyChanged;
			}
			if (DataContext == null)
			{
				return;
			}
			// Passing false only stores the state and MinWidth without touching visibility. The
			// cast below throws if the new DataContext does not implement INotifyPropertyChanged.
			CheckCollapsed(false);
			((INotifyPropertyChanged)DataContext).PropertyChanged += SideButtonsPropertyChanged;
		}

		private void SideButtonsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!e.PropertyName.Equals("IsSideButtonsCollapsed"))
			{
				return;
			}

			CheckCollapsed(true);
		}

		private void CheckCollapsed(bool storyboard)
		{
			// A missing property or a non-bool value leaves the current state unchanged.
			PropertyInfo pi = DataContext.GetType().GetProperty("IsSideButtonsCollapsed");
			if (pi == null)
			{
				return;
			}

			object value = pi.GetValue(DataContext, null);
			if (!(value is bool))
			{
				return;
			}

			if ((bool)value)
			{
				layout.MinWidth = 0;
				_isCollapsed = true;
				if (storyboard)
				{
					Collapse();
				}
				else
				{
					_isCollapsed = true;
				}
			}
			else
			{
				// The expanded panel cannot shrink below 225. The collapsed case drops the minimum
				// to 0 so that width 0 can take effect.
				layout.MinWidth = 225;
				_isCollapsed = false;
				if (storyboard)
				{
					Expand();
				}
				else
				{
					_isCollapsed = false;
				}
			}
		}

		private void Collapse()
		{
			// Applies the collapsed end state directly: width 0, the collapse button and customize
			// area hidden, and the buttons disabled.
			CollapseStoryboardCompleted();
			collapsedLayout.Visibility = Visibility.Visible;
			homeAndWindows.Visibility = Visibility.Collapsed;
		}

		private void Expand()
		{
			customizeArea.Visibility = Visibility.Visible;
			collapseButton.Visibility = Visibility.Visible;
			sideButtons.IsEnabled = true;
			layout.Width = PanelWidth;
			homeAndWindows.Visibility = Visibility.Visible;
			collapsedLayout.Visibility = Visibility.Collapsed;
			// Rechecks the padding because the width it depends on was just restored.
			Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)CheckPadding);
		}

		private void CollapseStoryboardCompleted()
		{
			layout.Width = 0;
			collapseButton.Visibility = Visibility.Collapsed;
			customizeArea.Visibility = Visibility.Collapsed;
			sideButtons.IsEnabled = false;
		}

        #region Dependency Properties

		public static readonly DependencyProperty PanelWidthProperty = DependencyProperty.Register("PanelWidth", typeof(Double), typeof(SideButtons), new FrameworkPropertyMetadata(200.0, new PropertyChangedCallback(PanelWidthChanged)));

		public double PanelWidth
		{
			get
			{
				return (double)this.GetValue(PanelWidthProperty);
			}
			set
			{
				this.SetValue(PanelWidthProperty, value);
			}
		}

		private static void PanelWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
            ((SideButtons)d).PanelWidthChanged();
		}

		/// <summary>
		/// No default is given, so the value starts at the double default. The callback first runs
		/// on a change and then copies the value into homeAndWindows.Height.
		/// </summary>
		public static readonly DependencyProperty HomeButtonHeightProperty = DependencyProperty.Register("HomeButtonHeight", typeof(Double), typeof(SideButtons), new FrameworkPropertyMetadata(HomeButtonHeightChanged));

		private static void HomeButtonHeightChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			var owner = dependencyObject as SideButtons;
			if (owner != null)
			{
				owner.homeAndWindows.Height = (double)dependencyPropertyChangedEventArgs.NewValue;
			}
		}

		public double HomeButtonHeight
		{
			get
			{
                return (double)this.GetValue(HomeButtonHeightProperty);
			}
			set
			{
                this.SetValue(HomeButtonHeightProperty, value);
			}
		}

		public static readonly DependencyProperty GotoHomeCommandProperty = DependencyProperty.Register("GotoHomeCommand", typeof(ICommand), typeof(SideButtons), new FrameworkPropertyMetadata());

		public ICommand GotoHomeCommand
		{
			get
			{
                return (ICommand)this.GetValue(GotoHomeCommandProperty);
			}
			set
			{
                this.SetValue(GotoHomeCommandProperty, value);
			}
		}

		#endregion Dependency Properties

		private bool _isCollapsed;
	}
}
