/*
 * Obtains and caches an OAuth access token, which the TicketFlow base stores under "AccessToken".
 * LongFlow waits for both credentials and activation, then requests a token with the login and
 * password. Saving also records an expiry time. Each resolved token is parsed into the REST
 * client, or cleared from it if parsing fails, and dependencies are checked against the activation
 * flow's validity.
 */
using System;
using System.Reactive.Linq;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.WebStorage;

namespace QBPOSShell.CloudSync
{
	public class AuthenticationFlow
		: TicketFlow
	{
		readonly CredentialsFlow _credentials;
		readonly ActivationFlow _activation;
		readonly KeyValueStorage _kvs;
		readonly POSRest _rest;
		public AuthenticationFlow (POSRest rest, KeyValueStorage kvs, CredentialsFlow credentials, ActivationFlow activation)
			: base("AccessToken", rest, kvs)
		{
			_credentials = credentials;
			_activation = activation;
			_kvs = kvs;
			_rest = rest;
		}

		protected override System.IObservable<string> LongFlow ()
		{
			return _credentials.Flow
				.Zip(_activation.Flow, (wc, act) => wc)
				.SelectMany(wc => Rest.GetAccessToken(wc.Login, wc.Password)
				            .Do(x => Logger.Debug ("Async flow - access token received"), e => Logger.Error(e))
				            , (wc, at) => at.ToString());
		}

		protected override string ReadValue ()
		{
			var at = base.ReadValue ();
			Logger.Debug ("Sync flow - access token read");
			return at;
		}

		protected override void SaveValue (string value)
		{
			base.SaveValue (value);
			// Expiry is stored as local-time ticks, now plus OAuthTokensExpiration seconds,
			// formatted with the invariant culture so the text does not depend on the current
			// culture.
			_kvs["OAuthTokenExpirationTime"] = DateTime.Now.Add (TimeSpan.FromSeconds (_rest.OAuthTokensExpiration)).Ticks.ToString (System.Globalization.CultureInfo.InvariantCulture);
		}

		protected override bool CheckDependencies ()
		{
			return _activation.IsValid ();
		}

		protected override void UpdateDependents (string value)
		{
			try
			{
				KeyAndSecret keyAndSecret = new KeyAndSecret (value);
				Rest.SetAccessToken (keyAndSecret);
			}
			catch (Exception)
			{
				Rest.SetAccessToken (null);
			}
		}
	}
}
