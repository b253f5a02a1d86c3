/*
 * Dialog view model for editing a basket: it wraps a BasketEditVM entity, offers Empty basket,
 * Remove from basket and OK commands, and sets its caption by whether the basket targets costs or
 * prices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.Common;
using System.Windows.Input;

namespace QBPOSShell.ViewModel.Basket
{
   public class BasketEditDlgVM : CombinedDlgVM
   {
      /// <summary>
      /// The entity must be a BasketEditVM, because every command handler and the caption cast it
      /// and would throw InvalidCastException otherwise.
      /// </summary>
      public BasketEditDlgVM(POSService service, object entity)
         :base(service, entity, false)
      {
         EmptyBasket = new DelegatingCommand()
         {
            ExecuteRequested = ExecuteEmptyBasket,
            CanExecuteRequested = CanExecuteEmptyBasket,
         };

         RemoveFromBasket = new DelegatingCommand()
         {
            ExecuteRequested = ExecuteRemoveFromBasket,
            CanExecuteRequested = CanExecuteRemoveFromBasket,
         };

         Caption = ((BasketEditVM)Entity).Data.Message.IsCost ?
            "Edit Voucher Basket" : "Edit Sale Receipt Basket";
      }

      private void ExecuteRemoveFromBasket(object obj)
      {
         ((BasketEditVM)Entity).RemoveSelected();
      }

      private bool CanExecuteRemoveFromBasket(object arg)
      {
         // Enabled only while a row is selected, since RemoveSelected passes SelectedItem straight
         // to BasketData.RemoveItem.
         return ((BasketEditVM)Entity).SelectedItem != null;
      }

      public ICommand EmptyBasket { get; private set; }
      private bool CanExecuteEmptyBasket(object arg)
      {
         return ((BasketEditVM)Entity).Data.Count() > 0;
      }

      /// <summary>
      /// Clear also sends a non-modify BasketChangeMessage, which makes BasketEditVM reset its list
      /// binding.
      /// </summary>
      private void ExecuteEmptyBasket(object obj)
      {
         ((BasketEditVM)Entity).Data.Clear();
      }

      public ICommand RemoveFromBasket { get; private set; }

      protected override IEnumerable<CommandElement> GetCommandElements()
      {
         // Elements are returned in display order, with OK last and marked as the default.
         List<CommandElement> ret = new List<CommandElement>();

         ret.Add(new CommandElement()
         {
            Caption = "Empty basket",
            Command = EmptyBasket,
         });
         ret.Add(new CommandElement()
         {
            Caption = "Remove from basket",
            Command = RemoveFromBasket,
         });
         ret.Add(new CommandElement()
         {
            Caption = OKText,
            Command = Ok,
            IsDefault = true,
         });

         return ret;
      }
   }
}
