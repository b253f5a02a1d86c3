/*
 * JSON models read with Newtonsoft: Realms wraps the realm list, and each Realm holds an id,
 * display names, email details and personas with their roles. JsonProperty maps the wire names;
 * properties without the attribute use their own names.
 */
namespace Intuit.LORVIVIO.WebStorage.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Newtonsoft.Json;

    public class Realms
    {
        [JsonProperty("realm")]
        public List<Realm> RealmList { get; set; }
    }

    public class Realm
    {
        [JsonProperty("realmId")]
        public long Id { get; set; }

        [JsonProperty("displayName")]
        public string[] RealmNames { get; set; }

        [JsonProperty("email")]
        public RealmEmailName RealmEmailDetails { get; set; }

        /// <summary>
        /// Taken from the first persona's email, not from RealmEmailDetails. It throws if Persona
        /// is null or empty, or if that persona has no email details.
        /// </summary>
        public string EmailAddress
        {
            get
            {
                return Persona[0].RealmEmailDetails.address;
            }
        }

        /// <summary>
        /// The first display name; it throws when RealmNames is null or empty.
        /// </summary>
        public string Name
        {
            get
            {
                return RealmNames[0];
            }
        }

        public string MerchantAccountNumber { get; set; }

        public bool IsPOSEnabled { get; set; }

        public bool IsGiftCardAccepted { get; set; }

        public bool IsHomeRealm { get; set; }

        public List<Persona> Persona { get; set; }

        public string RealmStatus { get; set; }

        public string GrantOffereingIds { get; set; }
    }

    public class RealmEmailName
    {
        public string address { get; set; }
    }

    public class Persona
    {
        [JsonProperty("email")]
        public RealmEmailName RealmEmailDetails { get; set; }

        public List<Role> Role { get; set; }

        public Boolean IsGoPaymentRoleAvailable
        {
            // False when Role is null; otherwise true if any role reports the flag.
            get { return Role != null && Role.Any(x => x.IsGoPaymentRoleAvailable); }
        }
    }

    public class PaymentsUserInfo
    {
        public string username { get; set; }

        [JsonProperty("email")]
        public UserEmailAddress EmailAddress { get; set; }
    }

    public class UserEmailAddress
    {
        public string address { get; set; }
    }
}
