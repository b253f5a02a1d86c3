/*
 * Three statuses; TRIAL is an alias sharing Trial's value of 1.
 */
namespace Intuit.LORVIVIO.QBPOSInterop
{
    public enum MASStatus
    {
        Active, Trial, Declined,
        TRIAL = Trial
    }
}
