/*
 * Maps each serializer or deserializer interface to a factory for its implementation, all filled
 * in by the constructor. Resolve looks up the requested interface type and runs its factory, so
 * every call returns a newly built object rather than a shared one.
 */
namespace Intuit.LORVIVIO.WebStorage
{
    using System;
    using System.Collections.Generic;

    using Intuit.LORVIVIO.WebStorage.Model;
    using Intuit.LORVIVIO.WebStorage.Serializers;

    public class Container
	{
		private readonly Dictionary<Type, Func<object>> _services = new Dictionary<Type, Func<object>>();

		public Container()
		{
			Register<IPOSSerializer<Department>, DepartmentSerializer>();
			Register<IPOSSerializer<Item>, ItemSerializer>();
			Register<IPOSSerializer<ItemImage>, ItemImageSerializer>();
			Register<IPOSSerializer<SalesReceipt>, SalesReceiptSerializer>();
			Register<IPOSSerializer<Setting>, SettingSerializer>();

			Register<IJsonDeserializer<Department>, DepartmentDeserializer>();
			Register<IJsonSerializer<Department>, DepartmentJsonSerializer>();
			Register<IJsonDeserializer<Item>, ItemDeserializer>();
			Register<IJsonSerializer<Item>, ItemJsonSerializer>();
			Register<IJsonDeserializer<SalesReceipt>, SalesReceiptDeserializer>();
			Register<IJsonDeserializer<CdmObject>, PostDeserializer>();
			Register<IJsonDeserializer<ItemImage>, ItemImageDeserializer>();
			Register<IJsonSerializer<ItemImage>, ItemImageJsonSerializer>();
		}

		public TService Resolve<TService>()
		{
			// Asking for a type that was never registered throws KeyNotFoundException from the
			// dictionary indexer.
			return (TService)_services[typeof(TService)]();
		}

		/// <summary>
		/// Registering the same interface again replaces the earlier factory, so the last
		/// implementor wins.
		/// </summary>
		private void Register<TService, TImplementor>()
			where TImplementor : new()
		{
			_services[typeof(TService)] = () => new TImplementor();
		}
	}
}
