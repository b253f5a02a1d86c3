/*
 * Holds one tender line of a sales document: its type, name, number, amounts, tip, cash back and
 * EFT results. It turns these into the labels, colors and visibility flags used by the UI and the
 * receipt. Most display properties switch on TenderInfoType and return an empty string for types
 * they don't handle; TenderTipAmountStr returns null in that case instead. The copy constructor
 * goes through CopyFrom, which assigns each settable value from the source.
 */
using System;
using System.Linq;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using System.Windows.Media;

namespace QBPOSShell.ViewModel
{
	public class TenderInfo
	{
		/// <summary>
		/// Read only through TipReceiver, whose getter returns this value only for active credit
		/// card, gift card or on-credit lines that have a positive tip.
		/// </summary>
		string _tipReceiver; // Make private to prevent direct usage.

		public ServiceData DocData { get; set; }
		
		// .ctors

		public TenderInfo()
		{
		}

		public TenderInfo( ServiceData docData, TenderInfoType type, double amount ) : this()
		{
			DocData = docData;
			TenderInfoType = type;
			TenderAmount = amount;
		}

		public TenderInfo( TenderInfo source ) : this()
		{
			CopyFrom( source );
		}

		public void CopyFrom( TenderInfo source )
		{
			DocData = source.DocData;
			TenderInfoType = source.TenderInfoType;
			TenderName = source.TenderName;
			TenderID = source.TenderID;
			TenderNumber = source.TenderNumber;
			TenderAmount = source.TenderAmount;
			TipAmount = source.TipAmount;
			// Reads the filtered getter. When the source fails those conditions, for example a
			// credit card with EftStatus 0, the copy stores "" instead of the source's stored
			// receiver.
			TipReceiver = source.TipReceiver;
			TipOnly = source.TipOnly;
			CashBackAmount = source.CashBackAmount;
			TenderInactive = source.TenderInactive;
			
			// EFT-Only Tender Info
			EftMethod = source.EftMethod;
			EftStatus = source.EftStatus;
			EftSaleType = source.EftSaleType;
			EftCrdPresent = source.EftCrdPresent;
			EftCrdType = source.EftCrdType;
			EftExpMonth = source.EftExpMonth;
			EftExpYear = source.EftExpYear;
			EftBalance = source.EftBalance;
			EftAuth = source.EftAuth;
			EftRef = source.EftRef;
		}

		// Accessors

		public TenderInfoType TenderInfoType { get; set; }

		public string TenderName { get; set; }

		public int TenderID { get; set; }

		public string TenderNumber { get; set; }

		/// <summary>
		/// For example, "4111222233334444" gives "4444". A number shorter than four characters is
		/// returned whole, and null or empty gives "".
		/// </summary>
		public string TenderNumberLast4()
		{
			if( string.IsNullOrEmpty( TenderNumber ) )
				return "";
			if( TenderNumber.Length < 4 )
				return TenderNumber;
			return TenderNumber.Substring( TenderNumber.Length - 4, 4 );
		}

		public bool TenderInactive { get; set; }

		public bool CanRemoveTender
		{
			get
			{
				// Cash back lines are never removable this way; IsRemoveBtnLabelVisible shows a
				// label for them instead.
				if( TenderInfoType == TenderInfoType.tiCashBack )
					return false;
				return !TenderInactive;
			}
		}

		public bool IsRemoveBtnLabelVisible
		{
			get
			{
				return TenderInfoType == TenderInfoType.tiCashBack && !TenderInactive;
			}
		}

		public string TenderTotalsPureLabel // Used for tender totals and copied onto receipt as is.
		{
			get
			{
				// The tender name and a space form the prefix. The cash and check cases replace it
				// entirely, and types not listed return the prefix as it is.
				string label = string.IsNullOrEmpty( TenderName ) ? "" : TenderName + " ";
				switch( TenderInfoType )
				{
					case TenderInfoType.tiCash:
						label = "Cash"; break;
					case TenderInfoType.tiCheck:
						label = "Check" + ( string.IsNullOrEmpty( TenderNumber ) ? "" : " #" + TenderNumber ); break;
					case TenderInfoType.tiCreditCard:
						// For example, name "Visa" with number "1234" gives "Visa 1234 Credit".
						label += TenderNumber + " Credit"; break;
					case TenderInfoType.tiCashBack:
						label += TenderNumber; break;
					case TenderInfoType.tiGiftCert:
						label += "Gift Certificate" + ( string.IsNullOrEmpty( TenderNumber ) ? "" : " #" + TenderNumber ); break;
					case TenderInfoType.tiGiftCard:
						label += ( string.IsNullOrEmpty( TenderNumber ) ? "" : " #" + TenderNumber );
						break;
					case TenderInfoType.tiOnCredit:
						label += "Account Charge"; break;
					case TenderInfoType.tiDeposit:
						label += "Deposit Used"; break;
				}
				return label;
			}
		}

		public string TenderTotalsLabel // Used in UI. This particular result is not copied onto receipt.
		{
			get
			{
				string label = TenderTotalsPureLabel;

				// Only the UI label gets the Tip suffix; the receipt label from
				// TenderTotalsPureLabel does not.
				if( TipOnly )
					label += " Tip";

				return label;
			}
		}

		public string TenderNameDetailsLabel
		{
			get
			{
				switch( TenderInfoType )
				{
					case TenderInfoType.tiGiftCard:
						return "Gift Number";
				}
				return TenderName;
			}
		}

		public double TenderAmount { get; set; }

		public double TenderAmountAsTotal // This is different from TenderAmount, because we will have negative tender amount for payment/refund and whatnot, but here we want positive. Positive will be automatically subtracted.
		{
			get
			{
				// A tip-only line adds just its tip. Any other line flips the sign, so a
				// TenderAmount of 25 adds -25.
				if( TipOnly )
					return TipAmount;
				return -TenderAmount;
			}
		}

		public double TenderAmountAbs
		{
			get
			{
				return Math.Abs( TenderAmount );
			}
		}

		public double TipAmount { get; set; }

		public bool TipOnly { get; set; }

		public string TenderTipAmountStr
		{
			get
			{
				// Zero or negative tips give null. Credit and gift cards use number format (N) and
				// on-credit uses currency format (C), both in the current culture.
				if( TipAmount <= 0 )
					return null;
				if( TenderInfoType == TenderInfoType.tiCreditCard || TenderInfoType == TenderInfoType.tiGiftCard )
					return string.Format( "Tip {0:N}", TipAmount );
				if( TenderInfoType == TenderInfoType.tiOnCredit )
					return string.Format( "Tip: {0:C}", TipAmount );
				return null;
			}
		}

		public string TipReceiver
		{
			get
			{
				switch( TenderInfoType )
				{
					case TenderInfoType.tiCreditCard:
						// A credit card also needs EftStatus 1, which EftStatusLabel shows as
						// "Authorized".
						if( !TenderInactive && EftStatus == 1 && TipAmount > 0 )
							return _tipReceiver;
						return "";
                    case TenderInfoType.tiGiftCard:
                    case TenderInfoType.tiOnCredit:
						if( !TenderInactive && TipAmount > 0 )
							return _tipReceiver;
						return "";
				}
				return "";
			}
			set
			{
				_tipReceiver = value;
			}
		}

		public string TipLabel
		{
			get
			{
				switch( TenderInfoType )
				{
					case TenderInfoType.tiCreditCard:
					case TenderInfoType.tiGiftCard:
                    case TenderInfoType.tiOnCredit:
						if( TipAmount > 0 )
							return "Tip";
						return "";
				}
				return "";
			}
		}

		public double CashBackAmount { get; set; }

		public bool ShowInTotal
		{
			get
			{
				switch( TenderInfoType )
				{
						// Always show Cash, Check, CC, CashBack.
					case TenderInfoType.tiCash:
					case TenderInfoType.tiCheck:
					case TenderInfoType.tiCreditCard:
					case TenderInfoType.tiCashBack:
						return true;

                    case TenderInfoType.tiGiftCert:
                    case TenderInfoType.tiGiftCard:
                    case TenderInfoType.tiOnCredit:
                    case TenderInfoType.tiDeposit:
						// Negative or zero amounts of these types are left out of the totals.
						return TenderAmount > 0; // Show only if there is any positive amount
				}
				return false;
			}
		}
		public int EftMethod { get; set; }
		public string EftMethodLabel
		{
			get
			{
				if( TenderInfoType != TenderInfoType.tiCreditCard && TenderInfoType != TenderInfoType.tiCashBack )
					return "";
				if( string.IsNullOrEmpty( TenderNumber ) )
					return "";
				// An EftMethod of 0 means Manual, and any other value means Swiped. Without a
				// tender number the label is blank.
				return EftMethod == 0 ? "Manual" : "Swiped";
			}
		}

		public string RemoveBtnLabel
		{
			get
			{
				if( TenderInfoType == TenderInfoType.tiCashBack )
				{
					// A cash back line with no amount gets a blank button label.
					if( CashBackAmount == 0 )
						return "";
					return string.Format( "Cash Back {0:N}", CashBackAmount );
				}
				return "Remove";
			}
		}

		public int EftStatus { get; set; }
		public string EftStatusLabel
		{
			get
			{
				if( string.IsNullOrEmpty( TenderNumber ) || EftStatus == 0 )
					return "";
				// 0 gives "", 1 gives "Authorized", and any other value gives "Voided".
				return EftStatus == 1 ? "Authorized" : "Voided";
			}
		}

		public int EftSaleType { get; set; }
		public string EftSaleTypeLabel
		{
			get
			{
				string st;
				switch( TenderInfoType )
				{
					case TenderInfoType.tiGiftCert:
					case TenderInfoType.tiGiftCard:
						// The potential EFT gift cert/card use cases are Redeem or Recharge.
						st = TenderAmount >= 0 ? "Redeem" : "Recharge";
						if( TenderInactive )
							st += " Voided";
						return st;

					default:
						// The potential EFT credit card use cases are Sale or Refund.
						st = TenderAmount >= 0 ? "Sale" : "Refund";
						if( TenderInactive )
							st += " Voided";
						else if( !string.IsNullOrEmpty( TenderNumber ) )
						{
							// Reads DocData only for an active line with a number and a nonzero
							// tip, so DocData must be set by then. With a tip, "Approved" is left
							// off while the document is brand new.
							if( TipAmount == 0 || !DocData.IsBrandNew )    // We want to print Approved on initial printing of receipt (Corrections Not Allowed)
								st += " Approved";
						}
						return st;
				}
			}
		}
		
		public string EftAuth { get; set; }
		public string EftRef { get; set; }

		public string AuthInfo
		{
			get
			{
				string auth = "";
				if( !string.IsNullOrEmpty( EftAuth ) )
					auth = string.Format( "Auth: {0}", EftAuth );
				if( !string.IsNullOrEmpty( EftRef ) )
					auth += string.Format( "{0}Ref: {1}", string.IsNullOrEmpty( auth ) ? "" : "   ", EftRef );
				return auth;
			}
		}

		public bool TenderImageExists // Currently only credit card is shown with the image based on the credit card type
		{
			get
			{
				return TenderInfoType == TenderInfoType.tiCreditCard;
			}
		}

		public Brush CCAmountColor
		{
			get
			{
				// Inactive lines are gray. Active lines are green for zero or positive amounts and
				// maroon for negative ones.
				System.Windows.Media.Color color = TenderInactive ? System.Windows.Media.Colors.Gray : ( TenderAmount >= 0 ? System.Windows.Media.Colors.Green : System.Windows.Media.Colors.Maroon );
				return new SolidColorBrush( color );
			}
		}

		public Brush RemoveBtnLabelColor
		{
			get
			{
				if( TenderInfoType == TenderInfoType.tiCashBack )
					return CCAmountColor;
				return new SolidColorBrush( Colors.Black );
			}
		}

		public bool EftCrdPresent { get; set; }
		public int EftCrdType { get; set; }
		public string EftCrdTypeLabel
		{
			get
			{
				switch( EftCrdType )
				{
					case 0: return "Credit";
					case 1: return "Debit";
					// Any value other than 0 or 1 is labeled Gift.
					default: return "Gift";
				}
			}
		}

		public int EftExpMonth { get; set; }
		public int EftExpYear { get; set; }
		public string EftExpDateLabel
		{
			get
			{
				if( TenderInfoType != TenderInfoType.tiCreditCard && TenderInfoType != TenderInfoType.tiCashBack )
					return "";
				if( !string.IsNullOrEmpty( TenderNumber ) )
				{
					// A month of 0 hides the date. Numbers print without padding, so month 7 and
					// year 25 give "Exp.Date 7/25".
					if( EftExpMonth != 0 )
						return string.Format("Exp.Date {0}/{1}", EftExpMonth, EftExpYear );
				}
				return "";
			}
		}
		public double EftBalance { get; set; }
		public string EftBalanceLabel
		{
			get
			{
				if( TenderInfoType != TenderInfoType.tiGiftCard )
					return "";

				// A zero balance is hidden.
				if( EftBalance == 0 )
					return "";

				return string.Format( "Card Balance: {0:N}", EftBalance );
			}
		}
	}
}
