/*
 * Maps a Setting to and from POS XML. Outgoing keys gain a "web_" prefix, and incoming keys lose
 * it again, so "theme" travels as "web_theme" and comes back as "theme".
 */
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.WebStorage.Model;
using System.Xml.Linq;

namespace QBPOSShell.CloudSync
{
    public static class SettingConvertor
    {
        public static XElement ToPOSXml(this Setting setting)
        {
            return new XElement("Setting",
                new XElement("MobileSyncToken", setting.SyncToken + 1), //Make sure we are greater than the current token.
                new XElement("MobileId", setting.Id),
                new XElement("Key", "web_" + setting.Key),
                new XElement("Value", setting.Value)
            );
        }

        /// <summary>
        /// Keys without the prefix are returned unchanged. Remove(0, 4) strips exactly the four
        /// characters of "web_".
        /// </summary>
        static string FixKeyForUpload(string key)
        {
            if (!key.StartsWith("web_"))
                return key;
            
            return key.Remove(0, 4);
        }

        /// <summary>
        /// The sync token, id, key, value and last-updated time are read from the POS element, and
        /// the key is un-prefixed before it is stored.
        /// </summary>
        public static Setting ToSetting(this XElement xml)
        {
            var result = new Setting()
            {
                Key = FixKeyForUpload(xml.ElementString("Key")),
                MetaData = new MetaData() {LastUpdatedTime = xml.ElementDate("LastUpdated")},
                SyncToken = xml.ElementSyncToken("MobileSyncToken"),
                Id = xml.ElementId("MobileId"),
                Value = xml.ElementStringCloud("Value")
            };
            return result;
        }

    }
}
