// Stand-in for System.Windows.Interactivity (Blend SDK): behaviours and triggers attached to elements
// through Interaction.Behaviors / Interaction.Triggers.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }

    /// <summary>
    /// What behaviours, triggers and actions share: the element they are attached to, once at a time.
    /// </summary>
    public abstract class AttachableObject : Animatable, IAttachedObject
    {
        private DependencyObject _associatedObject;

        internal AttachableObject()
        {
        }

        protected DependencyObject AssociatedObject
        {
            get { return _associatedObject; }
        }

        DependencyObject IAttachedObject.AssociatedObject
        {
            get { return _associatedObject; }
        }

        /// <summary>
        /// Attaching to a second element just moves the object here; the Blend SDK throws
        /// InvalidOperationException when the object is already attached elsewhere.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == _associatedObject)
            {
                return;
            }
            _associatedObject = dependencyObject;
            AttachParts(dependencyObject);
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            _associatedObject = null;
            DetachParts();
        }

        // A trigger attaches its actions with itself.
        internal virtual void AttachParts(DependencyObject dependencyObject)
        {
        }

        internal virtual void DetachParts()
        {
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>
    /// The collections are the values of attached properties, so as Freezables they hand the
    /// element's inheritance context (and so its DataContext) down to the behaviours they hold.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction));

        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            return GetCollection<TriggerCollection>(obj, TriggersProperty);
        }

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            return GetCollection<BehaviorCollection>(obj, BehaviorsProperty);
        }

        // The collection is made on first use and attached to the element.
        private static T GetCollection<T>(DependencyObject obj, DependencyProperty property)
            where T : Freezable, IAttachedObject, new()
        {
            var collection = (T)obj.GetValue(property);
            if (collection == null)
            {
                collection = new T();
                obj.SetValue(property, collection);
                collection.Attach(obj);
            }
            return collection;
        }
    }

    /// <summary>
    /// Attaches its items to the collection's element, including items added later.
    /// </summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject
        where T : DependencyObject, IAttachedObject
    {
        private DependencyObject _associatedObject;

        protected AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        public DependencyObject AssociatedObject
        {
            get { return _associatedObject; }
        }

        /// <summary>
        /// Nothing is checked here either; the Blend SDK throws when the collection is already
        /// hosted by another element.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            _associatedObject = dependencyObject;
            foreach (T item in this)
            {
                item.Attach(dependencyObject);
            }
        }

        public void Detach()
        {
            foreach (T item in this)
            {
                item.Detach();
            }
            _associatedObject = null;
        }

        /// <summary>
        /// Clear raises Reset with no OldItems, so cleared items stay attached here; the Blend SDK
        /// detaches them from a snapshot of the earlier items and attaches the current ones.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_associatedObject == null)
            {
                return;
            }
            if (e.OldItems != null)
            {
                foreach (T item in e.OldItems)
                {
                    item.Detach();
                }
            }
            if (e.NewItems != null)
            {
                foreach (T item in e.NewItems)
                {
                    item.Attach(_associatedObject);
                }
            }
        }
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }

    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection();
        }
    }

    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }
    }
}
