/*
 * Ranks elastic priority levels, each with an explicit fixed numeric value.
 */
namespace QBPOSShell.Presentation.Controls
{
    public enum ElasticPriority
    {
        None = 0,
        Filler = 1,
        Optional = 2,
        Normal = 3
    }
}
