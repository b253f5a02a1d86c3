/*
 * Keeps the grid column layout and, for document item grids, the row-details field list, loading
 * both from the service's stored layouts and saving changes back to it. Construction runs
 * Initialize, which reads the schema fields, fills Columns from the stored layout or a default,
 * and subscribes to customizer commands on the shared relay. Flip, Width and Order commands change
 * the columns and trigger a throttled save. Setting Details rebuilds the row-details XAML
 * template. UpdateDetails also triggers a throttled details save. For List layouts each column
 * change is pushed into the list data cache through AdjustCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.Utils;
using Intuit.LORVIVIO.Esd;
using QBPOSShell.Presentation.ItemListCustomizer;

namespace QBPOSShell.ViewModel.Shared
{
    public class ListCustomizer : RegionViewModel, ILayoutReset
    {

        public IList<IListMember> Details
        {
            get { return _details; }
            // Assigning Details always rebuilds RowDetailsTemplate, so the template cannot fall
            // out of step with the field list; it does not raise a change notification itself.
            set { _details = value; UpdateDetailsTemplate(); }
        }

        public DataTemplate RowDetailsTemplate { get; set; }
        public ObservableWrapper<ColumnDefinition> Columns { get; private set; }
        /// <summary>
        /// Only the column with this field id can be saved with a "*" width, and only while
        /// _isStarCondition is set.
        /// </summary>
        public int StarColumnID { get; set; }
        /// <summary>
        /// Pulsed by UpdateDetails; Initialize throttles it so that a burst of detail edits
        /// produces one save.
        /// </summary>
        private readonly Subject<Unit> _whenDetailsUpdated = new Subject<Unit>();

        private ZenvoVel.Logging.Logger _logger;
        private POSService _service;
        protected SchemaType SchemaType;
        private GridLayoutType _layoutType;
        protected IEnumerable<ServiceField> AllFields;
        private readonly string _defaultColumnsResourceName;
        private readonly string _defaultDetailFieldsResourceName;
        private readonly IEnumerable<int> _hyperlinkIDs;
        private readonly Dictionary<string, string> _nameToVisibilityNameMap;
        /// <summary>
        /// Set from the parameter of each StarCondition command; ColumnWidthString reads it when
        /// writing widths.
        /// </summary>
        private bool _isStarCondition;
        private readonly Preferences _prefs;
        /// <summary>
        /// Only the List constructor sets this; in the other layouts it stays null and FieldAllowed
        /// skips the check.
        /// </summary>
        private readonly IList<int> _fieldsToRemove;
        private IList<IListMember> _details;

        public ListCustomizer(POSService service, SchemaType schemaType, ReactiveVM commandRelay, Preferences prefs, IEnumerable<int> fieldsToRemove)
        {
            // This overload builds a List layout; the default-resource names, hyperlink ids and
            // visibility map stay null. IsHyperLink and NameToVisibilityName are written to cope
            // with those nulls in List mode.
            _prefs = prefs;
            _fieldsToRemove = fieldsToRemove.ToList();
            Initialize(service, schemaType, GridLayoutType.List, commandRelay);
        }

        public ListCustomizer(POSService service, SchemaType schemaType, ReactiveVM commandRelay, string defaultResourceKey, IEnumerable<int> hyperlinkIDs, Dictionary<string, string> nameToVisibilityNameMap)
        {
            // The resource names are built from the key, so a key "X" gives
            // "\DefaultLayouts\X.xml" for the columns and "\DefaultLayouts\XDetails.xml" for the
            // details.
            _defaultColumnsResourceName = String.Format("\\DefaultLayouts\\{0}.xml", defaultResourceKey);
            _defaultDetailFieldsResourceName = String.Format("\\DefaultLayouts\\{0}Details.xml", defaultResourceKey);
            _hyperlinkIDs = hyperlinkIDs;
            _nameToVisibilityNameMap = nameToVisibilityNameMap;
            Initialize(service, schemaType, GridLayoutType.DocItems, commandRelay);
        }

        public ListCustomizer(POSService service, SchemaType schemaType, ReactiveVM commandRelay, string defaultResourceKey, Dictionary<string, string> nameToVisibilityNameMap)
        {
            _defaultColumnsResourceName = String.Format("\\DefaultLayouts\\{0}.xml", defaultResourceKey);
            _defaultDetailFieldsResourceName = String.Format("\\DefaultLayouts\\{0}Details.xml", defaultResourceKey);
            // The former-items layout never shows hyperlinks; IsHyperLink also returns false for
            // any layout other than DocItems.
            _hyperlinkIDs = Enumerable.Empty<int>();
            _nameToVisibilityNameMap = nameToVisibilityNameMap;
            Initialize(service, schemaType, GridLayoutType.DocItemsFormer, commandRelay);
        }

        private void Initialize(POSService service, SchemaType schemaType, GridLayoutType layoutType, ReactiveVM commandRelay)
        {
            _logger = new ZenvoVel.Logging.Logger(GetType());
            _service = service;
            SchemaType = schemaType;
            _layoutType = layoutType;
            var schema = SchemaHelper.GetEntitySchema(service, schemaType);
            // List layouts offer the entity's root fields, while item layouts offer the fields of
            // the "ItemList" scope. Both sets are filtered through FieldAllowed and are
            // re-evaluated each time AllFields is enumerated.
            AllFields = _layoutType == GridLayoutType.List ? schema.Root.Fields.Where(FieldAllowed) : schema.Root.GetScopeByName("ItemList").ScopeFields.Cast<ServiceField>().Where(FieldAllowed);
            Columns = new ObservableWrapper<ColumnDefinition>();
            // AllFields must be set before loading, because both layout loaders resolve stored
            // field ids against it.
            LoadLayout();
            if (_layoutType != GridLayoutType.List)
                LoadDetailsLayout();
            // Flip is handled twice: this subscription applies the change, and the one below
            // schedules the save.
            commandRelay.Commands.Where(cmd => cmd.Command == ColumnsCustomizerCommands.Flip).Subscribe(ProcessFlip);
            commandRelay.Commands.Where(cmd =>
                cmd.Command == ColumnsCustomizerCommands.Flip
                || cmd.Command == ColumnsCustomizerCommands.Width
                || cmd.Command == ColumnsCustomizerCommands.Order
                ).MarkHandled().Throttle(TimeSpan.FromSeconds(5)).Subscribe(_ => SaveLayout());
            commandRelay.Commands.Where(cmd => cmd.Command == ColumnsCustomizerCommands.StarCondition).MarkHandled().Subscribe(x => _isStarCondition = (bool)x.Parameter);
            if (_layoutType != GridLayoutType.List)
                _whenDetailsUpdated.Throttle(TimeSpan.FromSeconds(5)).Subscribe(_ => SaveDetailsLayout());
        }

        /// <summary>
        /// Rejects fields whose FieldOptions have the lowest bit set, and fields whose id appears
        /// in _fieldsToRemove.
        /// </summary>
        private bool FieldAllowed(ServiceField fld)
        {
            const int DEFAULT_HIDE_FLAG = 1;
            return ((int)fld.FieldOptions & DEFAULT_HIDE_FLAG) == 0 &&
                    (_fieldsToRemove == null || _fieldsToRemove.IndexOf((int)fld.FieldId) < 0);
        }

        public IEnumerable<ColumnDefinition> AvailableFields
        {
            get
            {
                // The join drops any column whose field is not in AllFields. The surviving fields
                // are ordered by column position.
                IEnumerable<ServiceField> usedFlds = from a in Columns.Join(AllFields, c => c.FieldId, fld => fld.FieldId, (c, fld) => new { c = c, fld = fld })
                                                     orderby a.c.Position
                                                     select a.fld;
                // Fields already in the grid come first, in column order and marked IsDesignedIn;
                // every remaining allowed field follows, sorted by caption.
                return
                    usedFlds.Select(fld => new ColumnDefinition(fld, _layoutType == GridLayoutType.DocItems) { IsDesignedIn = true })
                    .Concat(AllFields.Except(usedFlds).OrderBy(fld => fld.Caption).Select(fld => new ColumnDefinition(fld, _layoutType == GridLayoutType.DocItems)));
            }
        }

        private bool IsHyperLink(int fieldId)
        {
            return _layoutType == GridLayoutType.DocItems && _hyperlinkIDs.Contains(fieldId);
        }

        /// <summary>
        /// The join keeps the order of ids, so the details appear as stored. Unused fields follow
        /// in AllFields order, not sorted, and only the listed ones are marked IsDesignedIn.
        /// </summary>
        private IList<IListMember> DetailsFromIDs(IEnumerable<int> ids)
        {
            var usedFlds = from id in ids
                           join fld in AllFields on id equals fld.FieldId
                           select fld;
            return
                usedFlds.Select(fld => new ColumnDefinition(fld, _layoutType == GridLayoutType.DocItems) { IsDesignedIn = true })
                    .Concat(AllFields.Except(usedFlds).Select(fld => new ColumnDefinition(fld, _layoutType == GridLayoutType.DocItems))).Cast<IListMember>().ToList();
        }

        private void ProcessFlip(ExecutedRoutedEventArgs args)
        {
            var laf = (ColumnDefinition)args.Parameter;
            // Columns are matched by caption, not field id.
            var foundLaf = Columns.FirstOrDefault(c => c.Caption == laf.Caption);
            if (foundLaf != null)
            {
                // An existing column is removed only while more than one remains, so the grid
                // always keeps at least one column.
                if (Columns.Count > 1) Columns.Remove(foundLaf);
            }
            else
            {
                // New columns go after the current last position; with positions 0, 1 and 4 the
                // new one gets 5, and an empty grid starts at 0.
                laf.Position = Columns.Count == 0 ? 0 : (Columns.Max(cd => cd.Position) + 1);
                Columns.Add(laf);
            }
            AdjustCache();
            RaisePropertyChanged("AvailableFields");
        }

        private string LayoutName()
        {
            // An Invoice list gives the entity name alone; item grids add "Items", and the
            // former-items grid adds "ItemsFormer".
            return SchemaHelper.GetEntityName(SchemaType) + (_layoutType != GridLayoutType.List ? "Items" : "") + (_layoutType == GridLayoutType.DocItemsFormer ? "Former" : "");
        }

        private string DetailsLayoutName()
        {
            return LayoutName() + "Details";
        }

        private void LoadLayout()
        {
            string layoutAsXml = _service.RESTQuery("layout/" + LayoutName());
            try
            {
                // Any parse or number error lands in the catch below. Columns added before the
                // failure are discarded because DefaultLayout clears Columns first.
                ColumnsFromXML(layoutAsXml);
                if (Columns.Count != 0) AdjustCache();
            }
            catch (Exception)
            {
                DefaultLayout();
                return;
            }
            // A missing stored layout, one without a columns element, or one whose fields are all
            // unknown or hidden also falls back to the default.
            if (Columns.Count == 0) DefaultLayout();
        }

        private void ColumnsFromXML(string xmlString)
        {
            if (xmlString == null) return;
            // The string is parsed as an XML root that must contain a "columns" child; without it,
            // nothing is added.
            var colsEl = XElement.Parse(xmlString).Element("columns");
            if (colsEl == null) return;
            // Entries that ColumnFromXml rejects come back as null and are skipped; the rest are
            // added in position order.
            var layoutedFields = colsEl.Elements("column").Select(ColumnFromXml).Where(x => x != null).OrderBy(cd => cd.Position);
            layoutedFields.ForEach(col => Columns.Add(col));
        }

        private IEnumerable<int> DetailIDsFromXML(string xmlString)
        {
            if (xmlString == null) return null;
            XElement fieldsEl = XElement.Parse(xmlString).Element("fields");
            if (fieldsEl == null) return null;
            // The result is lazy, so each XML field is parsed only when the sequence is
            // enumerated. Parse errors therefore surface at the caller's Count() or join, not
            // here.
            return fieldsEl.Elements("field").Select(DetailFromXml).Where(x => x != null).Cast<int>();
        }

        private void LoadDetailsLayout()
        {
            string layoutAsXml = _service.RESTQuery("layout/" + DetailsLayoutName());
            try
            {
                var detailIDs = DetailIDsFromXML(layoutAsXml);
                // Count() enumerates the lazy sequence inside this try, so malformed ids fall
                // through to the default details layout.
                if (detailIDs == null || detailIDs.Count() == 0)
                    DefaultDetailsLayout();
                else
                    Details = DetailsFromIDs(detailIDs);
            }
            catch (Exception)
            {
                DefaultDetailsLayout();
                return;
            }
        }

        private void AdjustCache()
        {
            // Only List layouts feed the list data cache; item grids return at once.
            if (_layoutType != GridLayoutType.List) return;
            // The cache is refreshed only when SetCustomListFields returns true for the new column
            // names.
            if (SchemaHelper.SetCustomListFields(SchemaType, SchemaHelper.GetEntityName(SchemaType) + "list", Columns.Select(cd => cd.Name).ToList()))
            {
                ListDataCache.GetEntityCache(_service, SchemaType).RefreshCache();
            }
        }

        private ColumnDefinition ColumnFromXml(XElement el)
        {
            // int.Parse throws on a missing or non-numeric id or position; LoadLayout catches this
            // and falls back to the default layout.
            int fldId = int.Parse(el.ElementString("id"));
            string widthStr = el.ElementString("width");
            int position = int.Parse(el.ElementString("position"));
            return ColumnFromIdWidthPosition(fldId, widthStr, position);
        }

        private ColumnDefinition ColumnFromIdWidthPosition(int fldId, string widthStr, int position)
        {
            var fld = AllFields.FirstOrDefault(x => x.FieldId == fldId);
            // Stored ids that are no longer in AllFields, or whose field now has the default-hide
            // bit set, yield null and are dropped by the caller.
            if (fld == null) return null;
            const int DEFAULT_HIDE_FLAG = 1;
            if (((int)fld.FieldOptions & DEFAULT_HIDE_FLAG) != 0) return null;
            var isStar = widthStr == "*";
            // A "*" width is stored as 1 with IsStar set. Any other value must parse as an
            // integer.
            int width = isStar ? 1 : int.Parse(widthStr);
            return new ColumnDefinition
                       {
                           FieldId = fldId,
                           Width = width,
                           IsStar = isStar,
                           Position = position,
                           Caption = fld.Caption,
                           FieldLength = fld.FieldLength,
                           IsSortable = fld.IsSortable,
                           FieldType = fld.FieldType,
                           ExtFieldType = fld.ExtType,
                           Name = (_layoutType == GridLayoutType.DocItems ? "Data." + fld.Name : fld.Name),
                           IsHyperlink = IsHyperLink(fldId),
                           LookupType = fld.IsLookup ? (fld.ExtFieldType == FieldExtType.Formula ? FieldLookupType.CalculatedLookup : FieldLookupType.BasicLookup) : FieldLookupType.None
                       };
        }

        /// <summary>
        /// Applies the same unknown-field and hide-bit filters as ColumnFromIdWidthPosition, but
        /// keeps only the id.
        /// </summary>
        private int? DetailFromXml(XElement el)
        {
            int fldId = int.Parse(el.ElementString("id"));
            var fld = AllFields.FirstOrDefault(x => x.FieldId == fldId);
            if (fld == null) return null;
            const int DEFAULT_HIDE_FLAG = 1;
            if (((int)fld.FieldOptions & DEFAULT_HIDE_FLAG) != 0) return null;
            return fldId;
        }

        protected void DefaultLayout()
        {
            try
            {
                Columns.Clear();
                if (_layoutType != GridLayoutType.List)
                {
                    // Item grids read their defaults from the embedded resource named in the
                    // constructor.
                    ColumnsFromXML(_defaultColumnsResourceName.LoadStringFromResource());
                } else {
                    Columns.Clear();
                    var listSchema = ListDataCache.GetEntityCache(_service, SchemaType).Schema;
                    // List defaults are every captioned, allowed field of the cached list schema
                    // except its key field.
                    var layoutedFields = listSchema.Root.Fields.Where(fld => !String.IsNullOrEmpty(fld.Caption) && fld.Name != listSchema.Key && FieldAllowed(fld))
                            .Select(fld => new ColumnDefinition(fld, false) { IsHyperlink = IsHyperLink(fld.FieldId) })
                        .Union(ExtraDefaults(), new ColDefIDComparer());
                    layoutedFields.ForEach(fld => Columns.Add(fld));
                    AdjustCache();
                }
            }
            catch (Exception x)
            {
                // Failures are only logged, so Columns can stay empty or partly filled after a
                // failed default load.
                _logger.Error(x);
            }
        }

        private IEnumerable<ColumnDefinition> ExtraDefaults()
        {
            if (_layoutType == GridLayoutType.List)
            {
                if (SchemaType == SchemaType.Invoice)
                {
                    // An Invoice list adds one column for each store, using ids from Store1ID
                    // upward for StoreCount fields; with three stores that is Store1ID, Store1ID+1
                    // and Store1ID+2. Each column is 80 wide, and ids not found in AllFields are
                    // dropped.
                    return Enumerable.Range(SchemaHelper.Store1ID, _prefs.Stores.StoreCount).Select(x => ColumnFromIdWidthPosition(x, "80", 0)).Where(x => x != null);
                }

            }
            return Enumerable.Empty<ColumnDefinition>();
        }

        private string ColumnWidthString(ColumnDefinition column)
        {
            if (column.FieldId == StarColumnID && _isStarCondition) {
                return "*";
            }
            // The cast drops any fractional part of the width before it is written.
            return ((int)column.Width).ToString();
        }

        private void SaveLayout()
        {
            var colsEl = new XElement("columns",
                                      from cd in Columns
                                      select new XElement("column",
                                                          new XElement("id", cd.FieldId),
                                                          new XElement("width", ColumnWidthString(cd)),
                                                          new XElement("position", cd.Position)
                                          )
                          );
            // Columns are posted as id, width and position elements in their current order, under
            // the name LayoutName gives.
            _service.RESTQuery("post layout/" + LayoutName() + " " + colsEl.ToString());
            _logger.Debug("Layout saved");
        }

        private void SaveDetailsLayout()
        {
            var colsEl = new XElement("fields",
                from cd in Details.Where(x => x.IsDesignedIn).Select(x => (ColumnDefinition)x)
                select new XElement("field",
                    new XElement("id", cd.FieldId)
                )
            );
            _service.RESTQuery("post layout/" + DetailsLayoutName() + " " + colsEl.ToString());
            _logger.Debug("Details Layout saved");
        }

        private void DefaultDetailsLayout()
        {
            string layoutAsXml = _defaultDetailFieldsResourceName.LoadStringFromResource();
            var detailIDs = DetailIDsFromXML(layoutAsXml);
            // An empty or field-less default resource leaves no field designed in, while every
            // allowed field is still listed.
            if (detailIDs == null || detailIDs.Count() == 0)
                detailIDs = new List<int>();
            Details = DetailsFromIDs(detailIDs);
        }

        public void UpdateDetailsTemplate()
        {
            string fieldsXAML = String.Concat(
                Details.Select(x => (ColumnDefinition)x).Where(x => x.IsDesignedIn).Select(ColDefToDetailsTemplate));
            // For any schema other than Sale, the Sale view namespace in the template is swapped
            // for the Receiving one. The placeholder comment is replaced by the generated
            // TextBlocks.
            Func<String, String> modifierFunc = (input) => input.Replace("QBPOSShell.View.Sale", SchemaType == SchemaType.Sale ? "QBPOSShell.View.Sale" : "QBPOSShell.View.Receiving").Replace("<!--Fields-->", fieldsXAML);
            // DocItems grids use DocItemTemplate.xaml, and every other layout uses
            // DocItemTemplateFormer.xaml.
            RowDetailsTemplate = _layoutType == GridLayoutType.DocItems ? (DataTemplate)"/DynamicTemplates/DocItemTemplate.xaml".LoadXamlFromResource(modifierFunc) : (DataTemplate)"/DynamicTemplates/DocItemTemplateFormer.xaml".LoadXamlFromResource(modifierFunc);
        }
        private string ColDefToDetailsTemplate(ColumnDefinition col)
        {
            // Doubled braces survive String.Format as literal braces. Here {0} is the binding
            // path, {1} the StringFormat clause and {2} the visibility binding path.
            const String bindingTemplate = @"<TextBlock Margin=""12,0,0,2"" VerticalAlignment=""Bottom"" Text=""{{Binding {0}, {1}}}"" Visibility=""{{Binding {2}, Converter={{StaticResource NZVC}}}}""/>";
            // For example, Name "Data.Qty", caption "Qty" and DisplayFormat "N2" produce
            // Text="{Binding Data.Qty, StringFormat='Qty: {0:N2}'}".
            string displayTemplateString = String.IsNullOrEmpty(col.DisplayFormat) ? "" : ":" + col.DisplayFormat;
            // The caption is escaped so commas, braces, quotes and markup characters stay literal text.
            string bindingString = "StringFormat='" + EscapeCaption(col.Caption) + ": {0" + displayTemplateString + "}'";
            return String.Format(bindingTemplate, col.Name, bindingString, NameToVisibilityName(col.Name));
        }

        private static string EscapeCaption(string caption)
        {
            // Braces are doubled first, so the binding's StringFormat treats them as text; a
            // caption "A{B" becomes "A{{B". A null caption becomes empty.
            string formatSafe = (caption ?? "").Replace("{", "{{").Replace("}", "}}");
            var sb = new System.Text.StringBuilder();
            foreach (char c in formatSafe)
            {
                // Backslash-escaping keeps the markup-extension parser from reading quotes, braces
                // or commas as syntax; "A{{B" becomes "A\{\{B" and "Qty, ea" becomes "Qty\, ea".
                if ("\\'{},".IndexOf(c) >= 0) sb.Append('\\');
                sb.Append(c);
            }
            // The XML escape lets the text sit inside the XAML attribute. XML parsing undoes it
            // before the markup extension sees the backslashes.
            return System.Security.SecurityElement.Escape(sb.ToString());
        }

        private string NameToVisibilityName(string name)
        {
            if (_nameToVisibilityNameMap != null && _nameToVisibilityNameMap.ContainsKey(name))
                return _nameToVisibilityNameMap[name];
            // Names without an entry in the map, or any name when there is no map, bind visibility
            // to the field's own path.
            return name;
        }

        public void UpdateDetails()
        {
            UpdateDetailsTemplate();
            // RaisePropertyChanged is needed here because the RowDetailsTemplate setter does not
            // notify the view.
            RaisePropertyChanged("RowDetailsTemplate");

            // Sending on the subject starts the five-second throttle that leads to
            // SaveDetailsLayout.
            _whenDetailsUpdated.OnNext(new Unit());
        }

        public IList<IListMember> ResetLayout()
        {
            // Only the details layout is reset; the stored column layout is left as it is.
            _service.RESTQuery("delete layout/" + DetailsLayoutName());
            // Once the stored layout is deleted, reloading normally falls back to the default
            // details resource. The returned list is the new Details.
            LoadDetailsLayout();
            _logger.Debug("Details Layout reset");
            return Details;
        }

    }
}
