/*
 * Asks for a price for a sale item and returns the answer as named parameters. The constructor
 * reads the suggested price and shows the inventory-update option only when the incoming
 * parameters contain an Update(Y,N) key. Parameters then sends the parsed price and the
 * don't-ask-again flag, and adds the update choice only in that case.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel
{
    public class SaleItemZeroPriceVM : DocItemZeroExtVM
    {
        private string _newPriceAsText;
        private bool _updateInventory;

        public SaleItemZeroPriceVM(IComponentContext context, POSService posService)
            : base(context, posService)
        {
            NewPriceAsText = ReadInputParameters["new price"];
            ShowUpdateInvnPrice = ReadInputParameters.ContainsKey("Update(Y,N)");
        }

        public override IEnumerable<Tuple<string, string>> Parameters()
        {
            yield return Tuple.Create("new price", NewPriceStr);
            yield return Tuple.Create("notShow(Y,N)", DontAskAgainAsChoice);
            if (ShowUpdateInvnPrice)
                yield return Tuple.Create("Update(Y,N)", UpdateInventoryAsChoice);
        }

        /// <summary>
        /// Parses the typed text with the current culture, and text that fails to parse is sent as
        /// "0"; e.g. "abc" gives "0" and "12.50" gives "12.5".
        /// </summary>
        public string NewPriceStr
        {
            get
            {
                double contents;
                if (!double.TryParse(NewPriceAsText, out contents))
                    return "0";
                return contents.ToString();
            }
        }

        public string NewPriceAsText
        {
            get { return _newPriceAsText; }
            set
            {
                _newPriceAsText = value;
                // Raises change for NewPriceStr, the derived value, rather than for the text
                // property itself.
                RaisePropertyChanged("NewPriceStr");
            }
        }

        public bool UpdateInventory
        {
            get { return _updateInventory; }
            set
            {
                _updateInventory = value;
                RaisePropertyChanged("UpdateInventory");
            }
        }

        /// <summary>
        /// Converts the checkbox state to the Y/N form the parameter expects.
        /// </summary>
        public string UpdateInventoryAsChoice
        {
            get
            {
                if (_updateInventory)
                    return "Y";
                return "N";
            }
        }

        public bool ShowUpdateInvnPrice
        {
            get; set;
        }

        /// <summary>
        /// Offers a single default Continue choice with the result Ok.
        /// </summary>
        public override IEnumerable<InputChoice> Choices()
        {
            var result = new List<InputChoice>()
                             {
                                 new InputChoice
                                     {
                                         Caption = "Continue",
                                         Result = "Ok",
                                         IsDefault = true
                                     }
                             };
            return result;
        }
    }
}
