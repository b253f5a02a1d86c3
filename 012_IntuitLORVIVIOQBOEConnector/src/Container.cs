/*
 * Holds a small service registry keyed by interface type. The constructor registers a customer
 * synchronizer over the given REST client, and Resolve looks an entry up and casts it to the
 * requested type. Resolve throws KeyNotFoundException for a type that was never registered.
 */
using System;
using System.Collections.Generic;
using Intuit.LORVIVIO.QBOEConnector.Model;
using Intuit.LORVIVIO.QBOEConnector.Sync;

namespace Intuit.LORVIVIO.QBOEConnector
{
    public class Container
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public Container(QboSharp.RestSharpOE rest)
        {
            Register<ISynchronizer<POSCustomer>, CustomerSynchronizer>(new CustomerSynchronizer(rest));
        }

        public TService Resolve<TService>() 
        {
            return (TService)_services[typeof(TService)];
        }

        private void Register<TService, TImplementor>(TImplementor implementor)
        {
            _services[typeof(TService)] = implementor;
        }
    }
}
