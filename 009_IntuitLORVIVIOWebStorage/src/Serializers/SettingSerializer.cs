/*
 * Sets the root element and resource name that the inherited serializer uses for settings.
 */
using Intuit.LORVIVIO.WebStorage.Model;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    public class SettingSerializer : POSSerializer<Setting>
    {
        public SettingSerializer()
        {
            RootElement = "Setting";
            ResourceName = "setting";
        }
    }
}
