using System;
using System.Collections.Generic;
using JalriZa.PCL;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace JalriZa.AllView
{
    public partial class FarmaciRequestView : ContentView, IConfigurationSerializer
    {
        private sealed partial class FarmacoItemTemplate
        {
            internal object[] parentValues;
            internal FarmaciRequestView root;

            internal object LoadDataTemplate()
            {
                ToggleButton toggleButton = new ToggleButton();
                CustomLabel customLabel = new CustomLabel();
                CustomLabel customLabel2 = new CustomLabel();
                CustomLabel customLabel4 = new CustomLabel();
                StackLayout stackLayout = new StackLayout();
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                CustomLabel customLabel3 = new CustomLabel();
                CustomLabel customLabel5 = new CustomLabel();
                StackLayout stackLayout2 = new StackLayout();
                FlexLayout flexLayout = new FlexLayout();
                ContentView contentView = new ContentView();
                ViewCell viewCell = new ViewCell();

                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(viewCell, nameScope);
                NameScope.SetNameScope(contentView, nameScope);
                NameScope.SetNameScope(flexLayout, nameScope);
                NameScope.SetNameScope(toggleButton, nameScope);
                NameScope.SetNameScope(stackLayout, nameScope);
                NameScope.SetNameScope(customLabel, nameScope);
                NameScope.SetNameScope(customLabel2, nameScope);
                NameScope.SetNameScope(customLabel4, nameScope);
                NameScope.SetNameScope(stackLayout2, nameScope);
                nameScope.RegisterName("preview", stackLayout2);
                if (stackLayout2.StyleId == null)
                {
                    stackLayout2.StyleId = "preview";
                }
                NameScope.SetNameScope(tapGestureRecognizer, nameScope);
                NameScope.SetNameScope(customLabel3, nameScope);
                NameScope.SetNameScope(customLabel5, nameScope);

                contentView.BackgroundColor = (Color)FindResource("primary");
                contentView.Padding = new Thickness(3.0);
                contentView.Margin = new Thickness(0.0, 5.0, 0.0, 5.0);

                flexLayout.AlignItems = FlexAlignItems.Center;
                flexLayout.JustifyContent = FlexJustify.SpaceBetween;
                flexLayout.BackgroundColor = (Color)FindResource("white");

                FlexLayout.SetShrink(toggleButton, 0f);
                toggleButton.Margin = new Thickness(5.0, 0.0, 5.0, 0.0);
                toggleButton.SetValue(ToggleButton.AnimateProperty, false);
                toggleButton.Clicked += new EventHandler<EventArgs>(this.root.FarmacoButton_Clicked);
                toggleButton.FontSize = (double)FindResource("fontIconM");
                toggleButton.SetBinding(ToggleButton.CommandParameterProperty, "ChiaveUnivoca");
                toggleButton.SetBinding(ToggleButton.IsCheckedProperty, "Selezionato");
                AutomationProperties.SetIsInAccessibleTree(toggleButton, false);
                flexLayout.Children.Add(toggleButton);

                stackLayout.Margin = new Thickness(0.0, 10.0, 0.0, 10.0);
                FlexLayout.SetGrow(stackLayout, 1f);
                stackLayout.Orientation = StackOrientation.Vertical;
                stackLayout.Spacing = 0.0;

                customLabel.SetBinding(Label.TextProperty, "DescrizioneCalcolata");
                customLabel.LineBreakMode = LineBreakMode.TailTruncation;
                customLabel.FontSize = (double)FindResource("fontM");
                customLabel.FontFamily = (string)FindResource("BaseFont");
                customLabel.TextColor = (Color)FindResource("black");
                customLabel.FontAttributes = FontAttributes.Bold;
                stackLayout.Children.Add(customLabel);

                customLabel2.FontSize = (double)FindResource("fontM");
                customLabel2.FontFamily = (string)FindResource("BaseFont");
                customLabel2.TextColor = (Color)FindResource("black");
                customLabel2.Text = "ultimo acquisto";
                stackLayout.Children.Add(customLabel2);

                customLabel4.FontSize = (double)FindResource("fontM");
                customLabel4.FontFamily = (string)FindResource("BaseFont");
                customLabel4.TextColor = (Color)FindResource("black");
                customLabel4.SetBinding(Label.TextProperty, "DataUltimoAcquisto");
                customLabel4.FontAttributes = FontAttributes.Bold;
                stackLayout.Children.Add(customLabel4);
                flexLayout.Children.Add(stackLayout);

                stackLayout2.Margin = new Thickness(5.0, 0.0, 5.0, 0.0);
                FlexLayout.SetShrink(stackLayout2, 0f);
                stackLayout2.Orientation = StackOrientation.Vertical;
                stackLayout2.VerticalOptions = LayoutOptions.Center;
                stackLayout2.HorizontalOptions = LayoutOptions.EndAndExpand;
                stackLayout2.Spacing = 0.0;
                AutomationProperties.SetIsInAccessibleTree(stackLayout2, true);
                AutomationProperties.SetName(stackLayout2, "ANTEPRIMA");

                tapGestureRecognizer.Tapped += new EventHandler(this.root.PreviewDetail);
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                stackLayout2.GestureRecognizers.Add(tapGestureRecognizer);

                customLabel3.Text = "y";
                customLabel3.HorizontalTextAlignment = TextAlignment.Center;
                customLabel3.FontSize = (double)FindResource("fontIconM");
                customLabel3.TextColor = (Color)FindResource("primary");
                customLabel3.FontFamily = (string)FindResource("Icon");
                stackLayout2.Children.Add(customLabel3);

                customLabel5.Text = "ANTEPRIMA";
                customLabel5.Margin = new Thickness(0.0, -5.0, 0.0, 0.0);
                customLabel5.HorizontalTextAlignment = TextAlignment.Center;
                customLabel5.FontSize = (double)FindResource("fontXS");
                customLabel5.TextColor = (Color)FindResource("primary");
                customLabel5.FontFamily = (string)FindResource("BaseFont");
                customLabel5.SetValue(CustomLabel.ForceOneLineProperty, true);
                stackLayout2.Children.Add(customLabel5);
                flexLayout.Children.Add(stackLayout2);

                contentView.Content = flexLayout;
                viewCell.View = contentView;
                return viewCell;
            }

            private object FindResource(string key)
            {
                if (this.parentValues != null)
                {
                    foreach (object parent in this.parentValues)
                    {
                        VisualElement element = parent as VisualElement;
                        object value;
                        if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out value))
                        {
                            return value;
                        }
                    }
                }

                object applicationValue;
                if (Application.Current != null && Application.Current.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out applicationValue))
                {
                    return applicationValue;
                }

                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
    }
}
