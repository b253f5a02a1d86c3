using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace QBPOSShell.ViewModel
{
	/// <summary>
	/// Suppresses Return in a card entry box and removes carriage returns that arrive as text, such
	/// as from a card reader.
	/// </summary>
	public class CardSwipeControlCRRemoveAndNavigateBehavior : Behavior<TextBox>
	{
		bool _changing;

		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown;
			AssociatedObject.TextChanged += AssociatedObject_TextChanged;
			_changing = false;
		}
		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;
			AssociatedObject.TextChanged -= AssociatedObject_TextChanged;
		}

		public bool MoveFocus { get; set; }

		void AssociatedObject_PreviewKeyDown( object sender, KeyEventArgs e )
		{
			// Both operands test Key.Return, so only Return is intercepted.
			if( e.Key != Key.Return && e.Key != Key.Return )
				return;

			// Return is always swallowed; when MoveFocus is set, a synthetic Tab is sent so focus
			// moves like a Tab keypress.
			e.Handled = true;

			if( !MoveFocus )
				return;

			KeyEventArgs args = new KeyEventArgs( Keyboard.PrimaryDevice,
				 Keyboard.PrimaryDevice.ActiveSource, 0, Key.Tab )
			{ RoutedEvent = Keyboard.KeyDownEvent };

			InputManager.Current.ProcessInput( args );
		}

		// Additional check for Return character
		void AssociatedObject_TextChanged( object sender, System.Windows.Controls.TextChangedEventArgs e )
		{
			// Setting Text below raises TextChanged again; this flag stops that re-entry.
			if( _changing )
				return;

			try
			{
				_changing = true;

				if( string.IsNullOrEmpty( AssociatedObject.Text ) )
					return;

				// We check the following two conditions in order to find if we got a CR at the end of text.
				// (1) Track data handling:
				//     Return char push may mess up track data 1 and 2, so don't fire anything. 
				bool causeEntryComplete = !PaymentVM.IsTrackData( AssociatedObject.Text ) && ( AssociatedObject.Text.EndsWith( "\r" ) || AssociatedObject.Text.EndsWith( "\n" ) );
				// (2) handkey entry handling:
				//     We got a CR. So remove it, then move focus away. Focus can move only when the text is not empty.
				string txt = AssociatedObject.Text;
				// All CR and LF characters are removed, not only the trailing one, and for swipes
				// as well as typed entry.
				txt = txt.Replace( "\n", "" );
				txt = txt.Replace( "\r", "" );
				AssociatedObject.Text = txt;
				if( causeEntryComplete && !string.IsNullOrEmpty( txt ) )
					AssociatedObject.MoveFocus( new TraversalRequest( FocusNavigationDirection.Next ) );
			}
			finally
			{
				_changing = false;
			}
		}
	}
}
