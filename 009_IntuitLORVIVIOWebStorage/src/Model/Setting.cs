/*
 * A key and value pair stored as a POS entity.
 */
namespace Intuit.LORVIVIO.WebStorage.Model
{
    public class Setting : POSEntity
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
