/*
 * Numeric result codes: zero means success, nonzero values mean failures.
 */
namespace Intuit.LORVIVIO.DynamicConfigEngine
{
    public enum STATUS
    {
        SUCCESS = 0,
        UNKNOWN_ERROR = 1,
        INVALID_JSON_LOCATION = 2,
        INVALID_JSON_DATA = 3
    }
}
