/*
 * Backs the inventory style editor. EditStyleEntityVM wraps an EditStyleVM record and turns
 * pivot-table edits, template choices and department names into REPL command strings sent to
 * POSService under the ItemStyle state. After each read, EditStyleVM rebuilds the attribute and
 * size axes from the AttrDim and SizeDim fields. It also chooses which quantity field the matrix
 * shows for each store, and loads the style pictures with placeholder fallbacks. Each picture
 * command sends a MatrixPicture command and then calls GetPicture, which re-queries all three
 * images and makes WPF recheck command availability. EditInventoryStylePictureVM only carries the
 * shared EditStyleVM into the picture overlay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media.Imaging;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.Lookup;
using QBPOSShell.Presentation.PivotTable;
using MatrixData = QBPOSShell.Presentation.PivotTable.MatrixData;

namespace QBPOSShell.ViewModel.Inventory
{
    /// <summary>
    /// Entity view model for one style. Its Data is the EditStyleVM built in the constructor, which
    /// ExecuteShowPicture relies on when it casts Data back.
    /// </summary>
    public class EditStyleEntityVM : EntityVM
    {
        /// <summary>
        /// Same state path as EditStyleVM.State; every REPL command sent from this class is
        /// addressed to it.
        /// </summary>
        internal const string State = "QBPOS\\InventoryItem\\ItemStyle";
        readonly Preferences _preferences;
        readonly IComponentContext _context;
        readonly DepartmentLookup _deptLookup;
        readonly List<Scale> _scales;
        /// <summary>
        /// Selected position in _scales. Position 0 is always the placeholder template that
        /// ReadStyleTemplates inserts.
        /// </summary>
        int _scaleIndex;

        public OverlayManager Overlay { get; private set; }
        //
        // Manage templates toolbar command
        public DelegatingCommand ManageTemplates { get; private set; }
        //
        // Show picture view
        public DelegatingCommand ShowPicture { get; set; }

        public EditStyleEntityVM(IComponentContext context, DepartmentLookup deptLookup)
            : base(context.Resolve<POSService>(), EditStyleEntityVM.State, new EditStyleVM(context))
        {
            _context = context;
            _preferences = context.Resolve<Preferences>();
            Overlay = new OverlayManager(context) { Name = "Style Editing Overlay" };
            EntityName = "Style";
            // Subscribe to pivot table events
            Reactive.Commands.Where(cmd => (object)cmd.Command == (object)PivotTable.AxisModified).Subscribe(AxisModified);
            // Casting to object makes == a reference comparison, so only the exact PivotTable
            // command instances pass these filters: one is routed to AxisModified and the other to
            // CellModified.
            Reactive.Commands.Where(cmd => (object)cmd.Command == (object)PivotTable.CellModified).Subscribe(CellModified);
            _scales = new List<Scale>();
            Scales = new ObservableWrapper<Scale>(_scales);
            // ReadStyleTemplates also sets ScaleIndex to 0, so constructing this view model
            // already sends an ApplyStyleTemplate command for the placeholder entry.
            ReadStyleTemplates();

            _deptLookup = deptLookup;

            ManageTemplates = new DelegatingCommand { ExecuteRequested = ExecuteManageTemplates };

            ShowPicture = new DelegatingCommand { ExecuteRequested = ExecuteShowPicture };

            // Department is derived from the DCSName field, so it is re-announced after every read
            // to make the view re-resolve the name.
            Data.NotifyRead.Subscribe(_ => {
                RaisePropertyChanged("Department");
            }).AddToDisposer(this);
        }

        public override void Dispose()
        {
            // The overlay is owned by this view model and is released before base disposal.
            Overlay.Dispose();
            base.Dispose();
        }

        public IEnumerable<string> Departments
        {
            get
            {
                return _deptLookup.LookupList.Select(de => de.Name);
            }
        }

        /// <summary>
        /// DCSName holds a department SID as text when a match is known, otherwise raw text.
        /// Example with an entry SID 12 named Shoes: a field value of 12 reads as Shoes, and
        /// setting Shoes stores 12. Setting Misc, which matches no name, stores Misc unchanged. A
        /// field that is not a number, or a number with no matching entry, is shown as is.
        /// </summary>
        public string Department
        {
            get
            {
                long sid;
                string val = (string)Data.GetFieldValue("DCSName");
                if (!long.TryParse(val, out sid))
                    return val;
                DepartmentLookupEntry lent = _deptLookup.LookupList.FirstOrDefault(d => d.SID == sid);
                if (lent != null)
                    return lent.Name;
                return val;
            }
            set
            {
                DepartmentLookupEntry lent = _deptLookup.LookupList.FirstOrDefault(d => d.Name == value);
                Data.SetFieldValue("DCSName", lent == null ? value : lent.SID.ToString());
            }
        }

        /// <summary>
        /// With at least one picture, the overlay opens on the same EditStyleVM. With none, it
        /// falls through to the assign command with no parameter, which targets picture 1, but only
        /// if that command's access check allows it.
        /// </summary>
        private void ExecuteShowPicture(object obj)
        {
            var styledata = (EditStyleVM)Data;
            if (styledata.IsImageExists)
            {
                Overlay.ShowViewModel("", new EditInventoryStylePictureVM(styledata));
            }
            else if (styledata.AssignPictureCommand.CanExecute(null))
            {
                styledata.AssignPictureCommand.Execute(null);
            }
        }

        private void ExecuteManageTemplates(object obj)
        {
            // When the template manager succeeds, the callback runs on the dispatcher. It reloads
            // preferences and rebuilds the template list, which resets the selection to the
            // placeholder.
            Service.REPLCommand(new REPLCommand(EditStyleEntityVM.State, "ManageStyleTemplates"))
                .ObserveOnDispatcher().OnSuccess().Subscribe(args => {
                _preferences.LoadData();
                ReadStyleTemplates();
            });
        }

        public ObservableWrapper<Scale> Scales { get; private set; }

        /// <summary>
        /// Rebuilds _scales from preferences with a placeholder of ID 0 at the front, so three
        /// stored scales give four entries. Scales is raised as a Reset because entries were
        /// changed on the list directly, and then the selection is forced back to 0.
        /// </summary>
        private void ReadStyleTemplates()
        {
            _scales.Clear();
            foreach (var eScale in _preferences.Scales)
            {
                _scales.Add(eScale);
            }
            _scales.Insert(0, new Scale { ID = 0, Name = "Style Template" });
            Scales.RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            ScaleIndex = 0;
            // Raised here because the ScaleIndex setter raises no change notification itself.
            RaisePropertyChanged("ScaleIndex");
        }

        public int ScaleIndex
        {
            get { return _scaleIndex; }
            // Every assignment sends ApplyStyleTemplate with the scale's ID, even when the value
            // is unchanged; for example, index 2 holding a scale with ID 7 sends
            // ApplyStyleTemplate 7. Out-of-range values are stored but send nothing.
            set
            {
                _scaleIndex = value;
                // Apply selected stlye template
                if ((_scaleIndex >= 0) && (_scaleIndex < _scales.Count))
                {
                    int packID = _scales[_scaleIndex].ID;
                    string command = string.Format("ApplyStyleTemplate {0}", packID);
                    Service.REPLCommand(State, command);
                }
            }
        }

        /// <summary>
        /// Turns a pivot axis edit into a SetStyleAttribute command (X axis) or a SetStyleSize
        /// command (Y axis). Example: an existing node with Criteria Red renamed to Crimson sends
        /// SetStyleAttribute %02OLD=Red%02%01%02NEW=Crimson%02. With an empty header only the OLD
        /// part is sent. An addition node sends an empty OLD plus NEW, and an insert node sends
        /// only NEW. Any other node type builds no command, so nothing is sent.
        /// </summary>
        void AxisModified(System.Windows.Input.ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            if (executedRoutedEventArgs == null)
                return;
            if (executedRoutedEventArgs.Parameter == null)
                return;

            AxisNodeModified anm = executedRoutedEventArgs.Parameter as AxisNodeModified;

            if ((object)anm == null)
                return;

            var cmdName = (anm.IsAxisX) ? "SetStyleAttribute" : "SetStyleSize";

            string cmd = null;
            if (anm.Axis.NodeType == MatrixData.DimensionType.Node)
            {
                if (string.IsNullOrEmpty(anm.Axis.Header))
                {
                    cmd = string.Format("{0} %02OLD={1}%02", cmdName, anm.Axis.Criteria);
                }
                else
                {
                    cmd = string.Format("{0} %02OLD={1}%02%01%02NEW={2}%02", cmdName, anm.Axis.Criteria, anm.Axis.Header);
                }
            }
            else if (anm.Axis.NodeType == MatrixData.DimensionType.AdditionNode)
            {
                cmd = string.Format("{0} %02OLD=%02%01%02NEW={1}%02", cmdName, anm.Axis.Header);
            }
            else if (anm.Axis.NodeType == MatrixData.DimensionType.InsertNode)
            {
                cmd = string.Format("{0} %02NEW={1}%02", cmdName, anm.Axis.Header);
            }
            if (!string.IsNullOrEmpty(cmd))
                Service.REPLCommand(State, cmd);
        }

        /// <summary>
        /// Sends the new quantity for one matrix cell. Cells on an insert row or column are
        /// ignored, and an addition axis contributes an empty value. Example: attribute Red, size
        /// 10 and value 3 give SetMatrixQty %02ATTR=Red%02%01%02SIZE=10%02%01%02QTY=3%02.
        /// </summary>
        void CellModified(System.Windows.Input.ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            if (executedRoutedEventArgs == null)
                return;
            if (executedRoutedEventArgs.Parameter == null)
                return;

            var cmi = executedRoutedEventArgs.Parameter as DataCellModifiedInfo;
            if ((object)cmi == null)
                return;

            if ((cmi.AxisX.NodeType == MatrixData.DimensionType.InsertNode) || (cmi.AxisY.NodeType == MatrixData.DimensionType.InsertNode))
                return;

            string attr = (cmi.AxisX.NodeType == MatrixData.DimensionType.AdditionNode) ? "" : cmi.AxisX.Criteria;
            string size = (cmi.AxisY.NodeType == MatrixData.DimensionType.AdditionNode) ? "" : cmi.AxisY.Criteria;

            string cmd = string.Format("SetMatrixQty %02ATTR={0}%02%01%02SIZE={1}%02%01%02QTY={2}%02", attr, size, cmi.NewValue);
            Service.REPLCommand(State, cmd);
        }
    }

    /// <summary>
    /// Record data for one style: axis lists, quantity view choices and picture state, plus the
    /// commands that change pictures.
    /// </summary>
    public class EditStyleVM : ServiceData
    {

        internal const string State = "QBPOS\\InventoryItem\\ItemStyle";
        readonly IComponentContext _context;
        readonly POSService _service;
        readonly Preferences _preferences;
        readonly Intuit.LORVIVIO.QBPOSInterop.ACL.AccessControlList _acl;
        readonly List<AxisNodeConfig> _attributes;
        readonly List<AxisNodeConfig> _sizes;
        /// <summary>
        /// Each entry is (field name, display label, store number); store number 0 marks the
        /// all-stores total.
        /// </summary>
        readonly List<Tuple<string, string, int>> _factFields;
        int _factIndex;

        /// <summary>
        /// Placeholder images are loaded once here, and GetPicture swaps them in whenever a picture
        /// is missing.
        /// </summary>
        public EditStyleVM(IComponentContext context)
            : base(null, SchemaHelper.GetEntitySchema(context.Resolve<POSService>(), SchemaType.Style), context.Resolve<POSService>())
        {
            _context = context;
            _service = context.Resolve<POSService>();
            _preferences = context.Resolve<Preferences>();
            _acl = context.Resolve<Intuit.LORVIVIO.QBPOSInterop.ACL.AccessControlList>();

            _attributes = new List<AxisNodeConfig>();
            _sizes = new List<AxisNodeConfig>();
            _factFields = new List<Tuple<string, string, int>>();

            // Create image containers
            var src3 = new Uri("pack://application:,,,/QBPOSShell.Presentation;Component/Image/No item picture with rights 75x75.bmp");
            NoPictureClick = BitmapFrame.Create(src3);
            var src2 = new Uri("pack://application:,,,/QBPOSShell.Presentation;Component/Image/No item picture no rights 75x75.bmp");
            NoPicture = BitmapFrame.Create(src2);
            var src4 = new Uri("pack://application:,,,/QBPOSShell.Presentation;Component/Image/No item picture with rights 292x292.bmp");
            NoPictureClickBig = BitmapFrame.Create(src4);
            var src1 = new Uri("pack://application:,,,/QBPOSShell.Presentation;Component/Image/No item picture no rights 292x292.bmp");
            NoPictureBig = BitmapFrame.Create(src1);

            // Builds the quantity view list from the store count. No stores gives one entry on
            // QBQty1, and one store gives its own QBQty field. With more stores, for example store
            // 2 current among stores 1 to 3, the entries are TotOnHnd, QBQty2, QBQty1, QBQty2,
            // QBQty3, and index 1 (this store) is selected.
            if (_preferences.Stores.StoreCount == 0)
            {
                _factFields.Add(new Tuple<string, string, int>(string.Format("QBQty{0}", 1), "View:  O/H Qty:  This Store", 1));
                FactIndex = 0;
            }
            else if (_preferences.Stores.StoreCount == 1)
            {
                _factFields.Add(new Tuple<string, string, int>(string.Format("QBQty{0}", _preferences.Stores.CurrentStore.StoreNo), "View:  O/H Qty:  This Store", _preferences.Stores.CurrentStore.StoreNo));
                FactIndex = 0;
            }
            else if (_preferences.Stores.StoreCount > 1)
            {
                _factFields.Add(new Tuple<string, string, int>("TotOnHnd", "View:  O/H Qty:  All Stores", 0));
                _factFields.Add(new Tuple<string, string, int>(string.Format("QBQty{0}", _preferences.Stores.CurrentStore.StoreNo), "View:  O/H Qty:  This Store", _preferences.Stores.CurrentStore.StoreNo));

                foreach (var store in _preferences.Stores.StoreList)
                {
                    _factFields.Add(new Tuple<string, string, int>(string.Format("QBQty{0}", store.StoreNo), string.Format("View:  O/H Qty:  Store {0}: {1}", store.StoreNo, store.StoreCode), store.StoreNo));
                }
                FactIndex = 1;
            }
            // The FactIndex assignments above already send SetMatrixStore for the chosen store and
            // set FactProp to this same field name.
            FactProp = _factFields[FactIndex].Item1;

            AssignPictureCommand = new DelegatingCommand { ExecuteRequested = ExecuteAssignPictureCommand, CanExecuteRequested = CanExecuteAssignPictureCommand };

            SwapPictureCommand = new DelegatingCommand { ExecuteRequested = ExecuteSwapPictureCommand, CanExecuteRequested = CanExecuteSwapPictureCommand };

            DeletePictureCommand = new DelegatingCommand { ExecuteRequested = ExecuteDeletePictureCommand, CanExecuteRequested = CanExecuteDeletePictureCommand };
        }

        /// <summary>
        /// Called after the record is read. Both axes are rebuilt from scratch, so earlier entries
        /// never carry over.
        /// </summary>
        public override void DataIsRead()
        {
            var attrsStr = GetFieldValue("AttrDim") as string;
            var sizeStr = GetFieldValue("SizeDim") as string;

            _attributes.Clear();
            _sizes.Clear();

            // Each value from AttrDim becomes a node. An empty value gets Criteria ::NULL, so its
            // criteria is never empty while its header stays blank; sizes below follow the same
            // rule.
            foreach (string attr in ParseUtils.Unshield(attrsStr))
            {
                AxisNodeConfig nta = new AxisNodeConfig
                {
                    Criteria = string.IsNullOrEmpty(attr) ? "::NULL" : attr,
                    Header = attr
                };
                _attributes.Add(nta);
            }
            foreach (string style in ParseUtils.Unshield(sizeStr))
            {
                AxisNodeConfig nta = new AxisNodeConfig
                {
                    Criteria = string.IsNullOrEmpty(style) ? "::NULL" : style,
                    Header = style
                };
                _sizes.Add(nta);
            }

            // The scope checks apply only when an ItemList scope is present, and an empty list
            // pushes true into ErrStatusSub.
            var scope = GetScopeValue("ItemList");
            if ((object)scope != null)
            {
                if (scope.Count == 0)
                    ErrStatusSub.OnNext(true);

                // There must be always 1 entry in each axis
                if (_attributes.Count == 0)
                {
                    AxisNodeConfig nta = new AxisNodeConfig
                    {
                        Criteria = "::NULL",
                        Header = ""
                    };
                    _attributes.Add(nta);
                }
                if (_sizes.Count == 0)
                {
                    AxisNodeConfig nta = new AxisNodeConfig
                    {
                        Criteria = "::NULL",
                        Header = ""
                    };
                    _sizes.Add(nta);
                }
            }

            // Both axes always end with one node whose Criteria is null and whose header is empty,
            // appended after the real and fallback entries; for example, two attribute values give
            // three attribute nodes.
            _attributes.Add(new AxisNodeConfig
            {
                Criteria = null,
                Header = ""
            });
            _sizes.Add(new AxisNodeConfig
            {
                Criteria = null,
                Header = ""
            });

            RaisePropertyChanged("StyleAttributes");
            RaisePropertyChanged("StyleSizes");

            // Pictures are re-queried on every read.
            GetPicture();
        }

        /// <summary>
        /// True when the selected view covers no single store (store number 0, the all-stores
        /// total) or the index is out of range. For example, with several stores index 0 is true
        /// and index 1 is false.
        /// </summary>
        public bool IsCmpQtys
        {
            get
            {
                if ((FactIndex < 0) || (FactIndex >= _factFields.Count))
                    return true;
                return _factFields[FactIndex].Item3 <= 0;
            }
        }

        public IEnumerable<AxisNodeConfig> StyleAttributes
        {
            get { return _attributes; }
        }

        public IEnumerable<AxisNodeConfig> StyleSizes
        {
            get { return _sizes; }
        }

        public IEnumerable<Tuple<string, string, int>> FactFields
        {
            get { return _factFields; }
        }

        /// <summary>
        /// IsCmpQtys is captured before the index changes, so its change event fires only when the
        /// value actually flips. Each valid index sends SetMatrixStore with its store number even
        /// when FactProp stays the same; FactProp is raised only when the field name differs.
        /// </summary>
        public int FactIndex
        {
            get { return _factIndex; }
            set
            {
                bool bLastCmpQty = IsCmpQtys;
                _factIndex = value;
                if ((_factIndex >= 0) && (_factIndex < _factFields.Count))
                {
                    string newFactProp = _factFields[_factIndex].Item1;
                    if (string.Compare(newFactProp, FactProp) != 0)
                    {
                        FactProp = newFactProp;
                        RaisePropertyChanged("FactProp");
                    }
                    // Update store number for value displays
                    _service.REPLCommand(State, string.Format("SetMatrixStore {0}", _factFields[_factIndex].Item3));
                }
                if (IsCmpQtys != bLastCmpQty)
                {
                    RaisePropertyChanged("IsCmpQtys");
                }
            }
        }

        public string FactProp { get; set; }

        // Delete picture
        void ExecuteDeletePictureCommand(object obj)
        {
            // The parameter must be a string holding a picture number; anything else does nothing.
            int picNo;
            //
            // Get image number from commandparameter
            if ((obj == null) || !int.TryParse((string)obj, out picNo))
                return;

            // After the server deletes the picture, GetPicture refreshes the images and the
            // command states.
            _service.REPLCommand(State, "MatrixPicture Delete " + picNo);
            GetPicture();
        }

        /// <summary>
        /// Requires the ACL flag at index 162 and that the chosen picture exists. Number 1 checks
        /// picture 1, and any other number checks picture 2.
        /// </summary>
        bool CanExecuteDeletePictureCommand(object arg)
        {
            int picNo;
            //
            // Get image number from commandparameter
            if ((arg == null) || !int.TryParse((string)arg, out picNo))
                return false;
            //
            // Check rights
            if (picNo == 1)
                return _acl.Scl[162] && IsImage1Exists;
            else
                return _acl.Scl[162] && IsImage2Exists;
        }

        // Alter picture
        void ExecuteSwapPictureCommand(object obj)
        {
            // The server swaps the two pictures and both are then re-read; this command is enabled
            // only when both pictures exist.
            _service.REPLCommand(State, "MatrixPicture swap");
            GetPicture();
        }

        bool CanExecuteSwapPictureCommand(object arg)
        {
            //
            // Check rights
            return _acl.Scl[162] && IsImage1Exists && IsImage2Exists;
        }

        // Assign picture
        bool CanExecuteAssignPictureCommand(object arg)
        {
            //
            // Check rights
            return _acl.Scl[162];
        }

        /// <summary>
        /// A missing or non-numeric parameter defaults to picture 1. Cancelling the file dialog
        /// sends nothing, and an empty result from BitmapToMime shows Invalid Picture. Otherwise,
        /// for picture 2 for example, it sends MatrixPicture set 2 followed by the Image element
        /// and then re-reads the pictures.
        /// </summary>
        void ExecuteAssignPictureCommand(object obj)
        {
            int picNo;
            //
            // Get image number from commandparameter
            if ((obj == null) || !int.TryParse((string)obj, out picNo))
                picNo = 1;
            //
            // Open file dialog to select image file
            var dlgOpenFile = new Microsoft.Win32.OpenFileDialog();
            dlgOpenFile.DefaultExt = ".jpg";
            dlgOpenFile.Filter = "All (*.jpg;*.jpeg;*.tif;*.gif;*.bmp)|*.jpg;*.jpeg;*.tif;*.gif;*.bmp|JPEG Image (*.jpg)|*.jpg|JPEG (*.jpeg)|*.jpeg|TIFF file (*.tif)|*.tif|GIF Image (*.gif)|*.gif|Bitmaps (*.bmp)|*.bmp";
            var fileRes = dlgOpenFile.ShowDialog();
            if (!fileRes.Value)
            {
                return;
            }
            // The selected picture is converted to base64 representation
            string pictureData = MiscUtils.BitmapToMime(dlgOpenFile.FileName);
            //
            // The selected picture is valid, create message and send to server
            if (string.IsNullOrEmpty(pictureData))
            {
                _context.Resolve<IMessageBox>().ShowMessage("Invalid Picture");
                return;
            }
            var pd = " <Image>" + pictureData + "</Image>";
            _service.REPLCommand(State, "MatrixPicture set " + picNo + pd);
            GetPicture();
        }

        public DelegatingCommand AssignPictureCommand { get; private set; }

        public DelegatingCommand SwapPictureCommand { get; private set; }

        public DelegatingCommand DeletePictureCommand { get; private set; }
        //
        // Is image1 available
        public bool IsImage1Exists { get; private set; }

        // Is image2 available
        public bool IsImage2Exists { get; private set; }

        // Is any image  available
        public bool IsImageExists
        {
            get
            {
                return IsImage1Exists || IsImage2Exists;
            }
        }
        //
        // Thumbnail image
        public BitmapFrame ThumbnailImage { get; private set; }
        //
        // 1st image
        public BitmapFrame Image1 { get; private set; }
        //
        // 2nd image
        public BitmapFrame Image2 { get; private set; }

        BitmapFrame NoPicture { get; set; }
        BitmapFrame NoPictureClick { get; set; }
        BitmapFrame NoPictureBig { get; set; }
        BitmapFrame NoPictureClickBig { get; set; }

        /// <summary>
        /// The existence flag is cleared before the query, so a failed decode leaves it false;
        /// number 0, the thumbnail, has no flag. It queries image/current/style/{n} and returns a
        /// new frame, or null when MimeToBitmap gives null.
        /// </summary>
        BitmapFrame GetImage(int imageNumber)
        {
            switch (imageNumber)
            {
                case 1:
                    IsImage1Exists = false;
                    break;
                case 2:
                    IsImage2Exists = false;
                    break;
            }
            string pictureData = _service.RESTQuery("image/current/style/" + imageNumber);
            var bf = MiscUtils.MimeToBitmap(pictureData);
            if (bf != null)
            {
                switch (imageNumber)
                {
                    case 1:
                        IsImage1Exists = true;
                        break;
                    case 2:
                        IsImage2Exists = true;
                        break;
                }
            }
            return bf == null ? null : BitmapFrame.Create(bf);
        }

        /// <summary>
        /// Loads the thumbnail and both pictures, replacing missing ones with placeholders. The
        /// thumbnail uses the small pair and pictures 1 and 2 use the large pair, each picking the
        /// clickable variant when the ACL flag at 162 is set. InvalidateRequerySuggested makes WPF
        /// recheck the picture commands, whose CanExecute depends on the existence flags just
        /// updated.
        /// </summary>
        public void GetPicture()
        {
            ThumbnailImage = GetImage(0);
            Image1 = GetImage(1);
            Image2 = GetImage(2);

            //
            // If no image data, prepare the no picture images
            if (ThumbnailImage == null)
            {
                // The thumbnail has no existence flag, so its fallback tests for null instead.
                ThumbnailImage = _acl.Scl[162] ? NoPictureClick : NoPicture;
            }
            if (!IsImage1Exists)
            {
                Image1 = _acl.Scl[162] ? NoPictureClickBig : NoPictureBig;
            }
            if (!IsImage2Exists)
            {
                Image2 = _acl.Scl[162] ? NoPictureClickBig : NoPictureBig;
            }

            RaisePropertyChanged("ThumbnailImage");
            RaisePropertyChanged("Image1");
            RaisePropertyChanged("Image2");

            RaisePropertyChanged("IsImage1Exists");
            RaisePropertyChanged("IsImage2Exists");

            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        public bool ImageAvailable
        {
            get
            {
                return _preferences.Inventory.AssignImagesToItems;
            }
        }
    }
    //
    // Edit Inventory Style Picture overlay
    public class EditInventoryStylePictureVM : ViewModelDlgBase
    {
        /// <summary>
        /// Shares the editor's EditStyleVM, so the overlay shows the same pictures and commands as
        /// the editor.
        /// </summary>
        public EditStyleVM Data { get; set; }

        public EditInventoryStylePictureVM(EditStyleVM data)
        {
            Data = data;
        }
    }
}
