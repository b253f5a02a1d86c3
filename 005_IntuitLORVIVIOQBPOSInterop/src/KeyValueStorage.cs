/*
 * Reads and writes string values by key over two different paths. Reads go through the MobileSync
 * business logic, resolved from the Autofac container on each get. Writes are sent as a text
 * command through the POS service. WhenDisconnected passes on only the disconnect events from the
 * service's connection state stream.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Autofac;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.BusinessLogic.MobileSync;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    
    public class KeyValueStorage
    {
        private readonly POSService _service;
        private readonly ZenvoVel.Logging.Logger _logger;

        #region Properties

        public IObservable<Unit> WhenDisconnected { get; private set; }

        #endregion Properties

        #region Indexers

        public string this[string key]
        {
            get
            {
                string rs = null;

                try
                {
                    _logger.Debug("Entering KeyValueStorage.Get");
                    IMobileSyncBusinessLogic mobileSyncLogic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().MobileSyncLogic;
                    if (mobileSyncLogic != null)
                        _logger.Debug("KeyValueStorage.Get: MobileSync is not null");
                    else
                        _logger.Debug("KeyValueStorage.Get: MobileSync is null");
                    // Any exception while resolving or reading is logged at debug level and
                    // swallowed, and a null result also becomes an empty string.
                    rs = mobileSyncLogic.GetValueFromKey(key); 
                }
                catch (Exception ex)
                {
                    _logger.Debug(ex.ToString());
                }

                return rs != null ? rs : "";
            }

            set
            {
                // The command is "put kvs\" followed by the key, a space and the value, so key "a"
                // with value "b" sends put kvs\a b.
                _service.SimpleRESTQueryStrict(string.Concat("put kvs\\", key, " ", value));
            }
        }

        #endregion Indexers

        public KeyValueStorage(POSService service)
        {
            _service = service;

            _logger = new ZenvoVel.Logging.Logger(GetType());

            WhenDisconnected = service.ConnectionStateChanges
                                      .Where(x => x == ConnectionStateChange.Disconnect)
                                      .Select(_ => Unit.Default);
        }
    }
}
