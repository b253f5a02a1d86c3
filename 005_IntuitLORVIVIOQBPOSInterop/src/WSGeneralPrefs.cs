namespace Intuit.LORVIVIO.QBPOSInterop
{
    //Web client settings
    public class WSGeneralPrefs
    {
        public WSGeneralPrefs()
        {
            Clear();
        }

        public void Clear()    
        {
            AutoLogoff = false;   
            // Default auto log off interval is 15 when the object is created or cleared.
            AutoLogoffTime = 15;
            TouchScreenEnabled = false;
            DefaultEMVDebit = false;
        }
        //general settings
        public bool AutoLogoff { get; set; }           //auto log off
        public int AutoLogoffTime { get; set; }        //auto log off time interval

        public bool TouchScreenEnabled { get; set; }    

        // default credit card type setting
        public bool DefaultEMVDebit { get; set; }    
    }

}
