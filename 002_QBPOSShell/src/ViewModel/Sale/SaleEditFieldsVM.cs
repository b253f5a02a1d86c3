/*
 * Edits one field of a sale (promo code, comments, price level, tax area or document date) inside
 * an input dialog and reports the edited value back to the POS service. ArgsUpdated picks the
 * field from the dialog's input key and then seeds that field from the default value. Parameters
 * later returns a single pair: the field's name and its current value. For price level and tax
 * area, the commands set the value and call ProcessInput themselves, so the dialog offers only a
 * Close choice; the other fields are finished with the dialog's own OK button, which is relabelled
 * "Save".
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace QBPOSShell.ViewModel.Sale
{
    internal class SaleEditFieldsVM : InputVM
    {
        private readonly IComponentContext _context;
        private readonly POSService _posService;
        /// <summary>
        /// Resolved once in the constructor; supplies the active tax locations and the price level
        /// names.
        /// </summary>
        private readonly Intuit.LORVIVIO.QBPOSInterop.Preferences _prefs;

        private SaleEditSingleFieldsType _fieldTypeForEdit;
        private string _promoCodeValue;
        private DateTime _docDateValue;
        private string _commentsValue;
        private string _currentPriceLevel;
        private string _currentTaxArea;
        private string _newTaxArea;
        /// <summary>
        /// Stays false unless the field is TaxArea, which also decides the OK text in
        /// SetInitialValue and the choices in Choices.
        /// </summary>
        private bool _showTaxLocationsAsButtons;

        public SaleEditFieldsVM(IComponentContext context, POSService posService)
        {
            _context = context;
            _posService = posService;

            TaxLocations = new List<TaxLocation>();
            TaxLocationNames = new ObservableCollection<string>();

            SelectTaxLocation = new DelegatingCommand { ExecuteRequested = ExecuteSelectTaxLocation };
            SelectPriceLevel = new DelegatingCommand { ExecuteRequested = ExecuteSelectPriceLevel };

            _prefs = context.Resolve<Intuit.LORVIVIO.QBPOSInterop.Preferences>();
        }

        /// <summary>
        /// Matches the input key against each enum name, e.g. "TaxArea" selects
        /// SaleEditSingleFieldsType.TaxArea; if no name matches, FieldTypeForEdit keeps its
        /// previous value.
        /// </summary>
        public override void ArgsUpdated()
        {
            var values = Enum.GetValues(typeof(SaleEditSingleFieldsType));

            foreach (var value in values)
            {
                if (Args.InputKey == value.ToString())
                {
                    FieldTypeForEdit = (SaleEditSingleFieldsType)value;
                    break;
                }

            }

            // Has to run after the field type is set, because the switch in SetInitialValue
            // depends on it.
            SetInitialValue();
        }

        private void SetInitialValue()
        {
            switch (FieldTypeForEdit)
            {
                case SaleEditSingleFieldsType.PromoCode:
                    PromoCodeValue = Args.DefaultValue;
                    break;
                case SaleEditSingleFieldsType.Comments:
                    CommentsValue = Args.DefaultValue;
                    break;

                case SaleEditSingleFieldsType.PrcLvlFormOnly:
                    CurrentPriceLevel = Args.DefaultValue;
                    break;
                case SaleEditSingleFieldsType.TaxArea:
                    CurrentTaxArea = Args.DefaultValue;
                    // NewTaxArea begins equal to the current area, so closing without a pick still
                    // reports the old area.
                    NewTaxArea = CurrentTaxArea;

                    // An entry named Exempt is placed ahead of the active locations and counts
                    // toward the limit of 20.
                    var availLocs = _prefs.Taxes.TaxLocations.Where(loc => loc.Active).StartWith(new TaxLocation { Name = "Exempt" });
                    // Example: 19 active locations plus Exempt gives 20, so they appear as
                    // buttons; 20 active locations gives 21, so they do not.
                    ShowTaxLocationsAsButtons = (availLocs.Count() <= 20);

                    TaxLocations.AddRange(availLocs);
                    availLocs.ForEach(el => TaxLocationNames.Add(el.Name));
                    break;
                case SaleEditSingleFieldsType.DocDate:
                    // Convert.ToDateTime throws FormatException when the default value cannot be
                    // parsed as a date.
                    DocDateValue = Convert.ToDateTime(Args.DefaultValue);
                    break;
            }

            // the input box can't display save button and taxlocations list at the same time,
            // if we are exceeding the buttons count we need to display Save button instead because it is faster
            if (!ShowTaxLocationsAsButtons && FieldTypeForEdit != SaleEditSingleFieldsType.PrcLvlFormOnly)
                ((InputDlgVM)Parent).OKText = "Save";
        }

        /// <summary>
        /// Returns the value for the selected field; an unmatched type yields an empty string.
        /// </summary>
        private string GetResult()
        {
            switch (FieldTypeForEdit)
            {
                case SaleEditSingleFieldsType.PromoCode:
                    return PromoCodeValue;
                case SaleEditSingleFieldsType.Comments:
                    return CommentsValue;
                case SaleEditSingleFieldsType.TaxArea:
                    return NewTaxArea;
                case SaleEditSingleFieldsType.PrcLvlFormOnly:
                    return CurrentPriceLevel;
                case SaleEditSingleFieldsType.DocDate:
                    // "s" is the sortable yyyy-MM-ddTHH:mm:ss pattern, so the result does not
                    // depend on the culture.
                    return DocDateValue.ToString("s");
                default:
                    return "";
            }
        }

        public SaleEditSingleFieldsType FieldTypeForEdit
        {
            get { return _fieldTypeForEdit; }
            set
            {
                _fieldTypeForEdit = value;
                RaisePropertyChanged("FieldTypeForEdit");
            }
        }

        public override IEnumerable<Tuple<string, string>> Parameters()
        {
            // Example: editing the promo code yields ("PromoCode", PromoCodeValue).
            yield return Tuple.Create(_fieldTypeForEdit.ToString(), GetResult());
        }

        public override IEnumerable<InputChoice> Choices()
        {
            // do this because the input box does not allow to show buttons + texboxes at the same time
            if (ShowTaxLocationsAsButtons)
            {
                // Choosing a location button calls ProcessInput through ExecuteSelectTaxLocation,
                // so only a cancel choice is needed here.
                return new List<InputChoice>
                {
                    new InputChoice { Caption = "Close", IsCancel = true },
                };
            }

            // Price Level display has no OK text only close button
            if (FieldTypeForEdit == SaleEditSingleFieldsType.PrcLvlFormOnly)
            {
                return new List<InputChoice>
                {
                    new InputChoice { Caption = "Close", IsCancel = true },
                };
            }

            return base.Choices();
        }

        public string PromoCodeValue
        {
            get { return _promoCodeValue; }
            set
            {
                _promoCodeValue = value;
                RaisePropertyChanged("PromoCodeValue");
            }
        }

        public DateTime DocDateValue
        {
            get { return _docDateValue; }
            set
            {
                _docDateValue = value;
                RaisePropertyChanged("DocDateValue");
            }
        }

        public string CommentsValue
        {
            get { return _commentsValue; }
            set
            {
                _commentsValue = value;
                RaisePropertyChanged("CommentsValue");
            }
        }

        public string CurrentPriceLevel
        {
            get { return _currentPriceLevel; }
            set
            {
                _currentPriceLevel = value;
                RaisePropertyChanged("CurrentPriceLevel");
            }
        }

        public string CurrentTaxArea
        {
            get { return _currentTaxArea; }
            set
            {
                _currentTaxArea = value;
                RaisePropertyChanged("CurrentTaxArea");
            }
        }

        public string NewTaxArea
        {
            get { return _newTaxArea; }
            set
            {
                _newTaxArea = value;
                RaisePropertyChanged("NewTaxArea");
            }
        }

        /// <summary>
        /// Five fixed slots with indexes 0 to 4.
        /// </summary>
        public string PriceLevelName0 => GetPriceLevelName(0);
        public string PriceLevelName1 => GetPriceLevelName(1);
        public string PriceLevelName2 => GetPriceLevelName(2);
        public string PriceLevelName3 => GetPriceLevelName(3);
        public string PriceLevelName4 => GetPriceLevelName(4);

        /// <summary>
        /// Uses the first price level with a matching Index; if there is none, or its name is
        /// empty, it returns e.g. "Price Level 3".
        /// </summary>
        private string GetPriceLevelName(int index)
        {
            var pName = _prefs.PriceLevels.Where(el => el.Index == index).FirstOrDefault();
            string result = pName?.PriceLevelName;

            if (string.IsNullOrEmpty(result))
                result = "Price Level " + index;

            return result;
        }

        public DelegatingCommand SelectPriceLevel { get; set; }
        /// <summary>
        /// The command parameter must be a string; text that is not a number, or an index with no
        /// price level, does nothing.
        /// </summary>
        private void ExecuteSelectPriceLevel(object obj)
        {
            if (!int.TryParse((string)obj, out var index)) return;

            var pName = _prefs.PriceLevels.Where(el => el.Index == index).FirstOrDefault();
            if (pName != null)
            {
                // The name is set before ProcessInput so that GetResult returns the new level.
                CurrentPriceLevel = pName.PriceLevelName;
                _posService.ProcessInput(this);
            }
        }

        public bool ShowTaxLocationsAsButtons
        {
            get { return _showTaxLocationsAsButtons; }
            set
            {
                _showTaxLocationsAsButtons = value;
                RaisePropertyChanged("ShowTaxLocationsAsButtons");
            }
        }

        public List<TaxLocation> TaxLocations { get; set; }

        public DelegatingCommand SelectTaxLocation { get; set; }
        private void ExecuteSelectTaxLocation(object obj)
        {
            if (obj != null)
            {
                // NewTaxArea is assigned before ProcessInput so that Parameters reports the chosen
                // name.
                NewTaxArea = (string)obj;
                _posService.ProcessInput(this);
            }
        }

        public ObservableCollection<string> TaxLocationNames { get; set; }
    }
}
