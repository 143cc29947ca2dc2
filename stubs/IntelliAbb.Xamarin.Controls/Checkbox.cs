// Stand-in for the IntelliAbb.Xamarin.Controls package, which is not served here: a checkbox that toggles.
using System;
using Xamarin.Forms;

namespace IntelliAbb.Xamarin.Controls
{
    /// <summary>
    /// A tap gesture added in the constructor flips IsChecked through its setter, so taps reach
    /// IsCheckedChanged by the same property-changed path as code and bindings. Design, Shape and
    /// OutlineColor are only stored, with Unified, Circle and Color.Default as defaults, and no
    /// code here reads them.
    /// </summary>
    public enum Design
    {
        Unified
    }

    public enum Shape
    {
        Circle
    }

    public class Checkbox : View
    {
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(Checkbox), false,
                                    BindingMode.TwoWay, propertyChanged: OnIsCheckedChanged);

        public static readonly BindableProperty DesignProperty =
            BindableProperty.Create(nameof(Design), typeof(Design), typeof(Checkbox), Design.Unified);

        public static readonly BindableProperty ShapeProperty =
            BindableProperty.Create(nameof(Shape), typeof(Shape), typeof(Checkbox), Shape.Circle);

        public static readonly BindableProperty OutlineColorProperty =
            BindableProperty.Create(nameof(OutlineColor), typeof(Color), typeof(Checkbox), Color.Default);

        /// <summary>
        /// Raised whenever IsChecked changes, by a tap, by code or through a binding; the
        /// argument's Parameter is the new value.
        /// </summary>
        public event EventHandler<TappedEventArgs> IsCheckedChanged;

        public Checkbox()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => IsChecked = !IsChecked;
            GestureRecognizers.Add(tap);
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public Design Design
        {
            get { return (Design)GetValue(DesignProperty); }
            set { SetValue(DesignProperty, value); }
        }

        public Shape Shape
        {
            get { return (Shape)GetValue(ShapeProperty); }
            set { SetValue(ShapeProperty, value); }
        }

        public Color OutlineColor
        {
            get { return (Color)GetValue(OutlineColorProperty); }
            set { SetValue(OutlineColorProperty, value); }
        }

        private static void OnIsCheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var checkbox = (Checkbox)bindable;
            checkbox.IsCheckedChanged?.Invoke(checkbox, new TappedEventArgs(newValue));
        }
    }
}
