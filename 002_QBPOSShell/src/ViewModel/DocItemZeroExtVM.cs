/*
 * Loads the inventory item whose SID the service reports as the current input. It exposes the
 * item's descriptive fields, four custom field labels, its unit of measure and a "don't ask again"
 * choice. The SID, the item record and the input parameters are all read once in the constructor,
 * and the item properties only read those cached values. The labels resolve Preferences again on
 * every get.
 */
using Autofac;
using Intuit.LORVIVIO.QBPOSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace QBPOSShell.ViewModel
{
    public class DocItemZeroExtVM : InputVM
    {
        public POSService Service;
        readonly IComponentContext _context;
        internal readonly ServiceData ServiceData;
        internal Dictionary<string, string> ReadInputParameters;
        private bool _dontAskAgain;

        public OverlayManager DlgOverlay { get; set; }

        public DocItemZeroExtVM(IComponentContext context, POSService posService)
        {
            _context = context;

            Service = posService;

            // The text of the reply's first SID element becomes the item's SID.
            var args = XElement.Parse(Service.RESTQuery("inputSID/"));

            string SID;
            try
            {
                SID = args.Elements("SID").First().Value;
            }
            catch (Exception)
            {
                // First throws when there is no SID element; that case is reported as a
                // RESTInterpretationException carrying the whole reply.
                throw new RESTInterpretationException(args);
            }

            // Only these fields are read, and they are the names the Item properties below pass to
            // GetFieldValue.
            var serviceSchema = SchemaHelper.GetInventorySchema(Service).Clone(new[] { "Desc1", "Desc2", "DCSName", "VendorName", "Attr", "Size", "AvailQty" });

            ServiceData = new ServiceData(ServiceData.ToSid(SID), serviceSchema, Service);
            ServiceHelper.ReadServiceData(Service, ServiceData);

            ReadInputParameters = InputParameters(Service);

            DontAskAgain = false;
        }

        public override IEnumerable<Tuple<string, string>> Parameters()
        {
            return null;
        }

        public string ItemNameLabel
        {
            get
            {
                return GetCustomLabel(5);
            }
        }

        public string ItemDescLabel
        {
            get
            {
                return GetCustomLabel(8);
            }
        }

        public string ItemAttrLabel
        {
            get
            {
                return GetCustomLabel(6);
            }
        }

        public string ItemSizeLabel
        {
            get
            {
                return GetCustomLabel(7);
            }
        }

        private string GetCustomLabel(int fielID)
        {
            var prefs = _context.Resolve<Preferences>();
            // Without Preferences, every label is empty.
            if (prefs == null)
            {
                return string.Empty;
            }

            // A label with no text also yields an empty string rather than null.
            return prefs.CustomFieldLabelByID(fielID).Label ?? string.Empty;
        }

        public string ItemName
        {
            get
            {
                return (string)ServiceData.GetFieldValue("Desc1");
            }
        }

        public string ItemDesc
        {
            get
            {
                return (string)ServiceData.GetFieldValue("Desc2");
            }
        }

        public string ItemDepartment
        {
            get
            {
                return (string)ServiceData.GetFieldValue("DCSName");
            }
        }
        public string ItemVendorName
        {
            get
            {
                return (string)ServiceData.GetFieldValue("VendorName");
            }
        }
        public string ItemAttr
        {
            get
            {
                return (string)ServiceData.GetFieldValue("Attr");
            }
        }
        public string ItemSize
        {
            get
            {
                return (string)ServiceData.GetFieldValue("Size");
            }
        }

        public string ItemUOM
        {
            get
            {
                // The indexer throws KeyNotFoundException if the input parameters have no "UOM"
                // entry.
                return ReadInputParameters["UOM"];
            }
        }

        public bool DontAskAgain
        {
            get { return _dontAskAgain; }
            set { _dontAskAgain = value; RaisePropertyChanged("DontAskAgain"); }
        }

        public string DontAskAgainAsChoice
        {
            get
            {
                // Converts the flag to the "Y"/"N" form, with false giving "N".
                return !_dontAskAgain
                    ? "N"
                    : "Y";
            }
        }
    }
}
