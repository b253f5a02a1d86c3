/*
 * Builds the change-due prompt from the service's current input box. Each "Tender" element under
 * the root becomes a ChangeTender with its label and amount as text. A missing child becomes an
 * empty string. The prompt offers a single default "OK" choice, reported under the "OK" parameter.
 */
using Intuit.LORVIVIO.QBPOSInterop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace QBPOSShell.ViewModel.Sale
{
    class PaymentChangeVM : InputVM
    {
        public ObservableCollection<ChangeTender> Tenders { get; set; }

        public PaymentChangeVM(POSService posService)
        {
            Tenders = new ObservableCollection<ChangeTender>();
            // A result that is not well-formed XML makes XElement.Parse throw, so the dialog is
            // not built.
            XElement xmlResult = XElement.Parse(posService.RESTQuery(@"inputBox/"));
            var tenderCollection = xmlResult.Elements("Tender");

            if (tenderCollection != null)
            {
                foreach (XElement xmlTender in tenderCollection)
                {
                    ChangeTender tender = new ChangeTender();

                    XElement element = xmlTender.Element("Label");
                    tender.TenderLabel = element != null ? element.Value : "";
                    element = xmlTender.Element("Amount");
                    tender.TenderAmount = element != null ? element.Value : "";

                    Tenders.Add(tender);
                }
            }
       }

        public override IEnumerable<Tuple<string, string>> Parameters()
        {
            // The chosen result is reported under the "OK" key.
            yield return Tuple.Create("OK", Result);
        }

        public override IEnumerable<InputChoice> Choices()
        {
            List<InputChoice> choices = new List<InputChoice> 
                { 
                    new InputChoice { Caption = "OK", Result = "OK", IsDefault=true },
                };
            return (choices);
        }
    }

    /// <summary>
    /// Holds display text only; the amount stays a string as read from the XML.
    /// </summary>
    public class ChangeTender
    {
        public String TenderLabel { get; set; }
        public String TenderAmount { get; set; }
    }
}
