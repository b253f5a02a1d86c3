/*
 * Runs the prompt that asks whether to e-mail a sale receipt. It prefills the address from the
 * input parameters, validates a typed address, and before sending checks whether a running outlook
 * process can be reached through COM. If it cannot, it changes the message and the choices to an
 * OK/Exit confirmation, and on the next OK kills and restarts the outlook processes. The two
 * restart flags carry state between calls of IsChoiceEvaluationRequired, and Choices reads the
 * first of them, so the choices shown depend on the last evaluation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Sale
{
    public class EMailReceiptVM : InputVM
    {
        readonly POSService _posService;
        internal Dictionary<string, string> ReadInputParameters;

        private bool isOultLookNeedRestart;
        private bool isOultLookRestartConfirmed = false;

        public EMailReceiptVM(POSService posService)
        {
            _posService = posService;
            ReadInputParameters = InputParameters(_posService);
            Email = ReadInputParameters["EMail"];
            // The address field is shown only when no address was supplied, so a known address
            // skips validation and is sent as is.
            ShowEmailField = string.IsNullOrEmpty(Email.Trim());
            this.EmailConfirmationVisible = "Do you want to e-mail this receipt to the customer?";
        }

        public bool ShowEmailField { get; private set; }

        private string _email;

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                RaisePropertyChanged("Email");
            }
        }

        private string _emailConfirmationVisible;

        public string EmailConfirmationVisible
        {
            get { return _emailConfirmationVisible; }
            set 
            { 
                _emailConfirmationVisible = value; 
                RaisePropertyChanged("EmailConfirmationVisible"); 
            }
        }

        private bool ValidateEmail()
        {
            bool isValid = false;
            try
            {
                if (Email.IndexOf(";") >= 0)
                {
                    var emailList = Email.Split(';');
                    foreach (var emailValue in emailList)
                    {
                        isValid =  IsValidEmailAddress(emailValue.Trim());
                        if (isValid == false)
                            return isValid;
                    }
                }
                else
                    isValid = IsValidEmailAddress(Email.Trim());
            }
            catch (Exception)
            {}
            return isValid;
        }

        private bool IsValidEmailAddress(string s)
        {
            var regex = new Regex(@"^[\w-\.]+@([\w-]+\.)+[\w-]{2,4}$");
            return regex.IsMatch(s);
        }

        public override bool IsChoiceEvaluationRequired(InputChoice choice)
        {
            //Send email only when the answer is "Yes"
            if (choice.Result == "1")
            {
                // Validation runs only for a typed, non-blank address; a blank field passes
                // straight to the restart check. Returning true goes together with a new prompt
                // message.
                if (Email.Trim() != "" && ShowEmailField && !ValidateEmail())
                {
                    this.EmailConfirmationVisible = "Please enter a valid email address";
                    return true;
                }

                this.isOultLookNeedRestart = IsOultLookRestartRequired();
                if (this.isOultLookNeedRestart)
                {
                    // The first Yes only shows the warning and sets the confirmed flag; because
                    // isOultLookNeedRestart is now set, Choices switches to OK/Exit, and the next
                    // choice of 1 performs the restart.
                    if (this.isOultLookRestartConfirmed)
                    {
                        this.KillAndRestartOutLookProcesses();
                        return false;
                    }

                    this.EmailConfirmationVisible = "Your outlook is running in different user role, To perform this action outlook will be relaunched again in administrator mode." + Environment.NewLine + "Please make sure to save the draft email(s) then click on OK to Continue.";
                    this.isOultLookRestartConfirmed = true;
                    return true;
                }
                return false;
            }
            return false;
        }

        public override IEnumerable<Tuple<string, string>> Parameters()
        {
            // The address goes back trimmed, with the chosen Result as the Action.
            yield return Tuple.Create("EMail", Email.Trim());
            yield return Tuple.Create("Action", Result);
        }

        public override IEnumerable<InputChoice> Choices()
        {
            var choices = this.GetChoices();
            return choices;
        }

        private IEnumerable<InputChoice> GetChoices()
        {
            if (this.isOultLookNeedRestart)
            {
                return new List<InputChoice>  
                {
                    new InputChoice {Caption = "OK", Result = "1",IsDefault = true, IsCancel = false},
                    new InputChoice {Caption = "Exit", Result = "2",IsCancel = true},
                };
            }
            else
            {
                return new List<InputChoice>  
                {
                    new InputChoice {Caption = "_Yes", Result = "1",IsDefault = true, IsCancel = false},
                    new InputChoice {Caption = "_No", Result = "2",IsCancel = true},
                    new InputChoice { Caption = "Never E-mail to this Customer", Result = "3"},
                };
            }
        }

        private bool IsOultLookRestartRequired()
        {
            dynamic objOutlookApp = null;
            bool outlookRestart = false;

            if (this.CheckOutLookRuning())
            {
                // Failing to attach to the running instance, which leaves objOutlookApp null, is
                // what marks a restart as needed; no running process means no restart.
                try { objOutlookApp = Marshal.GetActiveObject("Outlook.Application"); }
                catch (Exception) { }

                if (objOutlookApp == null)
                {
                    outlookRestart = true;
                }
            }

            objOutlookApp = null;
            return outlookRestart;
        }

        private bool CheckOutLookRuning()
        {
            try
            {
                // Any error while listing processes is treated as not running.
                var outlookProcesses = Process.GetProcessesByName("outlook");
                if (outlookProcesses.Count() > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception)
            {
               return false;        
            }
        }

        private void KillAndRestartOutLookProcesses()
        {
            try
            {
                var outlookProcesses = Process.GetProcessesByName("outlook");
                foreach (var process in outlookProcesses)
                {
                    process.Kill();
                }
                // Waits a second for the processes to exit and starts outlook.exe only if none
                // remain, then waits again; all errors are swallowed.
                System.Threading.Thread.Sleep(1000);
                if (Process.GetProcessesByName("outlook").Count().Equals(0))
                {
                    Process.Start("outlook.exe");
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
