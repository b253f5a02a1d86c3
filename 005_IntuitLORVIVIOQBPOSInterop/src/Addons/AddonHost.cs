/*
 * Bridges POS entity data to add-on contracts and hosts add-on panels and commands composed
 * through AddonLoader. The reader and entity adapters read fields from ServiceData or
 * ServiceDataScope. Their write methods send REPL field-set commands through POSService and turn
 * the progress stream into IPOSAsyncResult values with ToPOSAsyncResult. AddonAssembly records an
 * assembly's descriptive attributes and a key derived from its public key and relative path.
 * PanelsContainer and AccessPointsContainer compose themselves on construction and wrap each
 * import in an Expander or SideCommand, logging and skipping any that fail. Each must be disposed
 * to decompose its part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using Intuit.LORVIVIO.AddonContracts;
using Intuit.LORVIVIO.AddonContracts.Host;
using Intuit.LORVIVIO.Common;
using POSArea = Intuit.LORVIVIO.AddonContracts.POSArea;

namespace Intuit.LORVIVIO.QBPOSInterop.Addons
{
    public class EntityReaderAddonAdapter : IPOSEntityReader
    {
        protected readonly ServiceData ServiceData;

        public EntityReaderAddonAdapter(ServiceData serviceData)
        {
            ServiceData = serviceData;
        }

        public POSSchemaType SchemaType
        {
            get { return ServiceData.SchemaType.SchemaToAddonSchema(); }
        }

        public string GetFieldString(string fieldName)
        {
            return (string)ServiceData.GetFieldValue(fieldName);
        }

        /// <summary>
        /// A null value for a value type T returns default(T); for example, int gives 0. Otherwise
        /// the unboxing cast needs the stored type to match T exactly, so a boxed int read as long
        /// throws InvalidCastException.
        /// </summary>
        public T GetFieldValue<T>(string fieldName)
        {
            var val = ServiceData.GetFieldValue(fieldName);
            if (!typeof(T).IsClass && val == null)
                return default(T);
            return (T)val;
        }
    }

    public class EntitySvcAddonAdapter : EntityReaderAddonAdapter, IPOSEntity
    {
        protected readonly POSService Service;
        protected readonly string REPLState;

        public EntitySvcAddonAdapter(ServiceData serviceData, POSService service, string replState)
                : base(serviceData)
        {
            Service = service;
            REPLState = replState;
        }

        public bool IsNew
        {
            get { return ServiceData.IsBrandNew; }
        }

        public bool IsModified
        {
            get { return ServiceData.IsModified; }
        }

        public IObservable<IPOSAsyncResult> SetFieldString(string fieldName, string value)
        {
            return SetFieldValue(fieldName, value);
        }

        /// <summary>
        /// Sends a FldSetCommand carrying the REPL state given at construction, so the write
        /// applies to that state's entity.
        /// </summary>
        public IObservable<IPOSAsyncResult> SetFieldValue<T>(string fieldName, T value)
        {
            return Service.REPLCommand(new FldSetCommand(REPLState, fieldName, value)).ToPOSAsyncResult();
        }
    }

    /// <summary>
    /// Exposes one item of a document through its ServiceDataScope; writes address the item by its
    /// NaturalPos field.
    /// </summary>
    public class DocumentItemAddonAdapter : IPOSData
    {
        public readonly ServiceDataScope ServiceData;
        private readonly POSService _service;
        private readonly string _replState;
        private readonly bool _isReadOnly;

        public DocumentItemAddonAdapter(ServiceDataScope serviceData, POSService service, string replState, bool isReadOnly)
        {
            ServiceData = serviceData;
            _service = service;
            _replState = replState;
            _isReadOnly = isReadOnly;
        }

        public string GetFieldString(string fieldName)
        {
            return (string) ServiceData.GetFieldValue(fieldName);
        }

        public T GetFieldValue<T>(string fieldName)
        {
            // This cast has no null guard, unlike EntityReaderAddonAdapter, so a null field read
            // as a non-nullable value type throws.
            return (T) ServiceData.GetFieldValue(fieldName);
        }

        public IObservable<IPOSAsyncResult> SetFieldString(string fieldName, string value)
        {
            return SetFieldValue(fieldName, value);
        }

        /// <summary>
        /// Returns null rather than an observable when the adapter is read-only, so callers must
        /// check for null before subscribing. The value is sent as its ToString() text, so a null
        /// value throws. NaturalPos must hold a boxed int.
        /// </summary>
        public IObservable<IPOSAsyncResult> SetFieldValue<T>(string fieldName, T value)
        {
            if(_isReadOnly) return null;
            var cmd = new ItemFldSetCommand(_replState, (int)ServiceData.GetFieldValue("NaturalPos"), fieldName, value.ToString());
            return _service.REPLCommand(cmd).ToPOSAsyncResult();
        }
    }

    public static class AddonsExtenstions
    {
        /// <summary>
        /// Drops Progress notifications and maps each remaining one to a result. IsSuccess is true
        /// only for CommandStatus.Success, and ResultInfo becomes the message.
        /// </summary>
        public static IObservable<IPOSAsyncResult> ToPOSAsyncResult(this IObservable<REPLCommandProgress> source)
        {
            return source.Where(x => x.Status != CommandStatus.Progress)
                         .Select(x => new POSAsyncResult()
                         {
                             IsSuccess = x.Status == CommandStatus.Success,
                             Message = x.ResultInfo,
                         });
        }
    }

    public class AddonAssembly
    {
        /// <summary>
        /// Copies each recognised assembly attribute into its property; attributes the assembly
        /// lacks leave their properties null.
        /// </summary>
        public AddonAssembly(Assembly assembly, string addonsDir)
        {
            AddonKey = assembly.AddonKey(addonsDir);
            AssemblyFileName = assembly.Location;
            foreach (var attr in assembly.GetCustomAttributes(false))
            {
                if (attr is AssemblyTitleAttribute)
                    Title = ((AssemblyTitleAttribute)attr).Title;
                else if (attr is AssemblyDescriptionAttribute)
                    Description = ((AssemblyDescriptionAttribute)attr).Description;
                else if (attr is AssemblyCompanyAttribute)
                    Company = ((AssemblyCompanyAttribute)attr).Company;
                else if (attr is AssemblyCultureAttribute)
                    Culture = ((AssemblyCultureAttribute)attr).Culture;
                else if (attr is AssemblyConfigurationAttribute)
                    AssemblyConfiguration = ((AssemblyConfigurationAttribute)attr).Configuration;
                else if (attr is AssemblyVersionAttribute)
                    Version = ((AssemblyVersionAttribute)attr).Version;
                else if (attr is AssemblyInformationalVersionAttribute)
                    InformationalVersion = ((AssemblyInformationalVersionAttribute)attr).InformationalVersion;
                else if (attr is AssemblyProductAttribute)
                    Product = ((AssemblyProductAttribute)attr).Product;
                else if (attr is AssemblyTrademarkAttribute)
                    Trademark = ((AssemblyTrademarkAttribute)attr).Trademark;
                else if (attr is AssemblyCopyrightAttribute)
                    Copyright = ((AssemblyCopyrightAttribute)attr).Copyright;
            }
        }

        public string AssemblyFileName { get; set; }
        public Guid AddonKey { get; set; }
        public string Copyright { get; set; }
        public string Trademark { get; set; }
        public string Product { get; set; }
        public string InformationalVersion { get; set; }
        public string Version { get; set; }
        public string AssemblyConfiguration { get; set; }
        public string Culture { get; set; }
        public string Company { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
    }

    public static class AssemblyExtensions
    {
        /// <summary>
        /// An assembly with no public key gets Guid.Empty. Otherwise every occurrence of addonsDir
        /// is removed from the location, matching case. For example, with addonsDir "C:\Addons",
        /// "C:\Addons\Foo\Foo.dll" becomes "\Foo\Foo.dll". The UTF-16 bytes of that path are
        /// appended to the public key, and the 16-byte MD5 hash becomes the Guid. The same signed
        /// assembly at the same relative path therefore gets the same key under any install root.
        /// </summary>
        public static Guid AddonKey(this Assembly assembly, string addonsDir)
        {
            var publicKeyBytes = assembly.GetName().GetPublicKey();
            if (publicKeyBytes.Length == 0)
                return Guid.Empty;
            var assemblyPath = (assembly.Location ?? String.Empty).Replace(addonsDir, "");
            var pathBytes = System.Text.Encoding.Unicode.GetBytes(assemblyPath);
            return new Guid(System.Security.Cryptography.MD5.Create().ComputeHash(publicKeyBytes.Concat(pathBytes).ToArray()));
        }
    }

    public class POSAsyncResult : IPOSAsyncResult
    {
        public bool IsSuccess
        {
            get; set;
        }

        public string Message
        {
            get; set;
        }
    }

    public class PanelsContainer : IDisposable
    {
        private readonly AddonLoader _loader;
        private readonly POSArea _area;
        private readonly ComposablePart _part;
        private IEnumerable<Expander> _expanders;

        /// <summary>
        /// Filled by ComposePart in the constructor; NonShared gives this container its own panel
        /// instances.
        /// </summary>
        [ImportMany(RequiredCreationPolicy = CreationPolicy.NonShared)]
        public Lazy<IPanel, IAddonMetadata>[] Panels;

        public PanelsContainer(AddonLoader loader, POSArea area)
        {
            _loader = loader;
            _area = area;
            _part = _loader.ComposePart(this);
        }

        /// <summary>
        /// Built on first access from the panels for this area and stored in _expanders, so later
        /// gets return the same sequence until Dispose.
        /// </summary>
        public IEnumerable<Expander> Expanders
        {
            get
            {
                return _expanders ??
                       (_expanders =
                        Panels.Where(x => x.Metadata.Area == _area).Select(SafeCompose).Where(x => x != null).Memoize());
            }
        }

        /// <summary>
        /// Reading x.Value creates the panel, so creation or Caption failures land in the catch
        /// block. They are logged and return null, which the Expanders query filters out.
        /// </summary>
        Expander SafeCompose(Lazy<IPanel, IAddonMetadata> x)
        {
            try
            {
                return new Expander
                {
                    Header = x.Value.Caption,
                    Tag = "Addon_" + x.Value.Caption,
                    Content = x.Value,
                    MinWidth = CalcMinWidth(x.Value),
                    IsExpanded = true
                };
            }
            catch (Exception ex)
            {
                _loader.Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Enforces a 200 floor: a MinWidth of 150 gives 200 and 320 gives 320; an object that is
        /// not a FrameworkElement gets 200.
        /// </summary>
        static double CalcMinWidth(object source)
        {
            var element = source as FrameworkElement;
            return element == null ? 200 : Math.Max(200, element.MinWidth);
        }

        /// <summary>
        /// Detaches each panel from its Expander before decomposing, so the add-on content is no
        /// longer parented in the UI.
        /// </summary>
        public void Dispose()
        {
            if (_expanders != null)
                _expanders.ForEach(x => x.Content = null);
            _expanders = null;
            _loader.DecomposePart(_part);
        }

    }

    public class AccessPointsContainer : IDisposable
    {
        private readonly POSAccessPoint _accessPoint;
        private readonly POSArea _area;
        private readonly AddonLoader _loader;
        private readonly ComposablePart _part;

        [ImportMany(RequiredCreationPolicy = CreationPolicy.NonShared)]
        public Lazy<IAccessPoint, IAccessPointMetadata>[] AccessPoints;

        public AccessPointsContainer(AddonLoader loader, POSAccessPoint accessPoint, POSArea area)
        {
            _loader = loader;
            _accessPoint = accessPoint;
            _area = area;
            _part = _loader.ComposePart(this);
        }

        /// <summary>
        /// Matches both access point and area. Nothing is cached, so each enumeration builds new
        /// SideCommand objects.
        /// </summary>
        public IEnumerable<IDesignableCommand> Commands
        {
            get
            {
                return AccessPoints.Where(x => x.Metadata.AccessPoint == _accessPoint && x.Metadata.Area == _area)
                    .Select(SafeCompose)
                    .Where(x => x != null);
            }
        }

        /// <summary>
        /// Failures while creating the access point or reading Caption are logged and return null,
        /// which Commands filters out.
        /// </summary>
        SideCommand SafeCompose(Lazy<IAccessPoint, IAccessPointMetadata> x)
        {
            try
            {
                return new SideCommand
                {
                    Caption = x.Value.Caption,
                    Command = x.Value,
                    ID = x.Value.ToString(),
                    Defaultness = Defaultness.Intrusive
                };
            }
            catch (Exception ex)
            {
                _loader.Logger.Error(ex);
                return null;
            }
        }

        public void Dispose()
        {
            _loader.DecomposePart(_part);
        }
    }
}
