/*
 * Shows a list of suggestions under an entry and filters it as the user types. Every text change
 * in the inner entry re-runs ShowSuggestions, which keeps the suggestions that start with the
 * upper-cased text and sizes the list to fit them. The list is shown only while the entry has
 * focus and at least one entry matches. Tapping a suggestion writes it into Text, and losing focus
 * hides the list. Replacing Suggestions filters again at once against the current text.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace JalriZa.PCL
{
    /// <summary>
    /// An entry with a list of suggestions under it: the suggestions that start with the typed
    /// text are shown, and tapping one puts it in the entry. The entry's look is set through the
    /// Entry* and border properties, which are handed on to the inner CustomEntry.
    /// </summary>
    public class CustomAutoComplete : ContentView
    {
        /// <summary>
        /// Each bindable property below copies every new value onto _entText in its propertyChanged
        /// callback, so the inner entry always carries the value last set.
        /// </summary>
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(
            propertyName: "Placeholder",
            returnType: typeof(string),
            declaringType: typeof(CustomAutoComplete),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((CustomAutoComplete)bindable)._entText.Placeholder = (string)newValue);
        public static readonly BindableProperty EntryPaddingProperty = BindableProperty.Create(
            propertyName: "EntryPadding",
            returnType: typeof(Thickness),
            declaringType: typeof(CustomAutoComplete),
            defaultValue: default(Thickness),
            propertyChanged: (bindable, oldValue, newValue) => ((CustomAutoComplete)bindable)._entText.Padding = (Thickness)newValue);
        public static readonly BindableProperty EntryFontAttributesProperty = BindableProperty.Create(
            propertyName: "EntryFontAttributes",
            returnType: typeof(FontAttributes),
            declaringType: typeof(CustomAutoComplete),
            defaultValue: FontAttributes.None,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomAutoComplete)bindable)._entText.FontAttributes = (FontAttributes)newValue);
        public static readonly BindableProperty BorderSizeProperty = BindableProperty.Create(
            propertyName: "BorderSize",
            returnType: typeof(Thickness),
            declaringType: typeof(CustomAutoComplete),
            defaultValue: new Thickness(0),
            propertyChanged: (bindable, oldValue, newValue) => ((CustomAutoComplete)bindable)._entText.BorderSize = (Thickness)newValue);
        public static readonly BindableProperty AllCapsProperty = BindableProperty.Create(
            propertyName: "AllCaps",
            returnType: typeof(bool),
            declaringType: typeof(CustomAutoComplete),
            defaultValue: false,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomAutoComplete)bindable)._entText.AllCaps = (bool)newValue);

        public readonly CustomEntry _entText = new CustomEntry();
        private readonly ListView suggestionsList = new ListView { IsVisible = false };
        /// <summary>
        /// Never null, because the Suggestions setter turns null into an empty list, so
        /// ShowSuggestions can always enumerate it.
        /// </summary>
        private List<string> suggestions = new List<string>();

        public CustomAutoComplete()
        {
            _entText.TextChanged += (s, e) => ShowSuggestions(e.NewTextValue);
            _entText.Unfocused += (s, e) => suggestionsList.IsVisible = false;
            suggestionsList.ItemTapped += (s, e) =>
            {
                // Assigning Text raises TextChanged, which runs ShowSuggestions again. An item
                // already equal to the upper-cased text is filtered out, and the next line hides
                // the list in any case.
                Text = e.Item as string;
                suggestionsList.IsVisible = false;
            };
            // Spacing 0 keeps the list directly under the entry with no gap.
            Content = new StackLayout { Spacing = 0, Children = { _entText, suggestionsList } };
        }

        public string Text
        {
            get { return _entText.Text; }
            set { _entText.Text = value; }
        }

        /// <summary>
        /// The codes offered; a null list offers none.
        /// </summary>
        public List<string> Suggestions
        {
            get { return suggestions; }
            // Filters at once so the list matches the current text without waiting for a
            // keystroke.
            set { suggestions = value ?? new List<string>(); ShowSuggestions(Text); }
        }

        public DataTemplate SuggestionItemDataTemplate
        {
            get { return suggestionsList.ItemTemplate; }
            set { suggestionsList.ItemTemplate = value; }
        }

        /// <summary>
        /// The height the suggestions take while shown, 0 when hidden.
        /// </summary>
        public double SuggestionsHeightRequest
        {
            // While shown, HeightRequest equals 50 per match, as set in ShowSuggestions.
            get { return suggestionsList.IsVisible ? suggestionsList.HeightRequest : 0; }
        }

        public Color PlaceHolderColor
        {
            get { return _entText.PlaceholderColor; }
            set { _entText.PlaceholderColor = value; }
        }

        public bool ShowSearchButton { get; set; }

        public double FontSize
        {
            get { return _entText.FontSize; }
            set { _entText.FontSize = value; }
        }

        public string FontFamily
        {
            get { return _entText.FontFamily; }
            set { _entText.FontFamily = value; }
        }

        public Color TextColor
        {
            get { return _entText.TextColor; }
            set { _entText.TextColor = value; }
        }

        public Color BorderColor
        {
            get { return _entText.BorderColor; }
            set { _entText.BorderColor = value; }
        }

        private void ShowSuggestions(string text)
        {
            // Null or empty text keeps every suggestion. Otherwise the comparison is
            // case-sensitive against the upper-cased text and drops exact matches. For example,
            // text "ab" with suggestions "ABC", "AB" and "abc" keeps only "ABC".
            var matches = suggestions.Where(x => string.IsNullOrEmpty(text) || (x.StartsWith(text.ToUpper()) && x != text.ToUpper())).ToList();
            suggestionsList.ItemsSource = matches;
            // Fixed 50 units per row: 3 matches request 150.
            suggestionsList.HeightRequest = matches.Count * 50;
            // If the entry is not focused, for example when Suggestions is set from code, the list
            // stays hidden even when there are matches.
            suggestionsList.IsVisible = _entText.IsFocused && matches.Count > 0;
        }
    }
}
