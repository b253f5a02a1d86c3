/*
 * Wraps RestSharp's callback-based ExecuteAsync in Rx observables and turns non-OK responses into
 * exceptions. FromCallbackPattern adapts a callback call into an observable that emits one value
 * and completes. The ExecuteRx overloads build on it and map an OK response to its content or its
 * deserialized data. In the string overload, a 401 or an OAuth login or password problem in the
 * body becomes POSAuthException, and any other failure becomes POSRestException.
 * UnauthorizedRestart wraps an observable so that a 401 POSRestException resubscribes to it.
 */
using System;
using System.Net;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Xml.Linq;
using RestSharp;
using Intuit.LORVIVIO.Common;
using System.Web;

namespace Intuit.LORVIVIO.WebStorage
{
    public static class ObservableEx
    {
        /// <summary>
        /// The call starts inside Subscribe, once per subscription, and its handler sends OnNext
        /// then OnCompleted; an exception thrown while starting the call reaches the subscriber as
        /// OnError instead of escaping Subscribe.
        /// </summary>
        public static IObservable<TResult> FromCallbackPattern<T, TResult>(T param, Action<T, Action<TResult>> asyncCall)
        {
            return Observable.Create<TResult>(observer =>
            {
                Action<TResult> handler = null;
                // Cleared on dispose, so a callback that arrives after unsubscribing is dropped,
                // though the underlying request is not cancelled.
                bool subscribed = true;
                try
                {
                    handler = value =>
                    {
                        if (!subscribed)
                            return;
                        observer.OnNext(value);
                        observer.OnCompleted();
                    };
                    asyncCall(param, handler);
                }
                catch (Exception error)
                {
                    observer.OnError(error);
                }
                return () =>
                {
                    subscribed = false;
                };
            });
        }

        public static IObservable<string> ExecuteRx(this RestClient client, RestRequest request)
        {
            // Adapts ExecuteAsync's two-argument callback to the one-argument form
            // FromCallbackPattern expects, dropping the request handle.
            Action<RestRequest, Action<IRestResponse>> callback = (r, a)=> client.ExecuteAsync(r, (x, h) => a(x));
            return FromCallbackPattern(request, callback)
                .Select(x =>
                    {
                        if (x.StatusCode == HttpStatusCode.OK)
                            return x.Content;

                        // The body is checked as an OAuth form-encoded reply whatever the status,
                        // so an OAuth login failure sent with a status other than 401 still
                        // becomes POSAuthException with IsInvalidLogin set.
                        var isInvalidLoginorPassword = IsInvalidLoginorPassword(x.Content);
                        if (x.StatusCode == HttpStatusCode.Unauthorized || isInvalidLoginorPassword)
                            throw new POSAuthException(x.StatusDescription) {IsInvalidLogin = isInvalidLoginorPassword};
                        throw new POSRestException(x);
                    }
                );
        }

        /// <summary>
        /// Example:
        /// "oauth_problem=parameter_rejected&amp;oauth_parameters_rejected=xoauth_password" yields
        /// true, "oauth_problem=user_refused" yields true, and a body without oauth_problem leaves
        /// error empty and yields false.
        /// </summary>
        static bool IsInvalidLoginorPassword(string response)
        {
            var tokenData = HttpUtility.ParseQueryString(response);
            var error = "";
            var problem = tokenData["oauth_problem"];

            if(!string.IsNullOrEmpty(problem))
            {
                if(problem == "user_refused")
                {
                    error = problem;
                }
                else
                {
                    error = tokenData["oauth_parameters_rejected"];
                    if(string.IsNullOrEmpty(error))
                    {
                        error = response;
                    }
                }
            }
            return error == "user_refused" || error == "xoauth_password" || error == "xoauth_login_name";
        }

        /// <summary>
        /// Unlike the string overload, every non-OK status, 401 included, becomes POSRestException,
        /// which is the exception UnauthorizedRestart acts on.
        /// </summary>
        public static IObservable<T> ExecuteRx<T>(this RestClient client, RestRequest request)
            where T : new()
        {
            Action<RestRequest, Action<IRestResponse<T>>> callback = (r, a)=> client.ExecuteAsync<T>(r, (x, h) => a(x));
            return FromCallbackPattern(request, callback)
                    .Select(x =>
                    {
                        if (x.StatusCode == HttpStatusCode.OK)
                            return x.Data;
                        throw new POSRestException(x);
                    }
                );
        }

        /// <summary>
        /// On a POSRestException carrying 401 the source is resubscribed once, which reissues the
        /// request; a second 401 reaches the subscriber.
        /// </summary>
        public static IObservable<T> UnauthorizedRestart<T>(this IObservable<T> source)
        {
            return source.Catch<T, Exception>(e =>
                {
                    var exception = e as POSRestException;

                    if(exception != null)
                    {
                        if (exception.Code == HttpStatusCode.Unauthorized){
                            return source;
                        }
                    }

                    // Any other exception, including POSAuthException, is passed on unchanged.
                    return Observable.Throw<T>(e);
                }
            );
        }
    }

    /// <summary>
    /// Thrown by the string ExecuteRx; IsInvalidLogin tells a rejected login name, password or user
    /// refusal apart from a plain 401.
    /// </summary>
    public class POSAuthException : Exception
    {
        public bool IsInvalidLogin { get; set; }

        public POSAuthException(string message) : base(message){}
    }

    public class POSRestException : Exception
    {
        private readonly string _message;
        public HttpStatusCode Code { get; private set; }
        public string Description { get; private set; }
        public string ErrorCode { get; private set; }

        public POSRestException(IRestResponse responce)
        {
            XNamespace con = XdomHelper.POSResource;
            Code = responce.StatusCode;
            // Description takes the HTTP status text first and RestSharp's ErrorMessage second; a
            // timeout with neither reports whole seconds, so a TimeoutValue of 30000 gives
            // "Request timed out after 30 seconds".
            Description = string.IsNullOrEmpty(responce.StatusDescription)? responce.ErrorMessage: responce.StatusDescription;
            if(string.IsNullOrEmpty(Description) && responce.ResponseStatus == ResponseStatus.TimedOut)
            {
                Description = string.Format("Request timed out after {0} seconds", POSRest.TimeoutValue/1000);
            }

            // Only the exact content type application/xml is parsed for ErrorCode and Message in
            // the POSResource namespace; any other value, one with a charset suffix included,
            // leaves both null.
            if (responce.ContentType != "application/xml")
                return;
            var message = XElement.Parse(responce.Content);
            ErrorCode = message.ElementString(con + "ErrorCode");
            _message = message.ElementString(con + "Message");
        }

        /// <summary>
        /// Uses the server's XML message when one was parsed and falls back to Description
        /// otherwise.
        /// </summary>
        public override string Message
        {
            get { return _message ?? Description; }
        }
    }
}
