// Stand-in for the online accounting service that QboSharp's client talks to: it keeps its data
// in memory (users, companies, each company's records with Id, SyncToken and times), and a host or
// test sets that data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using QboSharp.Model;

namespace QboSharp
{
    public class QboService
    {
        /// <summary>
        /// The service a new RestSharpOE talks to.
        /// </summary>
        public static readonly QboService Default = new QboService();

        private readonly List<KeyAndSecret> _consumers = new List<KeyAndSecret>();
        private readonly List<KeyAndSecret> _tokens = new List<KeyAndSecret>();
        private readonly Dictionary<string, List<QboEntity>> _records = new Dictionary<string, List<QboEntity>>();
        private uint _lastId;

        public QboService()
        {
            IsOnline = true;
            Users = new Dictionary<string, string>();
            Companies = new List<UserCompanyMap>();
            Clock = () => DateTime.Now;
        }

        /// <summary>
        /// False: every call fails as when the service cannot be reached.
        /// </summary>
        public bool IsOnline { get; set; }

        /// <summary>
        /// Login name to password.
        /// </summary>
        public Dictionary<string, string> Users { get; private set; }

        /// <summary>
        /// The companies a signed-in user may open.
        /// </summary>
        public List<UserCompanyMap> Companies { get; private set; }

        /// <summary>
        /// Gives CreateTime and LastUpdatedTime of the records written.
        /// </summary>
        public Func<DateTime> Clock { get; set; }

        internal KeyAndSecret CreateConsumer()
        {
            Reach();
            var consumer = NewKey();
            _consumers.Add(consumer);
            return consumer;
        }

        internal KeyAndSecret GetAccessToken(KeyAndSecret consumer, string userName, string password)
        {
            Reach();
            if (!IsKnown(_consumers, consumer))
                throw new Exception("oauth_problem=consumer_key_rejected");
            string known;
            if (userName == null || !Users.TryGetValue(userName, out known))
                throw new Exception("oauth_problem=xoauth_login_name");
            if (known != password)
                throw new Exception("oauth_problem=xoauth_password");
            var token = NewKey();
            _tokens.Add(token);
            return token;
        }

        internal IEnumerable<UserCompanyMap> GetCompanies(KeyAndSecret consumer, KeyAndSecret token)
        {
            SignedIn(consumer, token);
            return Companies.ToList();
        }

        /// <summary>
        /// Copies of the company's records of type T changed after the marker, oldest first.
        /// </summary>
        internal IEnumerable<T> Query<T>(KeyAndSecret consumer, KeyAndSecret token, string companyId, DateTime marker)
            where T : QboEntity
        {
            SignedIn(consumer, token);
            return Records(companyId).OfType<T>()
                                     .Where(x => x.LastUpdatedTime > marker)
                                     .OrderBy(x => x.LastUpdatedTime)
                                     .Select(x => (T)x.Copy())
                                     .ToList();
        }

        internal T Post<T>(KeyAndSecret consumer, KeyAndSecret token, string companyId, T entity) where T : QboEntity
        {
            SignedIn(consumer, token);
            return Save(companyId, entity);
        }

        /// <summary>
        /// Id 0 creates the record; any other Id updates it, at the SyncToken it has. Returns a copy
        /// of the record as stored.
        /// </summary>
        public T Save<T>(string companyId, T entity) where T : QboEntity
        {
            var records = Records(companyId);
            var saved = (T)entity.Copy();
            saved.LastUpdatedTime = Clock();

            if (entity.Id == 0)
            {
                saved.Id = ++_lastId;
                saved.SyncToken = 0;
                saved.CreateTime = saved.LastUpdatedTime;
                records.Add(saved);
                return (T)saved.Copy();
            }

            var index = records.FindIndex(x => x.Id == entity.Id && x is T);
            if (index < 0)
                throw new Exception("Object Not Found: " + typeof(T).Name + " " + entity.Id);
            if (records[index].SyncToken != entity.SyncToken)
                throw new Exception("Stale Object Error: " + typeof(T).Name + " " + entity.Id + " is at SyncToken " + records[index].SyncToken);

            saved.SyncToken = entity.SyncToken + 1;
            saved.CreateTime = records[index].CreateTime;
            records[index] = saved;
            return (T)saved.Copy();
        }

        private List<QboEntity> Records(string companyId)
        {
            if (!Companies.Any(x => x.CompanyId == companyId))
                throw new Exception("Company not found: " + companyId);

            List<QboEntity> records;
            if (!_records.TryGetValue(companyId, out records))
                _records[companyId] = records = new List<QboEntity>();
            return records;
        }

        private void SignedIn(KeyAndSecret consumer, KeyAndSecret token)
        {
            Reach();
            if (!IsKnown(_consumers, consumer) || !IsKnown(_tokens, token))
                throw new Exception("oauth_problem=token_rejected");
        }

        private void Reach()
        {
            if (!IsOnline)
                throw new WebException("Unable to connect to the remote server", WebExceptionStatus.ConnectFailure);
        }

        private static bool IsKnown(IEnumerable<KeyAndSecret> issued, KeyAndSecret key)
        {
            return key != null && issued.Any(x => x.Key == key.Key && x.Secret == key.Secret);
        }

        private static KeyAndSecret NewKey()
        {
            return new KeyAndSecret(Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N"));
        }
    }
}
