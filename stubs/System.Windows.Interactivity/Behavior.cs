// Stand-in for System.Windows.Interactivity (Blend SDK): Behavior and Behavior<T>.
namespace System.Windows.Interactivity
{
    public abstract class Behavior : AttachableObject
    {
        internal Behavior()
        {
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
