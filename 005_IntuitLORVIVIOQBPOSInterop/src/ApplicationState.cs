namespace Intuit.LORVIVIO.QBPOSInterop
{
    using System;
    using System.Xml.Linq;
    using System.Linq;

    public class ApplicationState
    {
        public ApplicationStateType StateType { get; private set; }

        public ApplicationActions Actions { get; private set; }

        /// <summary>
        /// Holds the same flags as Actions, but only those whose latest occurrence was reported
        /// with severity "error".
        /// </summary>
        public ApplicationActions Severity { get; private set; }
        
        // converts enum of type ApplicationStateType to a string
        // parameter : type of type ApplicationStateType  enum 
        // returns string
        public static string GetStateName(ApplicationStateType type)
        {
            switch (type)
            {
                case ApplicationStateType.Disconnected: return "Disconnected";
                case ApplicationStateType.Connected: return "Connected";
                case ApplicationStateType.Verified: return "Verified";
                case ApplicationStateType.Ready: return "Ready";
                case ApplicationStateType.Locked: return "Locked";
                case ApplicationStateType.SyncServicesInProgress: return "SyncServicesInProgress";
                default :return "";

            }
        }

        // Reads the ApplicationState from POS Service..
        // Parameter : Service of type POSservice
        // returns ApplicationState class object
        public static ApplicationState ReadApplicationState(POSService service)
        {
            if (service == null)
            {
                return null;
            }

            var xmlResponse = service.RESTQuery("application/state");

            // Parse throws on malformed XML, so a bad response ends the read instead of returning
            // a partial state.
            var xmlDoc = XElement.Parse(xmlResponse);

            var applicationState = new ApplicationState();
            //reads state of all the xml elements
            foreach (var item in xmlDoc.Attributes())
            {
                // Matching on the local name ignores any namespace. If no state attribute is
                // present, StateType keeps its default value.
                if (item.Name.LocalName == "state")
                {
                    applicationState.SetStateType(item.Value);
                }
            }
            //reads action of all the xml elements
            //checks severity and sets state of application 
            foreach (var element in xmlDoc.Elements("Action"))
            {
                var severity = element.Attributes("severity").FirstOrDefault();
                // The severity check is case-insensitive, and a missing severity attribute counts
                // as not an error.
                var isError = severity != null && string.Compare(severity.Value, "error", true) == 0;
                applicationState.SetApplicationAction(element.Value, isError);
            }
            return applicationState;
        }

        //converts enum of type ApplicationActions to a string
        // parameter : action of type ApplicationActions enum
        // returns string
        public static string GetActionName(ApplicationActions action)
        {
            switch (action)
            {
                case ApplicationActions.UpdateApplication: return "UpdateApplication";
                case ApplicationActions.UpdateDatabase: return "UpdateDatabase";
                case ApplicationActions.LoginRequired: return "LoginRequired";
                case ApplicationActions.MarkedForShutdown: return "MarkedForShutdown";
                case ApplicationActions.UnsettledBatch: return "UnsettledBatch";
                case ApplicationActions.BackupRequired: return "BackupRequired";
                case ApplicationActions.SetupRequired: return "SetupRequired";
                case ApplicationActions.LicenseCheckIsNeeded: return "LicenseCheckIsNeeded";
                case ApplicationActions.VoiceAuth: return "VoiceAuth";
                default: return "";
            }
        }

        //This method will take the service class as a parameter and look and see if theLicense check is needed.
        // Check the ApplicationState for the LicenseCheckIsNeeded flag and return true if it is set.
        // parameter : Service of type POSService
        // returns bool
        public static bool IsLicenceCheckNeeded(POSService service)
        {

            ApplicationState appState = ApplicationState.ReadApplicationState(service);
            // Only the pending action is tested here, not whether it was marked as an error.
            return (appState.Actions & ApplicationActions.LicenseCheckIsNeeded) != 0;
        }

        // This method takes a state string which is read from POS application status
        // and translated into internal enum representing the state of the POS application.
        // parameter : stateName of type string
        public void SetStateType(string stateName)
        {
            foreach (var item in Enum.GetValues(typeof(ApplicationStateType)))
            {
                // The comparison is case-insensitive, so "READY" and "ready" both map to Ready.
                if (string.Compare(GetStateName((ApplicationStateType)item), stateName, true) == 0)
                {
                    this.StateType = (ApplicationStateType)item;
                    return;
                }
            }

            // Any state name that is not recognised is treated as Disconnected, so an unexpected
            // value never leaves an earlier state in place.
            this.StateType = ApplicationStateType.Disconnected;
        }

        //This method takes the action name string and sets the internal action enum which are pending from POS application.
        // parameter : actionName of type string
        //parameter : severity of type bool
        public void SetApplicationAction(string actionName, bool severity)
        {
            foreach (var item in Enum.GetValues(typeof(ApplicationActions)))
            {
                if (string.Compare(GetActionName((ApplicationActions)item), actionName, true) == 0)
                {
                    // Actions only accumulate. A name that matches no known action is ignored and
                    // changes nothing.
                    this.Actions |= (ApplicationActions)item;
                    if (severity)
                    {
                        this.Severity |= (ApplicationActions)item;
                    }
                    else
                    {
                        // Clearing the bit means the last occurrence of an action decides its
                        // severity, while its bit in Actions stays set.
                        this.Severity &= ~((ApplicationActions)item);
                    }

                    return;
                }
            }
        }
    }
}
