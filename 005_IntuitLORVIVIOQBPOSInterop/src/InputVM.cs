using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// One answer button of an input request.
    /// </summary>
    public class InputChoice
    {
        public string Caption { get; set; }
        public string Result { get; set; }
        public bool IsDefault { get; set; }
        public bool IsCancel { get; set; }
        /// <summary>
        /// The choice cancels the input ("cancelinput") instead of sending the parameters.
        /// </summary>
        public bool IsCancelInputCommand { get; set; }
    }

    /// <summary>
    /// View model of an input request of the REPL: Args is the request, Parameters() the answer
    /// that POSService.ProcessInput sends back, Choices() the answer buttons.
    /// </summary>
    public class InputVM : ViewModelBase, IREPLInput
    {
        private InputEventArgs _args;

        public InputEventArgs Args
        {
            get { return _args; }
            set
            {
                _args = value;
                ArgsUpdated();
                RaisePropertyChanged("Args");
            }
        }

        public object Parent { get; set; }

        public bool NeedsProgress { get; protected set; }

        /// <summary>
        /// Result of the chosen answer button.
        /// </summary>
        public string Result { get; set; }

        public virtual void ArgsUpdated()
        {
        }

        public virtual IEnumerable<Tuple<string, string>> Parameters()
        {
            return null;
        }

        /// <summary>
        /// The choices the request names in its parentheses, e.g. "Answer(Yes,No)"; none means
        /// the dialog's own OK and Cancel.
        /// </summary>
        public virtual IEnumerable<InputChoice> Choices()
        {
            if (Args == null || string.IsNullOrEmpty(Args.InputChoices))
                return Enumerable.Empty<InputChoice>();
            return Args.InputChoices.Split(',').Select(choice => new InputChoice
            {
                Caption = choice,
                Result = choice,
                IsDefault = choice == Args.DefaultButton
            }).ToList();
        }

        /// <summary>
        /// Returns true when the choice must not be sent yet (the view model asks the user first).
        /// </summary>
        public virtual bool IsChoiceEvaluationRequired(InputChoice choice)
        {
            return false;
        }

        public virtual bool IsOKEnabled()
        {
            return true;
        }

        public virtual bool CanExecuteOK()
        {
            return IsOKEnabled();
        }

        /// <summary>
        /// Reads the values of the current input box: one Parameter element per value, its name in
        /// the name attribute.
        /// </summary>
        protected Dictionary<string, string> InputParameters(POSService service)
        {
            var root = XElement.Parse(service.RESTQuery("inputBox/"));
            return root.Elements("Parameter").ToDictionary(el => el.AttributeString("name"), el => el.Value);
        }
    }
}
