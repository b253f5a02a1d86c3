namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// The start-up splash window; setting IsDismissed lets it close.
    /// </summary>
    public interface ISplash
    {
        bool IsDismissed { get; set; }
    }
}
