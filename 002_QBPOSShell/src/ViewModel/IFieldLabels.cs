/*
 * Returns the label text for a given field name.
 */
namespace QBPOSShell.ViewModel
{
    public interface IFieldLabels
    {
        string FieldLabel(string fieldName);
    }
}
