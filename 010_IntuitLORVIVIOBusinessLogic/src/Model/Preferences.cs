/*
 * Carries a settable integer paired with a string value, without any logic.
 */
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    public class Preferences
    {
        public int PreferenceNO { get; set; }
        public string PreferenceValue { get; set; }


    }
}
