/*
 * A value pair of a name and a Stopper flag that describes one application action.
 */
namespace Intuit.LORVIVIO.QBPOSInterop
{
    public struct ApplicationAction
    {
        public string Name { get; set; }
        public bool Stopper { get; set; }
    }
}
