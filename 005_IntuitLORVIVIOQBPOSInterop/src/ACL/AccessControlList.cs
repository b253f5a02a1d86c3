/*
 * Keeps per-session caches of feature enable, visibility, security and end-of-life flags for the
 * POS service, and field-level visibility, read-only and mask flags read from a ServiceDataScope.
 * AccessControlList owns one instance of each service-backed list. It can preload them from XML
 * through Initialize and InitializeEOLList, or clear them through Reset and SoftReset. Each list's
 * indexer first checks its dictionary and only queries POSService on a miss. ParseIndex turns a
 * "Feature/command/argument" key into the REST request that the enable and visibility lists send.
 * Cached entries stay until the owning list is reset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop.ACL
{
    public class AccessControlList : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing delegate for PropertyChanged, swapped atomically by the custom add and remove
        /// accessors below.
        /// </summary>
        private PropertyChangedEventHandler _propertyChanged;
        public AccessControlList(POSService service)
        {
            Ecl = new EnableControlList(service);
            Vcl = new VisibilityControlList(service);
            Scl = new SecurityControlList(service);
            EOLcl = new EOLControlList(service);
        }

        /// <summary>
        /// Clears all four lists and raises PropertyChanged for Ecl, Vcl and Scl so bound views
        /// re-query; the end-of-life list is cleared without a notification.
        /// </summary>
        public void Reset()
        {
            ResetEnableControlList();
            ResetVisibilityControlList();
            ResetSecurityControlList();
            ResetEOLControlList();
        }

        private void ResetEOLControlList()
        {
            EOLcl.Reset();
        }

        /// <summary>
        /// Clears the same four lists as Reset but raises no PropertyChanged events.
        /// </summary>
        public void SoftReset()
        {
            Ecl.Reset();
            Vcl.Reset();
            Scl.Reset();
            EOLcl.Reset();
        }

        /// <summary>
        /// Clears the lists first so entries from an earlier call cannot collide, then preloads one
        /// enable and one visibility entry per Feature element. Keys are built as "Feature/" +
        /// Command + "/" + Argument. Dictionary lookups are case-sensitive, so only indexer calls
        /// using that exact casing hit these entries and skip the REST query. A repeated
        /// Command/Argument pair makes Dictionary.Add throw.
        /// </summary>
        public void Initialize(XElement el)
        {
            SoftReset();
            foreach(var element in el.Elements("Feature"))
            {
                var enabled = element.AttributeBool("Enabled");
                var visible = element.AttributeBool("Visible") ? Visibility.Visible : Visibility.Collapsed;
                Ecl.Data.Add("Feature/" + element.AttributeString("Command") + "/" + element.AttributeString("Argument"), enabled);
                Vcl.Data.Add("Feature/" + element.AttributeString("Command") + "/" + element.AttributeString("Argument"), visible);
            }
        }

        /// <summary>
        /// Any non-empty preload here stops the EOLControlList indexer from fetching "feature/EOL",
        /// because it only queries when its dictionary is empty.
        /// </summary>
        public void InitializeEOLList(XElement el)
        {
            EOLcl.Reset();
            foreach (var element in el.Elements("Feature"))
            {
                EOLcl.Data.Add(element.AttributeString("Name"), element.AttributeBool("Value"));
            }
        }

        public void ResetEnableControlList()
        {
            Ecl.Reset();
            RaisePropertyChanged("Ecl");
        }

        public void ResetVisibilityControlList()
        {
            Vcl.Reset();
            RaisePropertyChanged("Vcl");
        }

        public void ResetSecurityControlList()
        {
            Scl.Reset();
            RaisePropertyChanged("Scl");
        }

        public EnableControlList Ecl { get; private set; }
        public VisibilityControlList Vcl { get; private set; }
        public SecurityControlList Scl { get; private set; }
        public EOLControlList EOLcl { get; private set; } // End of Life Control List
        
        /// <summary>
        /// Feature
        /// </summary>
        /// <param name="index">feature/[command]/[argument]</param>
        /// <returns></returns>
        public static string ParseIndex(string index)
        {
            var parts = index.Split('/');
            if (parts.Length > 0)
            {
                var svcUri = parts[0];
                if (String.Equals(svcUri, "feature", StringComparison.CurrentCultureIgnoreCase))
                {
                    return parts.Length==3 ? parts[0] + "/Search?command=" + parts[1] + "&argument=" + parts[2] : null;
                }
            }
            return null;
        }

        #region INotifyPropertyChanged


        public event PropertyChangedEventHandler PropertyChanged
        {
            // Lock-free subscribe: combine with the delegate that was read, then CompareExchange.
            // If another thread replaced the field in between, the exchange returns a different
            // delegate and the loop retries from it.
            add
            {
                var originalHandler = _propertyChanged;
                PropertyChangedEventHandler combinedHandler;
                do
                {
                    combinedHandler = originalHandler;
                    var newHandler = (PropertyChangedEventHandler)Delegate.Combine(originalHandler, value);
                    originalHandler = Interlocked.CompareExchange(ref _propertyChanged, newHandler, combinedHandler);
                }
                while (originalHandler != combinedHandler);
            }
            // Same compare-and-retry loop as add, using Delegate.Remove instead of Combine.
            remove
            {
                var originalHandler = _propertyChanged;
                PropertyChangedEventHandler combinedHandler;
                do
                {
                    combinedHandler = originalHandler;
                    var removedHandler = (PropertyChangedEventHandler)Delegate.Remove(originalHandler, value);
                    originalHandler = Interlocked.CompareExchange(ref _propertyChanged, removedHandler, combinedHandler);
                }
                while (originalHandler != combinedHandler);
            }
        }

        public void RaisePropertyChanged(string name)
        {
            if (_propertyChanged != null)
                _propertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Raises the event on a thread-pool thread, so handlers run off the calling thread and may
        /// need to marshal to the UI thread themselves.
        /// </summary>
        public void RaisePropertyChangedAsync(string name)
        {
            ThreadPool.QueueUserWorkItem(param => RaisePropertyChanged(name));
        }

        #endregion

        /// <summary>
        /// Empty by default; subclasses can override it.
        /// </summary>
        public virtual void Dismiss()
        {
        }
    }

    public class EnableControlList
    {
        readonly POSService _service;
        readonly Dictionary<string, bool> _data = new Dictionary<string, bool>();

        public EnableControlList(POSService service)
        {
            _service = service;
        }

        public void Reset()
        {
            _data.Clear();
        }

        public Dictionary<string, bool> Data
        {
            get { return _data; }
        }
        /// <summary>
        /// Determines whether enable action using specified index.
        /// </summary>
        /// <param name="index">[FEATURE]/[command]/[argument]</param>
        /// <returns></returns>
        public bool this[string index]
        {
            get
            {
                if (!_data.ContainsKey(index))
                {
                    bool val;
                    string requestString = AccessControlList.ParseIndex(index);
                    if (String.IsNullOrEmpty(requestString))
                        val = false;
                    else
                    {
                        requestString = _service.SimpleRESTQuery(requestString, true);
                        val = requestString != null && requestString.Equals("enabled",
                                                       StringComparison.OrdinalIgnoreCase);
                    }

                    _data.Add(index, val);
                }

                return _data[index];
            }
        }
    }

    public class EOLControlList
    {
        readonly POSService _service;
        readonly Dictionary<string, bool> _data = new Dictionary<string, bool>();

        public EOLControlList(POSService service)
        {
            _service = service;
        }

        public void Reset()
        {
            _data.Clear();
        }

        public Dictionary<string, bool> Data
        {
            get { return _data; }
        }
        /// <summary>
        /// Determines whether the end-of-life feature with the specified key is set.
        /// </summary>
        /// <param name="key">[EOL feature ID]</param>
        /// <returns></returns>
        public bool this[string key]
        {
            get
            {
                if (_data.Count == 0)
                {
                    string requestString = _service.RESTQuery("feature/EOL");
                    XElement thisRoot = XElement.Parse(requestString);

                    foreach (var element in thisRoot.Elements("Feature"))
                    {
                        _data.Add(element.AttributeString("Name"), element.AttributeBool("Value"));
                    }

                    if (_data.Count == 0)
                        return false;
                    return _data.ContainsKey(key) && _data[key];

                }
                else
                {
                    return _data.ContainsKey(key) && _data[key];
                }
            }
        }
    }

    /// <summary>
    /// Bundles the three field-level lists over one ServiceDataScope; none of them caches, and each
    /// lookup reads the scope's attributes afresh.
    /// </summary>
    public class FieldControlList
    {
        public FieldControlList(ServiceDataScope data)
        {
            VCL = new FieldVCL(data);
            ECL = new FieldECL(data);
            MCL = new FieldMCL(data);
        }

        public FieldVCL VCL { get; private set; }
        public FieldECL ECL { get; private set; }
        public FieldMCL MCL { get; private set; }
    }

    // ReSharper disable UnusedMember.Global
    public class FieldVCL
    {
        readonly ServiceDataScope _data;

        public FieldVCL(ServiceDataScope data)
        {
            _data = data;
        }
        public Visibility this[string index]
        {
            get
            {
                // A field whose IsHidden attribute is true is Collapsed; otherwise it is Visible.
                return _data.Attributes[index, "IsHidden"] ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }

    public class FieldECL
    {
        readonly ServiceDataScope _data;

        public FieldECL(ServiceDataScope data)
        {
            _data = data;
        }

        public bool this[string index]
        {
            get
            {
                // Inverts IsReadOnly, so true means the field may be edited.
                return !_data.Attributes[index, "IsReadOnly"];
            }
        }
    }

    public class FieldMCL
    {
        readonly ServiceDataScope _data;

        public FieldMCL(ServiceDataScope data)
        {
            _data = data;
        }

        public bool this[string index]
        {
            get
            {
                return _data.Attributes[index, "IsMasked"];
            }
        }
    }

    public class SecurityControlList
    {
        readonly POSService _service;
        readonly Dictionary<int, bool> _data = new Dictionary<int, bool>();

        public SecurityControlList(POSService service)
        {
            _service = service;
        }

        public void Reset()
        {
            _data.Clear();
        }

        public Dictionary<int, bool> Data
        {
            get { return _data; }
        }

        /// <summary>
        /// The request is "security/" plus the number, for example 42 gives "security/42". Only a
        /// reply equal to "True" ignoring case grants access. The result, including false, is
        /// cached until Reset.
        /// </summary>
        public bool this[int index]
        {
            get
            {
                if (!_data.ContainsKey(index))
                {
                    var requestString = "security/" + index;
                    requestString = _service.SimpleRESTQuery(requestString, true);
                    var val = requestString != null && requestString.Equals("True", StringComparison.OrdinalIgnoreCase);

                    _data.Add(index, val);
                }

                return _data[index];
            }
        }
    }

    /// <summary>
    /// User Interface Visibility control list.
    /// </summary>
    public class VisibilityControlList
    {
        readonly POSService _service;
        readonly Dictionary<string, Visibility> _data = new Dictionary<string, Visibility>();

        public VisibilityControlList(POSService service)
        {
            _service = service;
        }

        public void Reset()
        {
            _data.Clear();
        }

        public Dictionary<string, Visibility> Data
        {
            get { return _data; }
        }

        public Visibility this[string index]
        {
            get
            {
                // Cache miss: an unparseable key caches Collapsed without any query.
                if (!_data.ContainsKey(index))
                {
                    Visibility val;
                    var requestString = AccessControlList.ParseIndex(index);
                    if (String.IsNullOrEmpty(requestString))
                        val = Visibility.Collapsed;
                    else
                    {
                        // Returns Collapsed without caching it, so a later lookup after the
                        // service connects still sends the query.
                        if (!_service.IsServiceConnected)
                            return Visibility.Collapsed;

                        requestString = _service.SimpleRESTQuery(requestString, true);

                        // Any non-null reply other than "hidden" counts as visible; a null reply
                        // gives Collapsed, and that result is cached.
                        var isVisible = requestString != null && !requestString.Equals("hidden",
                                                                   StringComparison.OrdinalIgnoreCase);
                        val = isVisible ? Visibility.Visible : Visibility.Collapsed;
                    }

                    _data.Add(index, val);
                }

                return _data[index];
            }
        }
    }
}
