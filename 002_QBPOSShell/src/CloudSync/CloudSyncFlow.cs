/*
 * Caches values from key-value storage or REST calls, so callers run the slower asynchronous fetch
 * only when the cached value is missing or stale. DependencyFlow holds the value and its read
 * time, and subclasses supply the read, save and fetch steps. SessionFlow counts as valid only
 * while RealmFlow is.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.WebStorage;
using ZenvoVel.Logging;
using QBPOSShell.Properties;

namespace QBPOSShell.CloudSync
{
  public abstract class DependencyFlow<T> where T : class
  {
    protected readonly Logger Logger;

    private T _value;
    private DateTime _readTime;																


    protected DependencyFlow()
    {
      Logger = new Logger(GetType());
    }

    protected abstract IObservable<T> LongFlow();            // Asynchronous flow for valid dependencies

    protected abstract T ReadValue();                        // Synchronous read of the value from the source

    protected abstract void SaveValue(T value);              // Save new flow value

    protected virtual void UpdateDependents(T value)
    {
    }

    protected virtual bool CheckDependencies()
    {
      return true;
    }

    /// <summary>
    /// A MinValue read time forces the next IsValid to re-read the source.
    /// </summary>
    protected void MarkUnread()
    {
      _value = null;
      _readTime = DateTime.MinValue;
    }

    /// <summary>
    /// Deferred, so validity is checked at each subscription. A valid cache is replayed; otherwise
    /// LongFlow runs and SetValue stores its result.
    /// </summary>
    public IObservable<T> Flow
    {
      get
      {
        return Observable.Defer(() => IsValid() ? 
          Observable.Return(_value) : 
          LongFlow().Do(SetValue));
      }
    }

    /// <summary>
    /// The source is re-read only after more than 5 seconds: a read at t=0 serves a check at t=3
    /// from the cache, while a check at t=6 reads again. A null value or any exception means
    /// invalid.
    /// </summary>
    public bool IsValid()
    {
      try
      {
        if (!CheckDependencies())
          return false;

        if ((DateTime.Now - _readTime).TotalSeconds > 5)
        {
          _value = ReadValue();
          _readTime = DateTime.Now;

          if (_value != null)
            UpdateDependents(_value);
        }

        return _value != null;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// The value is saved first, so if SaveValue throws, the cache stays unchanged. Dependents are
    /// updated even for null, whereas IsValid updates them only for non-null values.
    /// </summary>
    public void SetValue(T value)
    {
      SaveValue(value);
      _readTime = DateTime.Now;
      UpdateDependents(value);
      _value = value;
    }

    public void Invalidate()
    {
      SetValue(null);
      Logger.Debug("Invalidated");
    }
  }

  public abstract class TicketFlow : DependencyFlow<string>
  {
    private readonly string _ticketName;
    protected readonly KeyValueStorage Kvs;
    protected readonly POSRest Rest;

    protected TicketFlow(string ticketName, POSRest rest, KeyValueStorage kvs) 
    {
      _ticketName = ticketName;
      Rest = rest;
      Kvs = kvs;

      kvs.WhenDisconnected.Subscribe(_ => MarkUnread());
    }

    protected override string ReadValue()
    {
      // An empty stored ticket is returned as null, so IsValid treats it as missing.
      var ticket = Kvs[_ticketName];
      if (!string.IsNullOrEmpty(ticket))
        return ticket;

      return null;
    }

    protected override void SaveValue(string value)
    {
      Kvs[_ticketName] = value;
    }
  }

  public class CredentialsFlow : DependencyFlow<WebCredentials>
  {
    private readonly KeyValueStorage _kvs;
    private readonly POSRest _posRest;

    public CredentialsFlow(POSRest rest, KeyValueStorage kvs)
    {
      _kvs = kvs;
      _posRest = rest;

      kvs.WhenDisconnected.Subscribe(_ => MarkUnread());
    }

    /// <summary>
    /// Both paths build credentials from the login held by POSRest, with an empty password.
    /// SaveValue keeps only the login, so a password set through SetValue lives only in the cache
    /// until a re-read replaces it.
    /// </summary>
    protected override IObservable<WebCredentials> LongFlow()
    {
      var webCredentails = new WebCredentials
      {
        Login = _posRest.PaymentsWebLogin,
        Password = ""
      };

      return Observable.Return(webCredentails)
        .Do(x => Logger.Debug("Async flow - credentials for " + x.Login));
    }

    protected override WebCredentials ReadValue()
    {
      var webCredentails = new WebCredentials
        {
          Login = _posRest.PaymentsWebLogin,
          Password = ""
        };

      Logger.Debug("Sync flow - credentials for " + webCredentails.Login);
      return webCredentails;
    }

    protected override void SaveValue(WebCredentials value)
    {
      _posRest.PaymentsWebLogin = value.Login;
    }
  }

  public class RealmFlow : TicketFlow
  {
    public RealmFlow(POSRest rest, KeyValueStorage kvs) : base("Realm", rest, kvs)
    {
      try
      {
        // If the environment setting fails to load, Production is used. Failures loading the
        // custom URIs are ignored.
        rest.WebEnvironment = (WebEnvironment)Settings.Default.WebEnvironment;
      }
      catch (Exception)
      {
        rest.WebEnvironment = WebEnvironment.Production;
      }
      try
      {
        rest.CustomUri = Settings.Default.CustomResourcesUri;
        rest.CustomOAuthUri = Settings.Default.CustomOAuthUri;
      }
      catch (Exception)
      {
      }
    }

    protected override IObservable<string> LongFlow()
    {
      // The realm comes straight from storage and may be null. SetValue then caches it as it is.
      var realm = Kvs["Realm"];
      return Observable.Return(realm)
        .Do(x => Logger.Debug("Async flow - realm id " + x))
        .Select(realm_ => realm_);
    }

    protected override string ReadValue()
    {
      var realm = base.ReadValue();
      Logger.Debug("Sync flow - realm id " + realm);

      return realm;
    }

    protected override bool CheckDependencies()
    {
      return true;
    }

    /// <summary>
    /// Keeps the realm id in POSRest in step with every read or set, including null from
    /// Invalidate.
    /// </summary>
    protected override void UpdateDependents(string value)
    {
      Rest.RealmId = value;
    }
  }

  public class SessionFlow : TicketFlow
  {
    private readonly RealmFlow _realm;

    public SessionFlow(POSRest rest, KeyValueStorage kvs, RealmFlow realm) : base ("SessionTicket", rest, kvs)
    {
      _realm = realm;
    }

    protected override IObservable<string> LongFlow()
    {
      return _realm.Flow
        .SelectMany(realm => Rest.GetSessionTicket().Do(x => Logger.Debug("Async flow - session " + x)),
        (realm, sess) => sess).UnauthorizedRestart();
    }

    protected override string ReadValue()
    {
      var session = base.ReadValue();
      Logger.Debug("Sync flow - session " + session);
      return session;
    }

    protected override bool CheckDependencies()
    {
      // Ties session validity to the realm. When the realm is invalid, Flow runs LongFlow, which
      // waits on the realm flow before fetching a session ticket.
      return _realm.IsValid();
    }
  }
}
