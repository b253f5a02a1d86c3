/*
 * Translates column names from the inventory and customer UI into the column names of the matching
 * database tables, with one switch per entity. Each method is a string extension, so a call reads
 * as name.InventoryUIColumnToDBColumn(). Matching follows the ordinal, case-sensitive comparison
 * of a C# string switch, so "itemnum" does not match "ItemNum". Any name that is not listed,
 * including null, yields string.Empty rather than an exception.
 */
using System;

namespace Intuit.LORVIVIO.BusinessLogic
{
	public static class DBColumnNameMapperExtension
	{
		/// <summary>
		/// Most inventory names map to an identical column. The renamed ones include ItemNum to
		/// ItemNO, Flag to InvenFlag, OrdCost to LastCost, TotOnHnd to CompanyOHQty and TotOnOrd to
		/// TotO_O.
		/// </summary>
		public static string InventoryUIColumnToDBColumn(this string str)
		{
			string strVal = string.Empty;
			switch (str)
			{
				case "ItemSID":
					strVal = "ItemSID";
					break;
				case "ItemNum":
					strVal = "ItemNO";
					break;
				case "Flag":
					strVal = "InvenFlag";
					break;
				case "TaxCd":
					strVal = "TaxCode";
					break;
				case "QBItemType":
					strVal = "QBItemType";
					break;
				// InvnSerialFlg, PrintTags and AllwRewards become SerialFlag, PrintTag and
				// TrackRewards; the customer method also has a TrackRewards case with the same
				// name on both sides.
				case "InvnSerialFlg":
					strVal = "SerialFlag";
					break;
				case "PrintTags":
					strVal = "PrintTag";
					break;
				case "IsEcommerce":
					strVal = "IsEcommerce";
					break;
				case "OnlineStoreNames":
					strVal = "OnlineStoreNames";
					break;
				// AllwComm maps to NoCommission by name only; this method translates the column
				// name and does nothing to the values stored in it.
				case "AllwComm":
					strVal = "NoCommission";
					break;
                case "HasImages":
                    strVal = "HasImages";
                    break;
				case "AllwRewards":
					strVal = "TrackRewards";
					break;
				case "Comments":
					strVal = "Comments";
					break;
				case "InvnUDF1":
					strVal = "UDF1";
					break;
				case "InvnUDF2":
					strVal = "UDF2";
					break;
				case "InvnUDF3":
					strVal = "UDF3";
					break;
				case "InvnUDF4":
					strVal = "UDF4";
					break;
				case "InvnUDF5":
					strVal = "UDF5";
					break;
				case "UnitOfMeasure":
					strVal = "UnitOfMeasure";
					break;
				case "VendorCode":
					strVal = "VendCode";
					break;
				case "VendorName":
					strVal = "VendName";
					break;
				case "DCS":
					strVal = "DeptCode";
					break;
				case "DCSName":
					strVal = "DeptName";
					break;
				case "Desc1":
					strVal = "Desc1";
					break;
				case "Desc2":
					strVal = "Desc2";
					break;
				case "Attr":
					strVal = "Attr";
					break;
				case "Size":
					strVal = "Size";
					break;
				case "IncomeAccount":
					strVal = "QBIncomeName";
					break;
				case "COGSAccount":
					strVal = "QBCOGSName";
					break;
				case "AssetAccount":
					strVal = "QBAssetName";
					break;
				case "UPC":
					strVal = "UPC";
					break;
				case "ALU":
					strVal = "ALU";
					break;
				case "Manufacturer":
					strVal = "Manufacturer";
					break;
				case "Weight":
					strVal = "Weight";
					break;
				case "Height":
					strVal = "Height";
					break;
				case "Width":
					strVal = "Width";
					break;
				case "Length":
					strVal = "Length";
					break;
				case "Cost":
					strVal = "Cost";
					break;
				case "OrdCost":
					strVal = "LastCost";
					break;
				case "TotOnHnd":
					strVal = "CompanyOHQty";
					break;
				// QBQty1 to QBQty20 map one-to-one onto QtyStore1 to QtyStore20, e.g. QBQty7 gives
				// QtyStore7. A name such as QBQty21 has no case and falls to the empty default.
				case "QBQty1":
					strVal = "QtyStore1";
					break;
				case "QBQty2":
					strVal = "QtyStore2";
					break;
				case "QBQty3":
					strVal = "QtyStore3";
					break;
				case "QBQty4":
					strVal = "QtyStore4";
					break;
				case "QBQty5":
					strVal = "QtyStore5";
					break;
				case "QBQty6":
					strVal = "QtyStore6";
					break;
				case "QBQty7":
					strVal = "QtyStore7";
					break;
				case "QBQty8":
					strVal = "QtyStore8";
					break;
				case "QBQty9":
					strVal = "QtyStore9";
					break;
				case "QBQty10":
					strVal = "QtyStore10";
					break;
				case "QBQty11":
					strVal = "QtyStore11";
					break;
				case "QBQty12":
					strVal = "QtyStore12";
					break;
				case "QBQty13":
					strVal = "QtyStore13";
					break;
				case "QBQty14":
					strVal = "QtyStore14";
					break;
				case "QBQty15":
					strVal = "QtyStore15";
					break;
				case "QBQty16":
					strVal = "QtyStore16";
					break;
				case "QBQty17":
					strVal = "QtyStore17";
					break;
				case "QBQty18":
					strVal = "QtyStore18";
					break;
				case "QBQty19":
					strVal = "QtyStore19";
					break;
				case "QBQty20":
					strVal = "QtyStore20";
					break;
				case "AvailQty":
					strVal = "AvailQty";
					break;
				case "MSRP":
					strVal = "MSRP";
					break;
				// Only five price levels exist here: QBPrc1 to QBPrc5 give Price1 to Price5, and
				// QBPrc6 would return string.Empty.
				case "QBPrc1":
					strVal = "Price1";
					break;
				case "QBPrc2":
					strVal = "Price2";
					break;
				case "QBPrc3":
					strVal = "Price3";
					break;
				case "QBPrc4":
					strVal = "Price4";
					break;
				case "QBPrc5":
					strVal = "Price5";
					break;
				case "CmpMin":
					strVal = "CmpMin";
					break;
				case "TotOnOrd":
					strVal = "TotO_O";
					break;
				case "LRecvD":
					strVal = "LastRecvd";
					break;
				case "CreationDate":
					strVal = "CreationDate";
					break;
				case "IsMobile":
					strVal = "IsMobile";
					break;
				case "BackOrderQty":
					strVal = "BackOrderQty";
					break;
				case "Mgn":
					strVal = "Mgn";
					break;
				case "MupPrc":
					strVal = "MupPrc";
					break;
				case "MgnPrc":
					strVal = "MgnPrc";
					break;
                // StrQty is a second UI name for QtyStore1, the same column QBQty1 maps to. The
                // mapping is therefore many-to-one, and a column name alone cannot be turned back
                // into a single UI name.
                case "StrQty":
                    strVal = "QtyStore1";
                    break;
                // ActivePrice likewise shares Price1 with QBPrc1.
                case "ActivePrice":
                    strVal = "Price1";
                    break;
                // StoreMin1 to StoreMin20 keep their names unchanged and cover the same twenty
                // stores as the quantity columns.
                case "StoreMin1":
                    strVal = "StoreMin1";
                    break;
                case "StoreMin2":
                    strVal = "StoreMin2";
                    break;
                case "StoreMin3":
                    strVal = "StoreMin3";
                    break;
                case "StoreMin4":
                    strVal = "StoreMin4";
                    break;
                case "StoreMin5":
                    strVal = "StoreMin5";
                    break;
                case "StoreMin6":
                    strVal = "StoreMin6";
                    break;
                case "StoreMin7":
                    strVal = "StoreMin7";
                    break;
                case "StoreMin8":
                    strVal = "StoreMin8";
                    break;
                case "StoreMin9":
                    strVal = "StoreMin9";
                    break;
                case "StoreMin10":
                    strVal = "StoreMin10";
                    break;
                case "StoreMin11":
                    strVal = "StoreMin11";
                    break;
                case "StoreMin12":
                    strVal = "StoreMin12";
                    break;
                case "StoreMin13":
                    strVal = "StoreMin13";
                    break;
                case "StoreMin14":
                    strVal = "StoreMin14";
                    break;
                case "StoreMin15":
                    strVal = "StoreMin15";
                    break;
                case "StoreMin16":
                    strVal = "StoreMin16";
                    break;
                case "StoreMin17":
                    strVal = "StoreMin17";
                    break;
                case "StoreMin18":
                    strVal = "StoreMin18";
                    break;
                case "StoreMin19":
                    strVal = "StoreMin19";
                    break;
                case "StoreMin20":
                    strVal = "StoreMin20";
                    break;
				// Unknown names give string.Empty, so callers can test for an empty result instead
				// of catching an exception.
				default:
					strVal = string.Empty;
					break;
			}

			return strVal;
		}

		public static string InventoryDBColumnToUICloumn(this string str)
		{
			string strVal = string.Empty;

		
			return strVal;
		}

		/// <summary>
		/// Customer names follow the same rules: an exact, case-sensitive match, and string.Empty
		/// for anything unlisted, including null.
		/// </summary>
		public static string CustomerUIColumnToDBColumn(this string str)
		{
			string strVal = string.Empty;
			switch (str)
			{
				case "CredUsed":
					strVal = "CreditUsed";
					break;
				case "CredLim":
					strVal = "CreditLimit";
					break;
				case "Phone4":
					strVal = "Phone4";
					break;
				case "Phone3":
					strVal = "Phone3";
					break;
				case "UseChargeAccount":
					strVal = "UseAccCharge";
					break;
				// The numbered address names do not map by position: Addr1 goes to Address1, Addr2
				// to City and Addr3 to State, while Street2 goes to Address2.
				case "Addr2":
					strVal = "City";
					break;
				case "Company":
					strVal = "Company";
					break;
				case "Country":
					strVal = "Country";
					break;
				// CreationDate appears in both methods and maps to the same name, so it resolves
				// for either table.
				case "CreationDate":
					strVal = "CreationDate";
					break;
				case "CustDiscType":
					strVal = "DiscType";
					break;
				case "CustomerID":
					strVal = "CustomerID";
					break;
				case "CustNotes":
					strVal = "Comments";
					break;
				case "CustomerType":
					strVal = "Type";
					break;
				case "EMail":
					strVal = "Email";
					break;
				case "FName":
					strVal = "FName";
					break;
				case "LName":
					strVal = "LName";
					break;
				case "LastSale":
					strVal = "LastSale";
					break;
				case "Phone2":
					strVal = "Phone2";
					break;
				case "NotifyFlag":
					strVal = "EmailNotify";
					break;
				case "Phone1":
					strVal = "Phone1";
					break;
				case "QBFSFlag":
					strVal = "QBFSStatus";
					break;
				case "TrackRewards":
					strVal = "TrackRewards";
					break;
				// The Cust prefix changes the target: CustShipAddr2 maps to ShipAddress2, but
				// ShipAddr2 maps to ShipCity and ShipAddr3 to ShipState.
				case "CustShipAddr2":
					strVal = "ShipAddress2";
					break;
				case "ShipAddr2":
					strVal = "ShipCity";
					break;
				case "CustShipCompany":
					strVal = "ShipCompany";
					break;
				case "ShipCountry":
					strVal = "ShipCountry";
					break;
				case "CustShipFullName":
					strVal = "ShipFullName";
					break;
				case "ShipAddr3":
					strVal = "ShipState";
					break;
				case "ShipAddr1":
					strVal = "ShipAddress";
					break;
				case "ShipZIP":
					strVal = "ShipZIP";
					break;
				case "Addr3":
					strVal = "State";
					break;
				case "Addr1":
					strVal = "Address1";
					break;
				case "Street2":
					strVal = "Address2";
					break;
				case "TaxArea":
					strVal = "TaxArea";
					break;
				case "Title":
					strVal = "Title";
					break;
				case "IsCompany":
					strVal = "IsCompany";
					break;
				case "CliAR":
					strVal = "AR";
					break;
				case "ZIP":
					strVal = "ZIP";
					break;
				// Customer user-defined fields run from CustUDF1 to CustUDF7, two more than the
				// five inventory UDF names. Both sets target columns named UDF1 and upward, which
				// are told apart only by the table the caller queries.
				case "CustUDF1":
					strVal = "UDF1";
					break;
				case "CustUDF2":
					strVal = "UDF2";
					break;
				case "CustUDF3":
					strVal = "UDF3";
					break;
				case "CustUDF4":
					strVal = "UDF4";
					break;
				case "CustUDF5":
					strVal = "UDF5";
					break;
				case "CustUDF6":
					strVal = "UDF6";
					break;
				case "CustUDF7":
					strVal = "UDF7";
					break;
				
				default:
					strVal = string.Empty;
					break;
			}

			return strVal;
		}
	}
}
