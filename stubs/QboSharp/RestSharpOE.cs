// Replacement for the QboSharp client library (not available): the OAuth1 client of the online
// accounting service, shaped as 009's POSRest. It talks to a QboService kept in memory.
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using QboSharp.Model;

namespace QboSharp
{
    public class RestSharpOE
    {
        private KeyAndSecret _consumer;
        private KeyAndSecret _accessToken;

        /// <summary>
        /// The app's key and secret; the stand-in service does not check them.
        /// </summary>
        public RestSharpOE(string key, string secret)
        {
            Service = QboService.Default;
        }

        public QboService Service { get; set; }

        /// <summary>
        /// Production (true) or the test environment.
        /// </summary>
        public bool IsReal { get; set; }

        public bool IsAuthenticated
        {
            get { return _accessToken != null; }
        }

        public UserCompanyMap SelectedCompany { get; set; }

        /// <summary>
        /// Asks the service for this app's consumer key and secret.
        /// </summary>
        public IObservable<KeyAndSecret> Activate()
        {
            return Observable.Defer(() => Observable.Return(Service.CreateConsumer()));
        }

        public void SetActivation(KeyAndSecret activation)
        {
            _consumer = activation;
        }

        /// <summary>
        /// Signs the user in with the consumer from SetActivation; gives the access token.
        /// </summary>
        public IObservable<KeyAndSecret> GetAccessToken(string userName, string password)
        {
            return Observable.Defer(() => Observable.Return(Service.GetAccessToken(_consumer, userName, password)));
        }

        /// <summary>
        /// A null or empty token signs out.
        /// </summary>
        public void SetAccessToken(KeyAndSecret authentication)
        {
            _accessToken = authentication == null || string.IsNullOrEmpty(authentication.Key) ? null : authentication;
        }

        public IObservable<IEnumerable<UserCompanyMap>> GetCompanies()
        {
            return Observable.Defer(() => Observable.Return(Service.GetCompanies(_consumer, _accessToken)));
        }

        /// <summary>
        /// The selected company's records of type T changed after the marker.
        /// </summary>
        public IObservable<T> QueryAsync<T>(DateTime marker) where T : QboEntity, new()
        {
            return Observable.Defer(() => Service.Query<T>(_consumer, _accessToken, CompanyId(), marker).ToObservable());
        }

        /// <summary>
        /// Creates the record (Id 0) or updates it (Id and SyncToken set); gives it back as saved.
        /// </summary>
        public IObservable<T> PostAsync<T>(T data) where T : QboEntity, new()
        {
            return Observable.Defer(() => Observable.Return(Service.Post(_consumer, _accessToken, CompanyId(), data)));
        }

        private string CompanyId()
        {
            if (SelectedCompany == null)
                throw new InvalidOperationException("No company selected");
            return SelectedCompany.CompanyId;
        }
    }
}
