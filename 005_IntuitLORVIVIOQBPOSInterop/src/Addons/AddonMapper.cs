/*
 * Translates the host's SchemaType values into the add-on contracts' POSArea and POSSchemaType, so
 * that entities seen by the host can be matched to add-on areas and schema requests.
 */
namespace Intuit.LORVIVIO.QBPOSInterop.Addons
{
  using System;
  using Intuit.LORVIVIO.AddonContracts;

  public static class AddonMapper
  {
    /// <summary>
    /// Maps an entity and its area kind to the add-on area. The edit area type gives the edit area; any
    /// other kind gives the view, parked or open area.
    /// </summary>
    public static POSArea SchemaToArea(SchemaType entity, EntityAreaType areaType)
    {
      // Any entity without a case, such as one for which no add-on area exists, gives
      // POSArea.Unknown instead of throwing.
      switch (entity)
      {
        case SchemaType.Customer:
          return areaType == EntityAreaType.Edit ? POSArea.CustomerEdit : POSArea.CustomerView;
        case SchemaType.Vendor:
          return areaType == EntityAreaType.Edit ? POSArea.VendorEdit : POSArea.VendorView;
        case SchemaType.Item:
          return areaType == EntityAreaType.Edit ? POSArea.InventoryEdit : POSArea.InventoryView;
        case SchemaType.Receipt:
          return areaType == EntityAreaType.Edit ? POSArea.InvoiceEdit : POSArea.InvoiceParked;
        case SchemaType.Voucher:
          return areaType == EntityAreaType.Edit ? POSArea.PurchaseOrderEdit : POSArea.PurchaseOrderOpen;
        default:
          return POSArea.Unknown;
      }
    }

    /// <summary>
    /// Unlike SchemaToArea, an unmapped type throws ArgumentOutOfRangeException; Vendor is accepted
    /// here although AddonLoader.Schema has no Vendor case.
    /// </summary>
    public static POSSchemaType SchemaToAddonSchema(this SchemaType schemaType)
    {
      switch (schemaType)
      {
        case SchemaType.Vendor:
          return POSSchemaType.Vendor;
        case SchemaType.Customer:
          return POSSchemaType.Customer;
        case SchemaType.Item:
          return POSSchemaType.Item;
        case SchemaType.Receipt:
          return POSSchemaType.Receipt;
        case SchemaType.Voucher:
          return POSSchemaType.Voucher;
        default:
          throw new ArgumentOutOfRangeException("schemaType");
      }
    }
  }
}
