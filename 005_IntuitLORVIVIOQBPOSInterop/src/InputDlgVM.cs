/*
 * Dialog over a REPL input whose buttons come from the input's choices; each button ends in either
 * ProcessInput, which sends the answer, or SendREPLCancel, which sends no parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Dialog around an InputVM: OK sends the input's parameters, Cancel cancels the input, and the
    /// input's choices become the dialog's buttons.
    /// </summary>
    public class InputDlgVM : CombinedDlgVM
    {
        public InputDlgVM(POSService service, object entity)
            : base(service, entity)
        {
        }

        InputVM Input { get { return Entity as InputVM; } }

        public override void OKExecute(object obj)
        {
            // The value being typed (Enter presses the default button) is the one answered.
            Reactive.UpdateBinding().Subscribe();
            base.OKExecute(obj);
            // The answer goes out after the base OK step, so it carries the value the binding
            // update just pushed.
            Service.ProcessInput((IREPLInput)Entity);
        }

        public override void CancelExecute(object obj)
        {
            base.CancelExecute(obj);
            Service.SendREPLCancel();
        }

        public override bool OkExecuteEnabled(object obj)
        {
            // With no InputVM behind the dialog, OK stays enabled.
            return Input == null || Input.CanExecuteOK();
        }

        protected override IEnumerable<CommandElement> GetCommandElements()
        {
            var choices = Input == null ? null : Input.Choices();
            if (choices == null || !choices.Any())
                return base.GetCommandElements();

            // Each choice becomes a button that runs Choose; "Answer(Yes,No)" gives a Yes button
            // and a No button.
            return choices.Select(choice => new CommandElement
            {
                Caption = choice.Caption,
                IsDefault = choice.IsDefault,
                IsCancel = choice.IsCancel,
                Command = new DelegatingCommand { ExecuteRequested = _ => Choose(choice) }
            }).ToList();
        }

        void Choose(InputChoice choice)
        {
            // A choice that still needs evaluation stops here, with Result unset and nothing sent.
            if (Input.IsChoiceEvaluationRequired(choice))
                return;

            // Result is set before OK so Parameters() can read it; choosing No sends "No".
            Input.Result = choice.Result;
            if (choice.IsCancelInputCommand)
                CancelExecute(null);
            else
                OKExecute(null);
        }
    }
}
