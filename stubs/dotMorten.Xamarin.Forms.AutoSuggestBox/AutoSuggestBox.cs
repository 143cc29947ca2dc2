// Stand-in for the dotMorten.Xamarin.Forms.AutoSuggestBox package, which is not served here: a
// text box with a suggestion list that reports why its text changed.
using System;
using System.Collections;
using Xamarin.Forms;

namespace dotMorten.Xamarin.Forms
{
    public enum AutoSuggestionBoxTextChangeReason
    {
        UserInput,
        ProgrammaticChange,
        SuggestionChosen
    }

    public class AutoSuggestBoxTextChangedEventArgs : EventArgs
    {
        public AutoSuggestBoxTextChangedEventArgs(AutoSuggestionBoxTextChangeReason reason)
        {
            Reason = reason;
        }

        public AutoSuggestionBoxTextChangeReason Reason { get; }
    }

    public class AutoSuggestBoxSuggestionChosenEventArgs : EventArgs
    {
        public AutoSuggestBoxSuggestionChosenEventArgs(object selectedItem)
        {
            SelectedItem = selectedItem;
        }

        public object SelectedItem { get; }
    }

    public class AutoSuggestBox : View
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(AutoSuggestBox), "",
                                    BindingMode.TwoWay, propertyChanged: OnTextChanged);

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(AutoSuggestBox), null);

        public static readonly BindableProperty PlaceholderTextProperty =
            BindableProperty.Create(nameof(PlaceholderText), typeof(string), typeof(AutoSuggestBox), "");

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(AutoSuggestBox), Color.Default);

        // Why the next change of Text happens; anything but the two input methods below is code.
        private AutoSuggestionBoxTextChangeReason changeReason = AutoSuggestionBoxTextChangeReason.ProgrammaticChange;

        public event EventHandler<AutoSuggestBoxTextChangedEventArgs> TextChanged;

        public event EventHandler<AutoSuggestBoxSuggestionChosenEventArgs> SuggestionChosen;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The suggestions shown under the box; null or empty hides the list.
        /// </summary>
        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string PlaceholderText
        {
            get { return (string)GetValue(PlaceholderTextProperty); }
            set { SetValue(PlaceholderTextProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        /// <summary>
        /// The user types: the box's text becomes text and TextChanged reports UserInput.
        /// </summary>
        public void TypeText(string text)
        {
            SetText(text, AutoSuggestionBoxTextChangeReason.UserInput);
        }

        /// <summary>
        /// The user picks a suggestion: SuggestionChosen reports it, then the box's text becomes
        /// the item's text and TextChanged reports SuggestionChosen.
        /// </summary>
        public void ChooseSuggestion(object item)
        {
            SuggestionChosen?.Invoke(this, new AutoSuggestBoxSuggestionChosenEventArgs(item));
            SetText(item?.ToString() ?? "", AutoSuggestionBoxTextChangeReason.SuggestionChosen);
        }

        private void SetText(string text, AutoSuggestionBoxTextChangeReason reason)
        {
            if (Text == text)
            {
                TextChanged?.Invoke(this, new AutoSuggestBoxTextChangedEventArgs(reason));
                return;
            }
            changeReason = reason;
            try
            {
                Text = text;
            }
            finally
            {
                changeReason = AutoSuggestionBoxTextChangeReason.ProgrammaticChange;
            }
        }

        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var box = (AutoSuggestBox)bindable;
            box.TextChanged?.Invoke(box, new AutoSuggestBoxTextChangedEventArgs(box.changeReason));
        }
    }
}
