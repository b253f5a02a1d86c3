/*
 * Holds the tender command status and a card-processing message, and exposes values derived from
 * them for binding: a status color, the message split into two lines, and flags for showing a
 * second line, a troubleshooter link and a hide label. Setting TenderCommandStatus or
 * CardProcessStatus raises notifications for the properties derived from it, so those getters need
 * no setters of their own. StartEFTTroubleshooter sends a cancel through POSService and then opens
 * the troubleshooter modal. Hide clears the message, and Reset also restores the Success status.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel
{
	/// <summary>
	/// this class wraps card processing status and control messages and property changed participates in ViewModelBase PropertyChanged event.
	/// </summary>
	public class EFTCardProcessStatus : INotifyPropertyChanged
	{
		POSCommands _posCommands;
		POSService _posService;

		/// <summary>
		/// Resolves both dependencies from the shared Autofac context, so that context must be
		/// built before this constructor is used.
		/// </summary>
		public EFTCardProcessStatus() : this( ComponentContextProvider.Context.Resolve<POSCommands>(), ComponentContextProvider.Context.Resolve<POSService>() ) { }

		public EFTCardProcessStatus( POSCommands commands, POSService posService )
		{
			// Assigning through the setter also sets HideLabelVisible, which is false for Success.
			TenderCommandStatus = CommandStatus.Success;
			_posCommands = commands;
			_posService = posService;

			StartEFTTroubleshooter = new DelegatingCommand();
			StartEFTTroubleshooter.ExecuteRequested += ExecuteEFTTroubleshooter;

			IgnoreStatusColor = false;
			CanShowHideLabel = false;

			Hide = new DelegatingCommand();
			Hide.ExecuteRequested += ExecuteHide;
		}

		CommandStatus _tenderCommandStatus;
		public CommandStatus TenderCommandStatus
		{ get { return _tenderCommandStatus; } set
			{
				if( _tenderCommandStatus != value )
				{
					_tenderCommandStatus = value;

					RaisePropertyChanged( "TenderCommandStatus" );
					RaisePropertyChanged( "TenderCommandStatusColor" );
				}

				// Recomputed on every assignment, even when the value is unchanged, so the hide
				// label is on only while the command is New or in Progress.
				HideLabelVisible = _tenderCommandStatus == CommandStatus.Progress || _tenderCommandStatus == CommandStatus.New;
			}
		}
		void ExecuteEFTTroubleshooter( object obj )
		{
			// Sends the cancel first, then opens the modal named EFTTroubleshooter through
			// POSCommands.
			_posService.SendREPLCancel();
			_posCommands.ExecuteShowModalCommand("EFTTroubleshooter");
		}

		public DelegatingCommand StartEFTTroubleshooter
		{ get; private set; }

		public bool IgnoreStatusColor { get; set; }
		public Brush TenderCommandStatusColor
		{ get
			{
				// Builds a new brush on every read, and passes IgnoreStatusColor to PaymentVM
				// along with the status.
				return new SolidColorBrush( PaymentVM.GetCommandStatusColor( TenderCommandStatus, IgnoreStatusColor ) );
			}
		}

		string _cardProcessStatus;
		public string CardProcessStatus
		{ get { return _cardProcessStatus; } set
			{
				// No equality check, so every assignment notifies, including the four properties
				// derived from this text.
				_cardProcessStatus = value;
				RaisePropertyChanged( "CardProcessStatus" );
				RaisePropertyChanged( "CardProcessStatus1" );
				RaisePropertyChanged( "CardProcessStatus2" );
				RaisePropertyChanged( "IsEFTTroubleshooterVisible" );
				RaisePropertyChanged( "IsStatus2Visible" );
			}
		}

		public string CardProcessStatus1
		{ get {
			if( string.IsNullOrEmpty( CardProcessStatus ) )
				return CardProcessStatus;
			if( !CardProcessStatus.Contains( "\n" ) )
				return CardProcessStatus;

			// Returns the first line of a multi-line message. For example, "Declined\nTry again"
			// gives "Declined". Text with no newline, and null or empty text, comes back
			// unchanged.
			return CardProcessStatus.Split( '\n' )[0];
		} }

		public string CardProcessStatus2
		{ get {
			if( string.IsNullOrEmpty( CardProcessStatus ) )
				return "";
			if( !CardProcessStatus.Contains( "\n" ) )
				return "";

			// Returns only the text between the first and second newline. Anything after a second
			// newline is shown by neither property.
			return CardProcessStatus.Split( '\n' )[1];
		} }

		public bool IsStatus2Visible
		{
			// When the second line is the troubleshooter prompt, it shows as a link instead of
			// plain text.
			get { return !IsEFTTroubleshooterVisible && !string.IsNullOrEmpty( CardProcessStatus2 ); }
		}

		public bool IsEFTTroubleshooterVisible
		{
			get
			{
				string status = CardProcessStatus2;
				// Matches the prompt ignoring case, so "click here to launch eft troubleshooter"
				// also counts.
				return !string.IsNullOrEmpty( status ) && string.Equals( status, "Click here to launch EFT Troubleshooter", StringComparison.OrdinalIgnoreCase );
			}
		}

		public bool CanShowHideLabel
		{
			get;
			set;
		}

		bool _hideLabelVisible;
		public bool HideLabelVisible
		{ get { return CanShowHideLabel && _hideLabelVisible; } set
			{
				_hideLabelVisible = value;
				RaisePropertyChanged( "HideLabelVisible" );
			}
		}

		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged;
		public void RaisePropertyChanged( string name )
		{
			if( PropertyChanged != null )
				PropertyChanged( this, new PropertyChangedEventArgs( name ) );
		}

		#endregion

		public void Reset()
		{
			TenderCommandStatus = CommandStatus.Success;
			CardProcessStatus = "";
		}

		public DelegatingCommand Hide { get; private set; }

		void ExecuteHide( object obj )
		{
			// An empty message empties both lines and turns off both visibility flags.
			CardProcessStatus = "";
		}
	}
}
