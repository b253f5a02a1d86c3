/*
 * Supplies the activation consumer key and secret as a cached dependency. The constructor sets the
 * REST client's environment and custom URIs from settings, LongFlow requests activation over REST,
 * and values are kept in key-value storage under "ConsumerKeySecret" and handed to the REST
 * client.
 */
using System;
using System.Reactive.Linq;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.WebStorage;
using QBPOSShell.Properties;

namespace QBPOSShell.CloudSync
{
	public class ActivationFlow
		: DependencyFlow<string>
	{
		readonly POSRest _rest;
		readonly KeyValueStorage _kvs;
		public ActivationFlow (POSRest rest, KeyValueStorage kvs)
		{
			_rest = rest;
			_kvs = kvs;
			WebEnvironment environment;
			try
			{
				environment = Settings.Default.WebEnvironment;
			}
			catch (Exception)
			{
				// Falls back to the enum's default value when the setting cannot be read, so
				// construction still succeeds.
				environment = default(WebEnvironment);
			}
			_rest.WebEnvironment = environment;
			try
			{
				_rest.CustomUri = Settings.Default.CustomResourcesUri;
				_rest.CustomOAuthUri = Settings.Default.CustomOAuthUri;
			}
			catch (Exception)
			{
			}
		}
		protected override System.IObservable<string> LongFlow ()
		{
			return _rest.Activate().Select(x => x.ToString()).Do(x => Logger.Debug("Async flow - activation received"));
		}

		protected override string ReadValue ()
		{
			var act = _kvs["ConsumerKeySecret"];
			// A missing or empty entry yields null rather than an empty string.
			if (string.IsNullOrEmpty(act))
				return null;
			Logger.Debug ("Sync flow - activation read");
			return act;
		}

		protected override void SaveValue (string value)
		{
			var keyAndSecret = new KeyAndSecret (value);
			_kvs ["ConsumerKeySecret"] = keyAndSecret.ToString ();
		}

		protected override void UpdateDependents (string value)
		{
			try
			{
				KeyAndSecret keyAndSecret = new KeyAndSecret (value);
				_rest.SetActivation (keyAndSecret);
			}
			catch (Exception)
			{
				// A value that fails to parse clears the REST client's activation instead of
				// throwing.
				_rest.SetActivation (null);
			}
		}
	}
}
