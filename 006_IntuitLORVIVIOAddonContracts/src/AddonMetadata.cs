/*
 * Attribute classes whose properties MEF records as export metadata, since each carries
 * [MetadataAttribute]; each one implements the metadata interface with matching property names, so
 * importers can read the values through that interface.
 */
namespace Intuit.LORVIVIO.AddonContracts
{
    using System.ComponentModel.Composition;

    [MetadataAttribute]
    public class AddonMetadata : System.Attribute, IAddonMetadata
    {
        public POSArea Area { get; set; }
    }

    [MetadataAttribute]
    public class AccessPointMetadata : System.Attribute, IAccessPointMetadata
    {
        public POSAccessPoint AccessPoint { get; set; }

        public POSArea Area { get; set; }
    }

    [MetadataAttribute]
    public class ScanHandlerMetadata : System.Attribute, IScanHandlerMetadata
    {
        public POSScanType ScanType { get; set; }

        public POSArea Area { get; set; }
    }
}
