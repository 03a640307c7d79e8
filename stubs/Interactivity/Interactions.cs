// Stand-in for the Blend SDK's Microsoft.Expression.Interactivity.Core (visual-state action and
// behavior), which no registry serves.
using System.ComponentModel;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Microsoft.Expression.Interactivity.Core
{
    internal static class VisualStates
    {
        /// <summary>
        /// Goes to i_StateName on the nearest element at or above i_Element (visual, else logical
        /// parents) that holds visual state groups; nothing when no name is given.
        /// </summary>
        internal static void GoTo(DependencyObject i_Element, string i_StateName)
        {
            if (string.IsNullOrEmpty(i_StateName))
                return;

            for (var element = i_Element; element != null; element = (element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element))
            {
                if (element is FrameworkElement holder && VisualStateManager.GetVisualStateGroups(holder).Count > 0)
                {
                    VisualStateManager.GoToElementState(holder, i_StateName, true);
                    return;
                }
            }
        }
    }

    public class GoToStateAction : System.Windows.Interactivity.TriggerAction
    {
        public string StateName { get; set; }

        protected internal override void Invoke(object i_Parameter) => VisualStates.GoTo(AssociatedObject, StateName);
    }

    /// <summary>
    /// Goes to TrueState while Binding equals Value, else to FalseState; checked once the element is
    /// loaded (its states' targets exist then) and whenever a property changes after that.
    /// </summary>
    public class DataStateBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty BindingProperty = Register(nameof(Binding), typeof(object));
        public static readonly DependencyProperty ValueProperty = Register(nameof(Value), typeof(object));
        public static readonly DependencyProperty TrueStateProperty = Register(nameof(TrueState), typeof(string));
        public static readonly DependencyProperty FalseStateProperty = Register(nameof(FalseState), typeof(string));

        public object Binding { get => GetValue(BindingProperty); set => SetValue(BindingProperty, value); }

        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public string TrueState { get => (string)GetValue(TrueStateProperty); set => SetValue(TrueStateProperty, value); }

        public string FalseState { get => (string)GetValue(FalseStateProperty); set => SetValue(FalseStateProperty, value); }

        private static DependencyProperty Register(string i_Name, System.Type i_Type) =>
            DependencyProperty.Register(i_Name, i_Type, typeof(DataStateBehavior), new PropertyMetadata((i_D, i_E) => ((DataStateBehavior)i_D).UpdateState()));

        protected override void OnAttached()
        {
            if (AssociatedObject.IsLoaded)
                UpdateState();
            else
                AssociatedObject.Loaded += OnLoaded;
        }

        private void OnLoaded(object i_Sender, RoutedEventArgs i_Args)
        {
            AssociatedObject.Loaded -= OnLoaded;
            UpdateState();
        }

        private void UpdateState()
        {
            if (AssociatedObject == null || !AssociatedObject.IsLoaded)
                return;

            var binding = Binding;
            var value = Value;
            // XAML gives Value as text ("True"), converted here to the bound value's type.
            if (binding != null && value is string text && !(binding is string))
                value = TypeDescriptor.GetConverter(binding.GetType()).ConvertFromInvariantString(text);

            VisualStates.GoTo(AssociatedObject, Equals(binding, value) ? TrueState : FalseState);
        }
    }
}
