/*
 * Maps a JSON role onto three properties and flags GoPayment core roles.
 */
using Newtonsoft.Json;

namespace Intuit.LORVIVIO.WebStorage.Model
{
    public class Role
    {
        [JsonProperty("roleId")]
        public string RoleId { get; set; }

        [JsonProperty("roleType")]
        public string RoleType { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// A null RoleId yields false, and the substring match is case-sensitive.
        /// </summary>
        public bool IsGoPaymentRoleAvailable => RoleId?.Contains("Intuit.ims.gopayment.GoPayment_Core") == true;
    }
}
