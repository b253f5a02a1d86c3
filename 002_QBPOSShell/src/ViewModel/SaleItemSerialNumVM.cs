/*
 * Shows a prompt for one or more serial numbers of a sale item and returns the entries as named
 * parameters. The constructor reads the incoming SN keys, builds one editable NotifyString per key
 * and picks the header text from how many there are. Parameters later sends either the single
 * SerialNumber or every list entry back under the same SN0, SN1, … keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel
{
    public class SaleItemSerialNumVM : DocItemZeroExtVM
    {
        private string _serialNumber;
        public ObservableCollection<NotifyString> SerialNumbers { get; set; }

        public SaleItemSerialNumVM(IComponentContext context, POSService posService)
            : base(context, posService)
        {
            // SN0 seeds the single-number field unconditionally, even when several numbers are
            // requested.
            SerialNumber = ReadInputParameters["SN0"];
            SerialNumbers = new ObservableCollection<NotifyString>();
            // Counts the SN-prefixed keys, then reads SN0 up to SN(n-1), so the keys are read as
            // numbered from zero without gaps; e.g. SN0, SN1, SN2 give three list entries.
            var multiSerial = ReadInputParameters.Where(it => it.Key.StartsWith("SN")).Count();
            for(var i = 0; i < multiSerial; i++)
            {
                SerialNumbers.Add(new NotifyString {Value = ReadInputParameters["SN" + i]});
            }
            HeaderText = multiSerial > 1 ? "Enter serial numbers for each unit of this item below:" : "Enter the serial number for this item:";
        }

        public override IEnumerable<Tuple<string, string>> Parameters()
        {
            // With zero or one entry, the separate SerialNumber field is what gets sent, not the
            // list entry.
            if (SerialNumbers.Count() <= 1)
                yield return Tuple.Create("SN0", SerialNumber);
            else
                for(var i = 0; i < SerialNumbers.Count(); i++)
                    yield return Tuple.Create("SN" + i, SerialNumbers[i].Value);
        }

        public int NumberCount
        {
            get { return SerialNumbers.Count; }
        }
        public bool SingleNumber
        {
            get { return SerialNumbers.Count() == 1; }
        }
        public string SerialNumber
        {
            get { return _serialNumber; }
            set {
                _serialNumber = value;
                RaisePropertyChanged("SerialNumber");
            }
        }

        public string HeaderText { get; private set; }
    }

    /// <summary>
    /// Wraps a string in a dependency property so that bound list entries get change notification
    /// when edited.
    /// </summary>
    public class NotifyString : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(NotifyString));
        public string Value
        {
            get { return (string) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
