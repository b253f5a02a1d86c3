/*
 * Backs a logon form. It collects a user name and password and hands them on as the user and pwd
 * parameters. It fetches the list of known users from the service on demand, and shows any message
 * passed in its arguments as the error text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class LogonVM : InputVM
    {
        private string _errorText;
        private readonly POSService _service;

        public LogonVM(POSService service)
        {
            NeedsProgress = true;
            _service = service;
        }

        public string ErrorText
        {
            get { return _errorText; }

            set
            {
                _errorText = value;
                RaisePropertyChanged("ErrorText");
            }
        }

        /// <summary>
        /// A Login input after a failed logon carries the engine's reason, shown as the error.
        /// </summary>
        public override void ArgsUpdated()
        {
            ErrorText = Args.Message;
        }

        public List<string> UserList
        {
            get
            {
                // The service is queried on every read of UserList, and the reply must be
                // well-formed XML or XElement.Parse throws.
                string response  = _service.RESTQuery("security/userlist");
                var    userlistElem = XElement.Parse(response);
                
                // Takes the text of each direct User child in document order, e.g.
                // <x><User>a</User><User>b</User></x> gives [a, b].
                return new List<string>(from el1 in userlistElem.Elements("User") select el1.Value);
            }
        }

        public bool IsProgressActive
        {
            get { return false; }
        }

        public string UserName
        {
            get;
            set;
        }

        public string Password
        {
            get;
            set;
        }

        public override IEnumerable<Tuple<string, string>> Parameters()
        {
            yield return Tuple.Create("user", UserName);
            yield return Tuple.Create("pwd", Password);
        }

        public bool FocusPassword
        {
            // True as soon as UserName holds any text, so focus can go straight to the password.
            get { return !String.IsNullOrEmpty(UserName); }
        }
    }
}
