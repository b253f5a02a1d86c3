/*
 * Upgrades an older merchant account to the newer payments service through chained reactive HTTP
 * calls, and can also link a gift card store ID. Upgrade runs these steps in order: sign in, fetch
 * user info, post the upgrade, look up the bound user for the returned company id, and query the
 * merchant account. The gift setup step runs only when a gift account is given. Every step writes
 * into one shared MSUpgradeResult and into key-value storage, and errors become a status on that
 * result. SetupGift runs the gift step on its own for the current realm.
 */
using System;
using System.Net;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Xml.Linq;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.WebStorage;
using Intuit.LORVIVIO.WebStorage.MASModel;
using Intuit.LORVIVIO.WebStorage.Model;

namespace QBPOSShell.CloudSync.Authentication
{
  public static class MerchantServiceUpgrader
  {
    /// <summary>
    /// Emits at most one MSUpgradeResult and reports failures through Status and ErrorMessage, not
    /// OnError. If a request times out it yields no element, and the returned sequence then
    /// completes empty.
    /// </summary>
    public static IObservable<MSUpgradeResult> Upgrade(
      IComponentContext context, 
      string oldMerchantNumber, 
      string oldGiftAccount,
      string login,
      string password)
    {
      var credentialsFlow = context.Resolve<CredentialsFlow>();
      // SetValue pushes the login into POSRest before any request is built, and caches the full
      // credentials, password included, in the flow.
      credentialsFlow.SetValue(new WebCredentials
        {
          Login = login, Password = password
        });
      var realmFlow = context.Resolve<RealmFlow>();
      var posRest = context.Resolve<POSRest>();
      var mas = context.Resolve<MASProcessor>();
      var kvs = context.Resolve<KeyValueStorage>();

      // Every closure below captures this one object and changes it as steps succeed or fail. It
      // starts as Success and is emitted as-is when nothing fails.
      var result = new MSUpgradeResult
      {
        Status = UACallStatus.Success
      };

      // Item1 of the parsed upgrade response is the company id, which is parsed as a long to find
      // the bound user. A non-numeric id throws here and is reported as a MAS failure. The chain
      // passes the bound user on for the gift step.
      var upgradeMerchantAccount = posRest.GetUserInfo().SelectMany(user =>
            CreateUpgradeRequest(user, posRest.WebEnvironment, oldMerchantNumber)
            .ProcessRequest(1.Minutes())
            .Select(x => ParseMASUpgradeResponse(x, oldMerchantNumber)),
        (user, masResponse) => new { user, masResponse })
        .SelectMany(a => posRest.GetBoundUserInfo(long.Parse(a.masResponse.Item1)),
          (a, realmUser) => new { a, realmUser })
        .SelectMany(a => mas.MerchantAccountQuery(a.realmUser.MASTicket())
            .Do(x =>
              {
                kvs["IsUpgraded"] = "true";
                result.IsGiftEnabled = x.IsGiftCardAccepted;
              }),
          (a, merchantAccountResponse) => a.realmUser);

      // Without a gift account the chain ends after the merchant step, so any error counts as a
      // MAS failure.
      if (string.IsNullOrEmpty(oldGiftAccount))
      {
        return upgradeMerchantAccount
          .Select(_ => result)
          .Catch<MSUpgradeResult, Exception>(e =>
            {
              result.Status = UACallStatus.MASFailure;
              result.ErrorMessage = e.Message;
              return Observable.Return(result);
            }
          );
      }

      // Set once the merchant step has produced its user, so the catch below can tell which phase
      // failed.
      var isMasUpgraded = false;
      var upgradeGift = upgradeMerchantAccount
        .Do(_ =>
            isMasUpgraded = true
        )
        .SelectMany(realmUser =>
            CreateGiftSetupRequest(realmUser, posRest.WebEnvironment, oldGiftAccount)
            .ProcessRequest(1.Minutes())
            .Select(x => ParseGiftSetupResponse(x, oldGiftAccount))
            .Do(_ =>
            {
              kvs["ConnectedToGift"] = "true";
              kvs["GiftAccountNumber"] = oldGiftAccount;
              result.IsGiftEnabled = true;
            }), 
            (realmUser, giftResponce) => result);

      // For example, if the upgrade succeeds and the gift service answers 433, isMasUpgraded is
      // true, so Status becomes GiftFailure while "IsUpgraded" stays stored.
      return upgradeGift
        .Catch<MSUpgradeResult, Exception>(e =>
          {
            result.Status = isMasUpgraded ? UACallStatus.GiftFailure : UACallStatus.MASFailure;
            result.ErrorMessage = e.Message;
            return Observable.Return(result);
          }
        );
    }

    /// <summary>
    /// An empty ID finishes at once with one Unit and sends no request. Unlike Upgrade, errors here
    /// reach the subscriber as OnError.
    /// </summary>
    public static IObservable<Unit> SetupGift(IComponentContext context, string giftAccount)
    {
      if (string.IsNullOrEmpty(giftAccount))
      {
        return Observable.Return(new Unit());
      }

      var realmFlow = context.Resolve<RealmFlow>();
      var posRest = context.Resolve<POSRest>();
      var kvs = context.Resolve<KeyValueStorage>();

      var getRealmUser = realmFlow.Flow.SelectMany(
          realm => posRest.GetBoundUserInfo(),
          (realm, user) => user)
        .UnauthorizedRestart();

      return getRealmUser.SelectMany(
        user =>
          CreateGiftSetupRequest(user, posRest.WebEnvironment, giftAccount)
          .ProcessRequest(1.Minutes())
          .Select(x => ParseGiftSetupResponse(x, giftAccount))
          .Do(_ =>
          {
             kvs["ConnectedToGift"] = "true";
             kvs["GiftAccountNumber"] = giftAccount;
          }),
        (user, uaResponse) => new Unit());
    }

    /// <summary>
    /// Any environment not listed, Production included, uses the default host. The body is written
    /// to the request stream before the request is returned.
    /// </summary>
    private static WebRequest CreateUARequest(this User userInfo, WebEnvironment webEnv, string api, string apiKey, string body, string authParams)
    {
      string protocol;

      switch (webEnv)
      {
        case WebEnvironment.QA:
          protocol = "https://merchant.qa.payments.example/api/v1/" + api;
          break;
        case WebEnvironment.QA2:
          protocol = "https://merchant.qa2.payments.example/api/v1/" + api;
          break;
        case WebEnvironment.PTC:
          protocol = "https://merchant.ptcfe.payments.example/api/v1/" + api;
          break;
        case WebEnvironment.Perf:
          protocol = "https://merchant.perf.payments.example/api/v1/" + api;
          break;
        case WebEnvironment.SteelLabs:
          protocol = "https://merchant.stgl.payments.example/api/v1/" + api;
          break;
        case WebEnvironment.Staging:
          protocol = "https://merchant.stgf.payments.example/api/v1/" + api;
          break;
        default:
          protocol = "https://merchant.payments.example/api/v1/" + api;
          break;
      }

      // This setting applies to the whole process, not only to this request.
      ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

      var request = (HttpWebRequest)WebRequest.Create(protocol);
      request.Method = "POST";
      request.Accept = "text/xml";
      request.ContentType = "application/x-www-form-urlencoded";
      request.Referer = protocol;
      // authParams is appended as-is, so it must begin with its own comma, as the realm id suffix
      // for gift setup does.
      var authHeader = string.Format("INTUIT_IAM x_intuit_authid={0},x_intuit_ticket={1}", userInfo.AuthId, userInfo.Ticket) + authParams;
      request.Headers.Add(HttpRequestHeader.Authorization, authHeader);

      request.Headers.Add("UA-API-Key", apiKey);

      var bodyStream = request.GetRequestStream();
      var bytes1 = Encoding.UTF8.GetBytes(body);
      bodyStream.Write(bytes1, 0, bytes1.Length);

      return request;
    }

    private static WebRequest CreateUpgradeRequest(this User userInfo, WebEnvironment webEnv, string oldMerchantNumber)
    {
      // Dashes are stripped from the number, so "1234-5678" is sent as merchantNumber=12345678.
      return CreateUARequest(userInfo, webEnv, "posupgrade", "<UPGRADE_API_KEY>", "merchantNumber=" + oldMerchantNumber.Replace("-", ""), "");
    }

    /// <summary>
    /// Code 200 yields the company id and name. Every other code throws, and Upgrade copies the
    /// exception message into ErrorMessage.
    /// </summary>
    private static Tuple<string, string> ParseMASUpgradeResponse(this WebResponse response, string merchantAccount)
    {
      var xml = XElement.Load(response.GetResponseStream());

      var code = xml.ElementInt("code");
      var message = xml.ElementString("message");

      if (code == 200)
      {
        var companyId = xml.ElementsString("data", "companyinfo", "companyid");
        var companyName = xml.ElementsString("data", "companyinfo", "companyname");
        return Tuple.Create(companyId, companyName);
      }

      if (code == 435)
      {
        throw new Exception(string.Format("The previous merchant account number {0} is already assigned to a payments account that cannot be accessed using the current user name and password. Code {1}", merchantAccount, code));
      }

      throw new Exception(string.Format("Error upgrading merchant account. Code {0} ({1})", code, message));
    }

    private static WebRequest CreateGiftSetupRequest(this User userInfo, WebEnvironment webEnv, string giftAccount)
    {
      return CreateUARequest(userInfo, webEnv, "posgiftcardsetup", "<GIFT_SETUP_API_KEY>", "giftCardStoreID=" + giftAccount, ",x_intuit_realmid=" + userInfo.CurrentRealmId);
    }

    /// <summary>
    /// Only code 200 succeeds. Codes 433, 434 and 436 get specific messages, and any other code
    /// gets a generic one that includes the server's message.
    /// </summary>
    private static Unit ParseGiftSetupResponse(this WebResponse response, string giftAccount)
    {
      var xml = XElement.Load(response.GetResponseStream());

      var code = xml.ElementInt("code");
      var message = xml.ElementString("message");

      if (code == 200)
        return new Unit();
      if (code == 433)
        throw new Exception(string.Format("The Gift Card Store ID {0} is currently assigned to another Payments account. Code {1}", giftAccount, code));
      if (code == 434)
        throw new Exception(string.Format("The Payment account you’re trying to assign Gift Card Store ID {0} to already has a different Gift Card Store ID assigned. Code {1}", giftAccount, code));
      if (code == 436)
        throw new Exception("We apologize!  Your Gift Card account is not quite ready yet.  Please try to perform this operation later.");

      throw new Exception(string.Format("Error setting up gift card account. Code {0} ({1})", code, message));
    }

    /// <summary>
    /// FromAsyncPattern starts the call as soon as this method runs. On timeout the fallback is an
    /// empty sequence, so the caller sees completion with no response rather than an error.
    /// </summary>
    public static IObservable<WebResponse> ProcessRequest(this WebRequest wr, TimeSpan timeout)
    {
      var t = Observable.FromAsyncPattern<WebResponse>(wr.BeginGetResponse, wr.EndGetResponse)();
      
      return t.Timeout(timeout, Observable.Empty<WebResponse>());
    } 
  }
}
