/*
 * Builds a MEF composition container from the DLLs found in each subfolder of an Addons directory
 * beside the executing assembly, and serves add-ons as their host IPOSService. An assembly goes
 * into the catalog only if it has parts and its preference entry is enabled. The container classes
 * compose themselves into that container through ComposePart, keep the imports whose metadata area
 * matches theirs, create them, and remove themselves through DecomposePart on Dispose. For
 * add-item commands, POSService calls NewCommandsFilter, which sends a CommandValidation through
 * WhenNewCommand to each AddItemHandlersContainer; a handler that refuses marks it Failed, and the
 * filter then rejects the command.
 */
namespace Intuit.LORVIVIO.QBPOSInterop.Addons
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Reactive;
  using System.Reactive.Linq;
  using System.Reactive.Subjects;
  using System.Reflection;
  using System.Windows.Media.Imaging;
  using System.Xml.Linq;
  using Autofac;
  using Intuit.LORVIVIO.AddonContracts;
  using Intuit.LORVIVIO.AddonContracts.Host;
  using Intuit.LORVIVIO.Common;
  using ZenvoVel.Logging;
  using Logger = ZenvoVel.Logging.Logger;
  using System.ComponentModel.Composition;
  using System.ComponentModel.Composition.Hosting;
  using System.ComponentModel.Composition.Primitives; 

  /// <summary>
  /// Carries one command to the add-item handlers; NewCommandsFilter reads Failed back after the
  /// synchronous OnNext returns.
  /// </summary>
  internal class CommandValidation
  {
    public CommandValidation(REPLCommand command)
    {
      Command = command;
    }

    public REPLCommand Command { get; private set; }

    public bool Failed { get; set; }
  }

  public class ScanHandlersContainer : IDisposable
  {
    private readonly POSArea _area;
    private readonly AddonLoader _loader;
    private readonly ComposablePart _part;
    private Lazy<IScanHandler, IScanHandlerMetadata>[] _scanHandlers;
    private Tuple<IScanHandler, POSScanType>[] _activeHandlers;

    /// <summary>
    /// The setter runs during ComposePart in the constructor. It drops exports for other areas,
    /// creates the rest through SafeCompose, and keeps each handler with its scan type. NonShared
    /// gives this container its own instances.
    /// </summary>
    [ImportMany(RequiredCreationPolicy = CreationPolicy.NonShared)]
    public Lazy<IScanHandler, IScanHandlerMetadata>[] ScanHandlers
    {
      get { return _scanHandlers; }
      set
      {
        _scanHandlers = value;
        _activeHandlers = _scanHandlers
          .Where(x => x.Metadata.Area == _area)
          .Select(SafeCompose)
          .Where(x => x != null)
          .ToArray();
      }
    }

    public ScanHandlersContainer(AddonLoader loader, POSArea area)
    {
      _loader = loader;
      // _area has to be set before ComposePart, because the import setter runs during composition
      // and filters by it.
      _area = area;
      _part = _loader.ComposePart(this);
    }

    public void Dispose()
    {
      _loader.DecomposePart(_part);
    }

    /// <summary>
    /// Reading x.Value creates the add-on. A constructor that throws is logged and yields null,
    /// which the setter drops, so one faulty add-on does not stop the others.
    /// </summary>
    private Tuple<IScanHandler, POSScanType> SafeCompose(Lazy<IScanHandler, IScanHandlerMetadata> x)
    {
      try
      {
        return Tuple.Create(x.Value, x.Metadata.ScanType);
      }
      catch (Exception e)
      {
        _loader.Logger.Error(e);
        return null;
      }
    }

    public Func<string, string> GetHandler(POSScanType scanType)
    {
      // Returns null when no handler serves this scan type, so the caller can tell that no
      // handling is needed.
      return _activeHandlers.Where(x => x.Item2 == scanType).Count() == 0 ? null :
        new ScanHandler(this, scanType).HandleScan;
    }

    public class ScanHandler
    {
      private readonly IEnumerable<IScanHandler> _myHandlers;

      public ScanHandler(ScanHandlersContainer parent, POSScanType scanType)
      {
        // The query is evaluated again on every HandleScan, over the array held by the parent when
        // this object was built.
        _myHandlers = parent._activeHandlers.Where(x => x.Item2 == scanType).Select(x => x.Item1);
      }

      /// <summary>
      /// Chains the handlers, and each one receives the previous output. For example, if A turns
      /// "123" into "456", B gets "456"; if A returns "", B never runs and "" is returned.
      /// </summary>
      public string HandleScan(string scan)
      {
        foreach (IScanHandler scanHandler in _myHandlers)
        {
          scan = scanHandler.HandleScan(scan);
          if (string.IsNullOrEmpty(scan))
          {
            break;
          }
        }
        return scan;
      }
    }
  }

  public class AddItemHandlersContainer : IDisposable
  {
    private readonly POSArea _area;
    private readonly AddonLoader _loader;
    private readonly ComposablePart _part;
    private Lazy<IAddItemHandler, IAddonMetadata>[] _addItemHandlers;
    private IAddItemHandler[] _activeHandlers;
    private readonly IDisposable _valSub;
    
    [ImportMany(RequiredCreationPolicy = CreationPolicy.NonShared)]
    public Lazy<IAddItemHandler, IAddonMetadata>[] AddItemHandlers
    {
      get
      {
        return _addItemHandlers;
      }
      set
      {
        _addItemHandlers = value;
        _activeHandlers = _addItemHandlers
          .Where(x => x.Metadata.Area == _area)
          .Select(SafeCompose)
          .Where(x => x != null)
          .ToArray();
      }
    }
    
    public AddItemHandlersContainer(AddonLoader loader, POSArea area)
    {
      _loader = loader;
      _area = area;
      _part = _loader.ComposePart(this);
      // Subscribes only when the area has at least one handler. Reading WhenNewCommand installs
      // the command filter on POSService.
      if (_activeHandlers.Length == 0) return;
      _valSub = loader.WhenNewCommand.Subscribe(ProcessNewCommand);
    }

    private IAddItemHandler SafeCompose(Lazy<IAddItemHandler, IAddonMetadata> x)
    {
      try
      {
        return x.Value;
      }
      catch (Exception e)
      {
        _loader.Logger.Error(e);
        return null;
      }
    }

    /// <summary>
    /// Splits the command on spaces and commas and keeps each token's part before ':' when it
    /// parses as a long. For example, "additem 1001:2,1002" gives the tokens "additem", "1001:2"
    /// and "1002", which yield the ids 1001 and 1002.
    /// </summary>
    private void ProcessNewCommand(CommandValidation commandValidation)
    {
      string[] commandParts;
      List<long> sids;
      IObservable<POSAsyncResult> onComplete;
      try
      {
        commandParts = commandValidation.Command.Command.Split(' ', ',');

        long sid = 0;
        // The shared sid works because LINQ streams each token through TryParse, Where and Select
        // before it reads the next one.
        sids = commandParts.Select(sidStr => long.TryParse(sidStr.Split(':')[0], out sid))
          .Where(goodSID => goodSID)
          .Select(goodSID => sid)
          .ToList();

        // With no numeric id, no handler is called, Failed stays false and the command goes
        // through.
        if (sids.Count == 0) return;

        // Turns the command's completion notification into a POSAsyncResult, with IsSuccess true
        // only for CommandStatus.Success, so handlers can learn the outcome.
        onComplete = commandValidation.Command.Notify.OnComplete()
          .Select(x => 
            new POSAsyncResult()
            {
              IsSuccess = x.Status == CommandStatus.Success,
              Message = x.ResultInfo
            });

        // A single id goes to HandleAddItem and several go to HandleAddItems. The first handler
        // that returns false stops the loop, so later handlers never see the command.
        foreach (IAddItemHandler handler in _activeHandlers)
        {
          // assume that multiple handlers are operating in "first stops/consumes" mode
          if (sids.Count > 1)
          {
            commandValidation.Failed = !handler.HandleAddItems(sids, onComplete);
          }
          else
          {
            commandValidation.Failed = !handler.HandleAddItem(sids[0], onComplete);
          }
          if (commandValidation.Failed) break;
        }
      }
      catch (Exception e)
      {
        // The exception is only logged, and Failed keeps whatever value it had before the throw.
        new Logger(GetType()).Error(e);
      }
    }

    /// <summary>
    /// Unsubscribes before the part is removed, so no command reaches a decomposed container.
    /// </summary>
    public void Dispose()
    {
      if (_valSub != null)
      {
        _valSub.Dispose();
      }
      _loader.DecomposePart(_part);
    }
  }

  public class AddonsContainer : IDisposable
  {
    private readonly POSArea _area;
    private readonly AddonLoader _loader;
    private readonly ComposablePart _part;
    private Lazy<IAddon, IAddonMetadata>[] _addons;

    [ImportMany(RequiredCreationPolicy = CreationPolicy.NonShared)]
    public Lazy<IAddon, IAddonMetadata>[] Addons
    {
      get { return _addons; }
      set
      {
        _addons = value;
        // ForEach forces the lazy query, so every matching add-on is created just for its own side
        // effects. The instances stay reachable only through the Lazy objects in _addons.
        _addons
          .Where(x => x.Metadata.Area == _area)
          .Select(SafeCompose)
          .Where(x => x != null)
          .ForEach(_ => { });
      }
    }

    private IAddon SafeCompose(Lazy<IAddon, IAddonMetadata> x)
    {
      try
      {
        return x.Value;
      }
      catch (Exception e)
      {
        _loader.Logger.Error(e);
        return null;
      }
    }

    public AddonsContainer(AddonLoader loader, POSArea area)
    {
      _loader = loader;
      _area = area;
      _part = _loader.ComposePart(this);
    }

    public void Dispose()
    {
      _loader.DecomposePart(_part);
    }
  }

  /// <summary>
  /// The export lets add-ons import this loader as their IPOSService once LoadAddons composes it.
  /// </summary>
  [Export(typeof(IPOSService))]
  public class AddonLoader : IPOSService
  {
    private readonly Subject<ServiceData> _whenDocumentSelected = new Subject<ServiceData>();
    private readonly Subject<Unit> _whenAddonsLoaded = new Subject<Unit>();
    private readonly Subject<IPOSEntity> _whenDocumentChanged = new Subject<IPOSEntity>();

    /// <summary>
    /// Created on the first read of WhenNewCommand, together with the filter it feeds.
    /// </summary>
    private Subject<CommandValidation> _whenNewCommand;

    internal readonly Logger Logger;
    private CompositionContainer _container;
    private readonly POSService _posService;
    private readonly Preferences _prefs;
    private readonly IMessageBox _messageService;

    public AddonLoader(POSService posService, Preferences prefs, IMessageBox messageService)
    {
      _posService = posService;
      _prefs = prefs;
      _messageService = messageService;
      Logger = new Logger(GetType());
      LoadedAddonsInfo = new List<AddonAssembly>();
    }

    /// <summary>
    /// Disposes the previous container and rebuilds the catalog, so calling it again reloads the
    /// add-ons. Assemblies that have parts are listed in LoadedAddonsInfo even when disabled. An
    /// error in one DLL abandons the rest of that folder, but the other folders still load.
    /// </summary>
    public void LoadAddons()
    {
      if (_container != null)
      {
        _container.Dispose();
      }
      AggregateCatalog catalog = new AggregateCatalog();
      _container = new CompositionContainer(catalog);
      string assemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Addons";
      LoadedAddonsInfo.Clear();
      if (Directory.Exists(assemblyDirectory))
      {
        foreach (string dir in Directory.GetDirectories(assemblyDirectory))
        {
          try
          {
            Logger.Debug($"Addon folder found: {dir}");
            string addonDir = dir; // capture for lambda
            Directory.EnumerateFiles(dir, "*.dll")
              .Select(x =>
              {
                Assembly assemblyFrom = Assembly.LoadFrom(x);
                return new AssemblyCatalog(assemblyFrom);
              })
              .Where(x => x.Parts.Count() > 0)
              .ForEach(x =>
              {
                AddonAssembly addonAssembly = new AddonAssembly(x.Assembly, addonDir);
                LoadedAddonsInfo.Add(addonAssembly);
                // Looked up by the assembly's AddonKey; a missing entry counts as disabled.
                var entry = _prefs.PosSdk.GetAddonEntry(addonAssembly.AddonKey.ToString());
                if (entry == null || !entry.Enabled)
                {
                  return;
                }
                catalog.Catalogs.Add(x);
              });
          }
          catch (ReflectionTypeLoadException e)
          {
            // Only the first loader exception is logged.
            Logger.Error($"Error loading {dir} : {e.LoaderExceptions[0].Message}");
            continue;
          }
          catch (Exception e)
          {
            Logger.Error($"Error loading {dir} : {e.Message}");
            continue;
          }          
        }
      }
      // Composes the loader itself so its IPOSService export resolves, then logs the catalog parts
      // and signals WhenAddonsLoaded.
      ComposePart(this);
      {
        string str = string.Join(",", _container.Catalog.Parts.Select(p => p.ToString()).ToArray());
        Logger.Debug($"Parts loaded: {str}");
        _whenAddonsLoaded.OnNext(Unit.Default);
      }
    }

    public List<AddonAssembly> LoadedAddonsInfo { get; private set; }

    /// <summary>
    /// Returns the ComposablePart handle that DecomposePart needs later. Composition errors are
    /// logged rather than thrown, so the caller gets a handle even when the imports were not
    /// satisfied.
    /// </summary>
    internal ComposablePart ComposePart(object part)
    {
      CompositionBatch compositionBatch = new CompositionBatch();
      ComposablePart rtn = compositionBatch.AddPart(part);
      TryCompose(compositionBatch);
      return rtn;
    }

    internal void DecomposePart(ComposablePart part)
    {
      CompositionBatch compositionBatch = new CompositionBatch();
      compositionBatch.RemovePart(part);
      TryCompose(compositionBatch);
    }

    private void TryCompose(CompositionBatch batch)
    {
      try
      {
        _container.Compose(batch);
      }
      catch (CompositionException e)
      {
        Logger.Error(e.ToString());
      }
      catch (Exception e)
      {
        Logger.Error(e);
      }
    }

    public AddonsContainer GetWorkers(POSArea area)
    {
      return new AddonsContainer(this, area);
    }

    public AccessPointsContainer GetAccessPoints(POSAccessPoint accessPoint, POSArea area)
    {
      return new AccessPointsContainer(this, accessPoint, area);
    }

    public PanelsContainer GetPanels(POSArea area)
    {
      return new PanelsContainer(this, area);
    }

    public ScanHandlersContainer GetScanHandlers(POSArea area)
    {
      return new ScanHandlersContainer(this, area);
    }

    public AddItemHandlersContainer GetAddItemHandlers(POSArea area)
    {
      return new AddItemHandlersContainer(this, area);
    }

    public string ProcessQBPOSXMLRequest(string request)
    {
      string query = "get qbposxml/ " + request;
      // 3600000 ms is one hour.
      RESTQuery rq = new RESTQuery(query) { Timeout = 3600000 };
      return _posService.RESTQuery(rq);
    }

    public BitmapSource GetInventoryPicture(long listID, int pictureNumber)
    {
      // For listID 42 and picture 1 the query is "image/42/1"; the MIME reply is turned into a
      // bitmap.
      var result = _posService.RESTQuery(string.Format("image/{0}/{1}", listID, pictureNumber));
      return MiscUtils.MimeToBitmap(result);
    }

    public void SetInventoryPicture(BitmapSource picture, long listID, int pictureNumber)
    {
      string mime = MiscUtils.BitmapToMime(picture);
      // The reply is not used.
      var result = _posService.RESTQuery(
        string.Format("put image/{0}/{1} <Image>{2}</Image>", listID, pictureNumber, mime));
    }

    /// <summary>
    /// The host pushes the selected document's data here, and WhenDocumentSelected wraps each value
    /// in an EntityReaderAddonAdapter.
    /// </summary>
    public IObserver<ServiceData> AddonSelectObserver
    {
      get
      {
        return _whenDocumentSelected;
      }
    }

    public IObservable<IPOSEntityReader> WhenDocumentSelected
    {
      get
      {
        return _whenDocumentSelected
          .Select(x => new EntityReaderAddonAdapter(x));
      }
    }

    public IObservable<Unit> WhenAddonsLoaded
    {
      get { return _whenAddonsLoaded; }
    }

    public IObserver<IPOSEntity> AddonChangeObserver
    {
      get { return _whenDocumentChanged; }
    }

    /// <summary>
    /// AsObservable hides the Subject so that subscribers cannot push changes; only
    /// AddonChangeObserver accepts them.
    /// </summary>
    public IObservable<IPOSEntity> WhenDocumentChanged
    {
      get { return _whenDocumentChanged.AsObservable(); }
    }

    /// <summary>
    /// Only these four types are accepted and any other throws; the query is "&lt;entity
    /// name&gt;/schema".
    /// </summary>
    public string Schema(POSSchemaType schemaType)
    {
      SchemaType dataType;
      switch (schemaType)
      {
        case POSSchemaType.Customer:
          dataType = SchemaType.Customer;
          break;
        case POSSchemaType.Item:
          dataType = SchemaType.Item;
          break;
        case POSSchemaType.Receipt:
          dataType = SchemaType.Receipt;
          break;
        case POSSchemaType.Voucher:
          dataType = SchemaType.Voucher;
          break;
        default:
          throw new ArgumentOutOfRangeException("schemaType");
      }
      return _posService.RESTQuery(SchemaHelper.GetEntityName(dataType) + "/schema");
    }

    public void ShowMessage(string message)
    {
      _messageService.ShowMessage(message);
    }

    public IPOSLogger GetLogger(Type ownerType)
    {
      return new AddonLoggerWrapper(new Logger(ownerType));
    }

    public string SecuritySchema
    {
      get
      {
        return this._posService.RESTQuery("security/schema");
      }
    }

    public bool HasRight(ushort rightId)
    {
      // For right 12 the query is "security/12?verify". A Result other than "success" throws with
      // Response as the message; otherwise the right holds when Response is "true", ignoring case.
      string resultStr = _posService.RESTQuery("security/" + rightId + "?verify");
      XElement result = XElement.Parse(resultStr);
      string status = XdomHelper.AttributeString(result, "Result");
      string response = XdomHelper.AttributeString(result, "Response");
      if (!status.Equals("success", StringComparison.OrdinalIgnoreCase))
      {
        throw new Exception(response);
      }
      return response.Equals("true", StringComparison.OrdinalIgnoreCase);
    }

    internal IObservable<CommandValidation> WhenNewCommand
    {
      get
      {
        // The first read installs NewCommandsFilter and creates the subject, and later reads reuse
        // it.
        if (_whenNewCommand == null)
        {
          _posService.AddonsCommandsFilter = NewCommandsFilter;
          _whenNewCommand = new Subject<CommandValidation>();
        }
        return _whenNewCommand;
      }
    }

    /// <summary>
    /// Commands that do not start with "additem" pass. For the others, OnNext runs the subscribed
    /// handlers synchronously, and a Failed result makes this return false to block the command.
    /// </summary>
    private bool NewCommandsFilter(REPLCommand command)
    {
      if (!command.Command.StartsWith("additem", StringComparison.OrdinalIgnoreCase))
      {
        return true;
      }      
      var vld = new CommandValidation(command);
      _whenNewCommand.OnNext(vld);
      return !vld.Failed;
    }
  }
}
