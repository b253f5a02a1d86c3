using Intuit.LORVIVIO.WebStorage.Model;

namespace Intuit.LORVIVIO.WebStorage.Serializers
{
    using Intuit.LORVIVIO.WebStorage.Model;
    public partial class PostDeserializer : JsonDeserializer<CdmObject>
    {
        /// <summary>
        /// Constructor for Post
        /// </summary>
        public PostDeserializer()
            : base()
        {
        }  
    }
}
