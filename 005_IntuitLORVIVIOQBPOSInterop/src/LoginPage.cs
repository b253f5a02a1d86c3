/*
 * Two login progress pages: one that takes no user input, and one that collects a user name and
 * password and offers a list of users.
 */
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class LoginNoSecurityPage : GenericProgressPage
    {
        public LoginNoSecurityPage(int pageId)
            : base(pageId)
        {
            PageDescription = "Logging in...";
        }
    }

    public class LoginSecurityPage : GenericProgressPage
    {
        public LoginSecurityPage(int pageId)
            : base(pageId, WizardPageType.Normal)
        {
            PageDescription = "Log in";
            // UserList starts empty and has a private setter, so callers fill this same list
            // instance.
            UserList = new List<string>();
        }
        /// <summary>
        /// Next needs a non-empty user name as well as whatever the base page requires.
        /// </summary>
        public override bool CanGoNext()
        {
            return string.IsNullOrEmpty(UserName) == false && base.CanGoNext();
        }

        public List<string> UserList { get; private set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool FocusPassword
        {
            get
            {
                return string.IsNullOrEmpty(UserName) == false;
            }
        }

    }
}
