/*
 * Adapts the shell's Logger to the add-on logging contract. Each of its twelve methods calls the
 * Logger method of the same level with the same argument, with no filtering, formatting or added
 * context.
 */
namespace Intuit.LORVIVIO.QBPOSInterop.Addons
{
  using System;
  using Intuit.LORVIVIO.AddonContracts.Host;
  using Logger = ZenvoVel.Logging.Logger;

  /// <summary>
  /// Hands an add-on's log calls to the shell's logger of the add-on's owner type.
  /// </summary>
  public class AddonLoggerWrapper : IPOSLogger
  {
    private readonly Logger _logger;

    /// <summary>
    /// The logger is stored unchecked, so a null one throws on the first log call rather than here.
    /// </summary>
    public AddonLoggerWrapper(Logger logger)
    {
      _logger = logger;
    }

    public void Verbose(string message) { _logger.Verbose(message); }
    public void Verbose(Exception ex) { _logger.Verbose(ex); }
    public void Debug(string message) { _logger.Debug(message); }
    public void Debug(Exception ex) { _logger.Debug(ex); }
    public void Inform(string message) { _logger.Inform(message); }
    public void Inform(Exception ex) { _logger.Inform(ex); }
    public void Warn(string message) { _logger.Warn(message); }
    public void Warn(Exception ex) { _logger.Warn(ex); }
    public void Error(string message) { _logger.Error(message); }
    public void Error(Exception ex) { _logger.Error(ex); }
    public void Fatal(string message) { _logger.Fatal(message); }
    public void Fatal(Exception ex) { _logger.Fatal(ex); }
  }
}
