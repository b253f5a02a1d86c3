/*
 * Asks whether to apply a customer discount. The constructor reads the input parameters from
 * POSService and keeps the "Disc" entry as the text to show. Choices offers Yes and No, and
 * Parameters returns Result under the key "Apply(Yes,No)".
 */
using System;
using System.Collections.Generic;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Sale
{
    internal class ApplyCustomerDiscountVM : InputVM
    {

        private readonly POSService _posService;

        private Dictionary<string, string> ReadInputParameters;

        public string DiscountDescription { get; private set; }

        public ApplyCustomerDiscountVM(POSService posService)
        {
            _posService = posService;
            ReadInputParameters = InputParameters(_posService);
            // The indexer throws KeyNotFoundException if the input parameters have no "Disc"
            // entry.
            DiscountDescription = ReadInputParameters["Disc"];
        }
        public override IEnumerable<Tuple<string, string>> Parameters()
        {
            yield return Tuple.Create("Apply(Yes,No)", Result);
        }

        public override IEnumerable<InputChoice> Choices()
        {
            // Yes is flagged as the default choice, and No is explicitly set as not the cancel
            // choice.
            List<InputChoice> choices = new List<InputChoice>
                {
                    new InputChoice
                        {Caption = "_Yes", Result = "Yes", IsDefault = true},
                    new InputChoice
                        {Caption = "_No", Result = "No", IsCancel = false}
                };
                   
            return choices;
        }
    }
}
