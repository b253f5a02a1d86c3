/*
 * Prompts for the quantity to sell of an item, showing its O/H, available and SOQty counts, and
 * returns the answer as named parameters. The O/H and SOQty counts come from the incoming
 * parameters, while the available count is read from ServiceData. Parameters sends the quantity,
 * the don't-ask-again flag and the add-item answer.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel
{
    public class SaleItemZeroQtyVM : DocItemZeroExtVM
    {
        private string _qtyToSale;

        public SaleItemZeroQtyVM(IComponentContext context, POSService posService)
            : base(context, posService)
        {
            QtyToSale = ReadInputParameters["Qty"];
        }

        public string ItemQty
        {
            get { return ReadInputParameters["O/H"]; }
        }

        /// <summary>
        /// Returns null when AvailQty is missing; a present value must be a boxed double for the
        /// cast.
        /// </summary>
        public string ItemQtyAv
        {
            get
            {
                var tmp = ServiceData.GetFieldValue("AvailQty");
                if(tmp != null)
                    return ((double)tmp).ToString();
                return null;
            }
        }

        public string ItemQtyOrd
        {
            get { return ReadInputParameters["SOQty"]; }
        }

        public override IEnumerable<Tuple<string, string>> Parameters()
        {
            yield return Tuple.Create("Qty", QtyToSale);
            yield return Tuple.Create("notShow(Y,N)", DontAskAgainAsChoice);
            // The add-item answer comes from the base-class Result, and the choices below offer Y
            // and N for it.
            yield return Tuple.Create("AddItem(Y,N)", Result);
        }
        
        public string QtyToSale
        {
            get { return _qtyToSale; }
            set
            {
                _qtyToSale = value;
                RaisePropertyChanged("QtyToSale");
            }
        }

        /// <summary>
        /// Continue (Y) is the default, and Remove Item (N) is not marked as the cancel choice.
        /// </summary>
        public override IEnumerable<InputChoice> Choices()
        {
            var result = new List<InputChoice>()
                             {
                                 new InputChoice
                                     {
                                         Caption = "Continue",
                                         Result = "Y",
                                         IsDefault = true
                                     },
                                 new InputChoice
                                     {
                                         Caption = "Remove Item",
                                         Result = "N",
                                         IsCancel = false
                                     }
                             };
            return result;
        }
    }
}
