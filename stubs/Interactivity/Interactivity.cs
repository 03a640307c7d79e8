// Stand-in for the Blend SDK's System.Windows.Interactivity (behaviors and triggers attached to
// elements from XAML), which no registry serves.
using System.Collections.Specialized;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactions", "Microsoft.Expression.Interactivity.Core")]

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A behavior, trigger or action: an object attached to one element.
    /// </summary>
    public abstract class AttachedObject : Animatable
    {
        internal DependencyObject Element { get; private set; }

        internal void Attach(DependencyObject i_Element)
        {
            Element = i_Element;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            Element = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());

        /// <summary>
        /// A collection that attaches added items to the element i_Owner gives and detaches removed ones.
        /// </summary>
        internal static FreezableCollection<T> CreateCollection<T>(Func<DependencyObject> i_Owner) where T : AttachedObject
        {
            var items = new FreezableCollection<T>();
            ((INotifyCollectionChanged)items).CollectionChanged += (i_Sender, i_Args) =>
            {
                if (i_Owner() == null)
                    return;
                foreach (T item in i_Args.OldItems ?? new T[0])
                    item.Detach();
                foreach (T item in i_Args.NewItems ?? new T[0])
                    item.Attach(i_Owner());
            };
            return items;
        }
    }

    public abstract class Behavior : AttachedObject
    {
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject => (T)Element;
    }

    public abstract class TriggerAction : AttachedObject
    {
        protected DependencyObject AssociatedObject => Element;

        protected internal abstract void Invoke(object i_Parameter);
    }

    /// <summary>
    /// Holds actions, attached to the trigger's element, and runs them.
    /// </summary>
    [ContentProperty(nameof(Actions))]
    public abstract class TriggerBase : AttachedObject
    {
        protected TriggerBase()
        {
            Actions = CreateCollection<TriggerAction>(() => Element);
        }

        public FreezableCollection<TriggerAction> Actions { get; }

        protected override void OnAttached()
        {
            foreach (var action in Actions)
                action.Attach(Element);
        }

        protected override void OnDetaching()
        {
            foreach (var action in Actions)
                action.Detach();
        }

        protected void InvokeActions(object i_Parameter)
        {
            foreach (var action in Actions)
                action.Invoke(i_Parameter);
        }
    }

    /// <summary>
    /// Runs its actions, with the event's arguments, when the element raises the CLR (or wrapped
    /// routed) event EventName.
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        private Delegate _handler;

        public string EventName { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            var clrEvent = Element.GetType().GetEvent(EventName) ?? throw new ArgumentException($"{Element.GetType().Name} has no event {EventName}");
            // The MethodInfo overload binds OnEvent to handlers of derived event arguments too.
            _handler = Delegate.CreateDelegate(clrEvent.EventHandlerType, this, typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance));
            clrEvent.AddEventHandler(Element, _handler);
        }

        protected override void OnDetaching()
        {
            Element.GetType().GetEvent(EventName).RemoveEventHandler(Element, _handler);
            base.OnDetaching();
        }

        private void OnEvent(object i_Sender, EventArgs i_Args) => InvokeActions(i_Args);
    }

    /// <summary>
    /// The behaviors and triggers of elements. A getter creates the element's collection on first
    /// use (XAML adds to it) and its items are attached to the element.
    /// </summary>
    public static class Interaction
    {
        // Other names than Behaviors/Triggers, so that XAML goes through the getters.
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("BehaviorItems", typeof(FreezableCollection<Behavior>), typeof(Interaction));

        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("TriggerItems", typeof(FreezableCollection<TriggerBase>), typeof(Interaction));

        public static FreezableCollection<Behavior> GetBehaviors(DependencyObject i_Element) => GetItems<Behavior>(i_Element, BehaviorsProperty);

        public static FreezableCollection<TriggerBase> GetTriggers(DependencyObject i_Element) => GetItems<TriggerBase>(i_Element, TriggersProperty);

        private static FreezableCollection<T> GetItems<T>(DependencyObject i_Element, DependencyProperty i_Property) where T : AttachedObject
        {
            var items = (FreezableCollection<T>)i_Element.GetValue(i_Property);
            if (items == null)
            {
                // As the element's value, the collection gives its items the element's DataContext.
                items = AttachedObject.CreateCollection<T>(() => i_Element);
                i_Element.SetValue(i_Property, items);
            }
            return items;
        }
    }
}
