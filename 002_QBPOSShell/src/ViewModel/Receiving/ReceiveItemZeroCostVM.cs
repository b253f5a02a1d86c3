/*
 * Prompts for a replacement cost when a received item has zero cost. It seeds NewCost from the
 * incoming input parameters and sends back the edited cost and the don't-ask-again answer as
 * parameters, offering a single Continue choice.
 */
using System.Collections.Generic;
using Autofac;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Receiving
{
    public class ReceiveItemZeroCostVM : DocItemZeroExtVM
    {
        private double _newCost;
        private bool _updateInventory;

        public ReceiveItemZeroCostVM(IComponentContext context, POSService posService)
                        : base(context, posService)
        {
            var strCost = ReadInputParameters["new cost"];
            try
            {
                // A blank value and any parse failure both fall back to 0, e.g. "abc" gives 0;
                // parsing uses the current culture.
                NewCost = string.IsNullOrEmpty(strCost) ? 0 : double.Parse(strCost);
                
            }
            catch (System.Exception)
            {
                NewCost = 0;
            }
        }

        public override IEnumerable<System.Tuple<string, string>> Parameters()
        {
            // The cost is returned under the same "new cost" key it was read from, formatted with
            // the current culture.
            yield return System.Tuple.Create("new cost", NewCostAsText);
            yield return System.Tuple.Create("notShow(Y,N)", DontAskAgainAsChoice);
        }

        public double NewCost
        {
            get { return _newCost; }
            set
            {
                _newCost = value;
                RaisePropertyChanged("NewCost");
            }
        }

        public string NewCostAsText
        {
            get { return NewCost.ToString(); }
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

        public override IEnumerable<InputChoice> Choices()
        {
            // Only one choice is offered, so the prompt can be confirmed but not declined here.
            var choices = new List<InputChoice>
            {
                new InputChoice
                {
                    Caption = "Continue",
                    Result = "Ok", 
                    IsDefault = true
                }
            };
            return choices;
        }
    }
}
