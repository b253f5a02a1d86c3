/*
 * Holds a station's hardware settings: a model string and a description for each device kind, plus
 * printer names and the scanner flag. Each device kind has a Label property that returns the
 * description only when a real model is chosen, not that kind's "None" value. Setting
 * PinPadModelStr also sets PinPadDevice, and the three pin pad capability checks read that value.
 * The constructor runs Clear, so every string starts empty rather than null and PinPadDevice
 * starts as None.
 */
using System;
using System.Linq;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class HardwarePrefs
    {
        public HardwarePrefs()
        {
            Clear();
        }

        public bool BarCodeScannerInUse { get; set; }   // is barcode scanner is being used currently

        /// <summary>
        /// Kept as plain text; nothing in this class parses or checks the time format.
        /// </summary>
        public string PINPadRebootTime { get; set; }    // time of day for the PINPad reboot, set from the WEB UI

        public string CashDrawerModelStr { get; set; }  // cash drawer device type
        public string CashDrawerDesc { get; set; }      // cash drawer device description

        public string CashDrawerDescLabel
        {
            // Returns "" when no model is set, when the model is exactly "qcd_None" (a
            // case-sensitive compare) or when there is no description; otherwise it returns
            // CashDrawerDesc.
            get { return (String.IsNullOrEmpty(CashDrawerModelStr) || CashDrawerModelStr.Equals("qcd_None") || String.IsNullOrEmpty(CashDrawerDesc) ? "" : CashDrawerDesc); }
        }

        public string MSRModelStr { get; set; }         // magnetic stripe reader device type
        public string MSRModelDesc { get; set; }        // magnetic stripe reader device description

        public string MSRModelDescLabel
        {
            // Same rule as CashDrawerDescLabel, with "msr_None" as the value that means no device.
            get { return (String.IsNullOrEmpty(MSRModelStr) || MSRModelStr.Equals("msr_None") || String.IsNullOrEmpty(MSRModelDesc) ? "" : MSRModelDesc); }
        }

        public string PDTModelStr { get; set; }         // PDT device type
        public string PDTModelDesc { get; set; }        // PDT device description

        public string PDTModelDescLabel
        {
            // Same rule again, with "pdt_None" as the value that means no device.
            get { return (String.IsNullOrEmpty(PDTModelStr) || PDTModelStr.Equals("pdt_None") || String.IsNullOrEmpty(PDTModelDesc) ? "" : PDTModelDesc); }
        }

        /// <summary>
        /// Backing field, so the setter can store the raw string and also set PinPadDevice from it.
        /// </summary>
        private string _pinPadModelStr;
        public string PinPadModelStr 
        { 
            get { return _pinPadModelStr; }
            set
            {
                _pinPadModelStr = value;

                // Matching ignores case and treats null as empty, so "PPAD_LANE5000" selects the
                // same device as "ppad_lane5000". Null, "" or any unknown string gives None, and
                // the raw value is still stored unchanged.
                switch((value ?? string.Empty).ToLowerInvariant())
                {
                    case "ppad_ingenico3010":
                        PinPadDevice = PinPadDeviceEnum.Ingenico3010;
                        break;
                    case "ppad_ingenico2100":
                        PinPadDevice = PinPadDeviceEnum.Ingenico2100;
                        break;
                    case "ppad_ingenico3070":
                        PinPadDevice = PinPadDeviceEnum.Ingenico3070;
                        break;
                    case "ppad_ingenico6580":
                        PinPadDevice = PinPadDeviceEnum.Ingenico6580;
                        break;
                    case "ppad_telium_belranix300":
                        PinPadDevice = PinPadDeviceEnum.TeliumBELRANIX300;
                        break;
                    case "ppad_lane5000":
                        PinPadDevice = PinPadDeviceEnum.TeliumLane5000;
                        break;
                    default:
                        PinPadDevice = PinPadDeviceEnum.None;
                        break;
                }
            }
        }         // pinpad device type string

        /// <summary>
        /// The private setter means only PinPadModelStr changes this, which keeps the two
        /// properties in step.
        /// </summary>
        public PinPadDeviceEnum PinPadDevice { get; private set; }       // pinpad device type

        public string PinPadModelDesc { get; set; }     // PINPad device description

        public string PinPadModelDescLabel
        {
            // Unlike the setter's switch, this compares with "ppad_None" case-sensitively, so the
            // result depends on the exact text stored in PinPadModelStr.
            get { return (String.IsNullOrEmpty(PinPadModelStr) || PinPadModelStr.Equals("ppad_None") || String.IsNullOrEmpty(PinPadModelDesc) ? "" : PinPadModelDesc); }
        }

        public bool IsPinPadModelForDebit
        {
            get
            { 
                // Lists all six devices the setter can produce besides None, so this is true
                // whenever a recognized model string was set.
                return PinPadDevice == PinPadDeviceEnum.Ingenico2100 ||
                PinPadDevice == PinPadDeviceEnum.Ingenico3010 ||
                PinPadDevice == PinPadDeviceEnum.Ingenico3070 ||
                PinPadDevice == PinPadDeviceEnum.Ingenico6580 ||
                PinPadDevice == PinPadDeviceEnum.TeliumBELRANIX300 ||
                PinPadDevice == PinPadDeviceEnum.TeliumLane5000;
            }
        }

        public bool IsPinPadModelWithSwipe
        {
            get 
            {
                // True for every recognized device except the one mapped by the first case of the
                // setter's switch.
                return PinPadDevice == PinPadDeviceEnum.Ingenico2100 ||
                PinPadDevice == PinPadDeviceEnum.Ingenico3070 ||
                PinPadDevice == PinPadDeviceEnum.Ingenico6580 ||
                PinPadDevice == PinPadDeviceEnum.TeliumBELRANIX300 ||
                PinPadDevice == PinPadDeviceEnum.TeliumLane5000;
            }
        }

        public bool CanSelectCardTypeOnDevice
        {
            get
            {
                // Same device set as IsPinPadModelWithSwipe, but kept as its own list, so the two
                // can be changed separately.
                return PinPadDevice == PinPadDeviceEnum.Ingenico2100 ||
                PinPadDevice == PinPadDeviceEnum.Ingenico3070 ||
                PinPadDevice == PinPadDeviceEnum.Ingenico6580 ||
                PinPadDevice == PinPadDeviceEnum.TeliumBELRANIX300 || 
                PinPadDevice == PinPadDeviceEnum.TeliumLane5000;
            }
        }

        public string PoleDisplayModelStr { get; set; } // pole display device type
        public string PoleDisplayModelDesc { get; set; } // pole description

        public string PoleDisplayModelDescLabel
        {
            // Same rule as the other Label properties, with "qld_None" as the value that means no
            // device.
            get { return (String.IsNullOrEmpty(PoleDisplayModelStr) || PoleDisplayModelStr.Equals("qld_None") || String.IsNullOrEmpty(PoleDisplayModelDesc) ? "" : PoleDisplayModelDesc); }
        }

        public string ReceiptPrinter { get; set; }  // receipt printer name

        public string ReportsPrinter { get; set; }  // reports printer name

        public string TagPrinter { get; set; }      // tag printer name

        /// <summary>
        /// Sets every property to false or an empty string. The PinPadModelStr assignment goes
        /// through its setter, so PinPadDevice also returns to None.
        /// </summary>
        public void Clear()
        {
            BarCodeScannerInUse = false;
            PINPadRebootTime = "";
            CashDrawerModelStr = "";
            CashDrawerDesc = "";
            MSRModelStr = "";
            MSRModelDesc = "";
            PDTModelStr = "";
            PDTModelDesc = "";
            PinPadModelStr = "";
            PinPadModelDesc = "";
            PoleDisplayModelStr = "";
            PoleDisplayModelDesc = "";
            ReceiptPrinter = "";
            ReportsPrinter = "";
            TagPrinter = "";
        }
    }
}
