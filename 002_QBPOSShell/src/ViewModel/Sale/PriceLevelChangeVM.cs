/*
 * Asks whether to apply a different price level to items already on a sale. It reads the active
 * input's parameters: CUST and REMOVE choose one of three wordings. PL1/L1 and PL2/L2 fill the
 * current and new level lines. The answer is sent back as "Change(Yes,No)".
 */
using Autofac;
using Intuit.LORVIVIO.QBPOSInterop;
using System;
using System.Collections.Generic;
using Intuit.LORVIVIO.Common;

namespace QBPOSShell.ViewModel.Sale
{
    class PriceLevelChangeVM : InputVM
    {
        readonly POSService _posService;

        /// <summary>
        /// Every key read below is taken with the indexer, so a missing key throws
        /// KeyNotFoundException in the constructor.
        /// </summary>
        internal Dictionary<string, string> ReadInputParameters;

        public PriceLevelChangeVM(POSService posService)
        {
            _posService = posService;
            this.ReadInputParameters = base.InputParameters(_posService);

            // Any casing of "True" counts as true, and any other text counts as false.
            bool custOrRemove = this.ReadInputParameters["REMOVE"].Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
            bool custDiscount = this.ReadInputParameters["CUST"].Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase); 

            CurrentPriceLevelTitle = "Current Price Level:";
            NewPriceLevelTitle = "Selected Price Level:";

            // Customer case: REMOVE selects reverting to the default level; otherwise the
            // customer's level is offered. Without CUST, the wording covers a manual level change.
            if (custDiscount)
            {
                this.HeaderLabel = "The specified customer is assigned a price level different than what was applied to the items already listed.";
                if (custOrRemove)
                {
                    this.FooterLabel = "Do you want to revert to the default price level?";
                    // Only the revert wording relabels both lines; the other customer case keeps
                    // the default current title.
                    CurrentPriceLevelTitle = "Customer Price Level:";
                    NewPriceLevelTitle = "Default Price Level:";
                }
                else
                {
                    this.FooterLabel = "Do you want to use the customer's price level on this sale?";
                    NewPriceLevelTitle = "Customer Price Level:";
                }
            }
            else
            {
                this.HeaderLabel = "You have changed the price level for this sale. All items listed after this change will reflect the new price level";
                this.FooterLabel = "Some items were already listed at the previous price level. Do you want to update these items to the new price level?";
            }

            // For example, PL1 "Retail" with L1 "1" shows "Retail - Price Level 1".
            this.CurrentPriceLevel = string.Format("{0} - Price Level {1}", this.ReadInputParameters["PL1"], this.ReadInputParameters["L1"] );
            this.NewPriceLevel = string.Format("{0} - Price Level {1}", this.ReadInputParameters["PL2"], this.ReadInputParameters["L2"]);
        }

        public string HeaderLabel { get; set; }
        public string FooterLabel { get; set; }
        public string CurrentPriceLevelTitle { get; set; }
        public string CurrentPriceLevel { get; set; }
        public string NewPriceLevelTitle { get; set; }
        public string NewPriceLevel { get; set; }

        public override IEnumerable<Tuple<string, string>> Parameters()
        {
            // The chosen Yes or No is returned under the "Change(Yes,No)" key.
            yield return Tuple.Create("Change(Yes,No)", Result);
        }

        public override IEnumerable<InputChoice> Choices()
        {
            List<InputChoice> choices = new List<InputChoice> 
                { 
                    new InputChoice { Caption = "_Yes", Result = "Yes", IsDefault=true },
                    new InputChoice { Caption = "_No", Result = "No", IsCancel=false }                };
            return (choices);
        }
    }
}
