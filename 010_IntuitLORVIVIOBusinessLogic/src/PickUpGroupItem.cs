/// <summary>
/// Plain data object for a pickup group entry: the item's position, identity, price, cost and store
/// quantity.
/// </summary>
public class PickUpGroupItem
{
    public double Price1 { get; set; }
    public int ItemPos { get; set; }
    public long ItemSID { get; set; }
    public string Desc1 { get; set; }
    public double QtyStore1 { get; set; }
    public string Size { get; set; }
    public double Cost { get; set; }
    public string DeptName { get; set; }
    public string ItemAttribute { get; set; }
}
