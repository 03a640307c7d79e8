/*
 * Attaches a pixel-shader tint to a UI element and keeps it in step with a bindable colour.
 * Attaching creates the shader effect and copies the current TintColor into it, and later changes
 * to TintColor are pushed through the change callback.
 */
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace Updater.WPF.Effects
{
    internal class ColorChangeBehavior : Behavior<UIElement>
    {
        public static readonly DependencyProperty TintColorProperty = 
            DependencyProperty.Register(nameof(TintColor), typeof(Color), typeof(ColorChangeBehavior), new UIPropertyMetadata(OnColorChanged));

        public Color TintColor
        {
            get { return (Color)GetValue(TintColorProperty); }
            set { SetValue(TintColorProperty, value); }
        }

        /// <summary>
        /// Before the behavior is attached, _effect is null, so the new colour is only stored;
        /// OnAttached copies it into the effect later.
        /// </summary>
        private static void OnColorChanged(DependencyObject i_D, DependencyPropertyChangedEventArgs i_E)
        {
            var behavior = i_D as ColorChangeBehavior;
            // ReSharper disable once PossibleNullReferenceException
            if (behavior._effect == null)
                return;

            behavior._effect.TintColor = behavior.TintColor;
        }

        private ColorChangeShaderEffect _effect;

        protected override void OnAttached()
        {
            // A fresh effect is created on each attach.
            _effect = new ColorChangeShaderEffect();
            this.AssociatedObject.Effect = _effect;
            _effect.TintColor = TintColor;
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.Effect = null;
        }
    }
}
