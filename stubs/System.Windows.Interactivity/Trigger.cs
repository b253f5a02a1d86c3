// Stand-in for System.Windows.Interactivity (Blend SDK): triggers and the actions they invoke.
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    [ContentProperty("Actions")]
    public abstract class TriggerBase : AttachableObject
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey =
            DependencyProperty.RegisterReadOnly("Actions", typeof(TriggerActionCollection), typeof(TriggerBase),
                new FrameworkPropertyMetadata());

        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        internal TriggerBase()
        {
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions
        {
            get { return (TriggerActionCollection)GetValue(ActionsProperty); }
        }

        internal override void AttachParts(DependencyObject dependencyObject)
        {
            Actions.Attach(dependencyObject);
        }

        internal override void DetachParts()
        {
            Actions.Detach();
        }

        /// <summary>
        /// No PreviewInvoke event is raised first, so nothing can cancel the run, unlike the Blend
        /// SDK.
        /// </summary>
        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in Actions)
            {
                action.CallInvoke(parameter);
            }
        }
    }

    public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }

    public abstract class TriggerAction : AttachableObject
    {
        internal TriggerAction()
        {
        }

        /// <summary>
        /// This always invokes because the stub has no IsEnabled; the Blend SDK skips an action
        /// whose IsEnabled is false.
        /// </summary>
        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
