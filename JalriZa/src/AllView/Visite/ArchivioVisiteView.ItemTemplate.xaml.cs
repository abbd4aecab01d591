/*
 * Builds the cell template for the archived-visits list in code: each cell is a bordered card with
 * a priority header, a body showing the prescription date, visit lines, a preview tap area, a
 * state row and a details button. FindTemplateResource looks up every color, font family and size
 * key, first in the view's own resources and then in the application's. Every piece of item data
 * reaches the cell through bindings by property name. The preview tap and the details button both
 * carry the bound item as their parameter and hand control to the PreviewDetail and ViewDetail
 * handlers.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;



using Refractored.XamForms.PullToRefresh;
using JalriZa.PCL;

namespace JalriZa.AllView.Visite
{
	public partial class ArchivioVisiteView : ContentView, IConfigurationSerializer
	{
		/// <summary>
		/// Looks in the view's own resources first, so a key defined there wins over the same key
		/// defined application-wide. When neither holds the key it returns null. The (Color) and
		/// (double) casts used in the template then throw when a cell is built, while the (string)
		/// font casts just yield null.
		/// </summary>
		private object FindTemplateResource(string key)
		{
			object value;
			if (Resources != null && Resources.TryGetValue(key, out value))
				return value;
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}

		private DataTemplate CreateVisitaItemTemplate()
		{
			// The factory lambda runs each time the list needs a new cell. All resource lookups
			// and event subscriptions therefore happen per cell, not once when the template is
			// created.
			return new DataTemplate(() =>
			{
				var cell = new ViewCell();

				// The 3-unit padding on a "primary" background shows as a colored frame around the
				// white body. The bottom margin of 15 separates consecutive cards.
				var card = new ContentView
				{
					Margin = new Thickness(0, 0, 0, 15),
					Padding = new Thickness(3),
					BackgroundColor = (Color)FindTemplateResource("primary")
				};

				var container = new StackLayout
				{
					Spacing = 0,
					Orientation = StackOrientation.Vertical
				};

				// Priority header
				var priorityBar = new FlexLayout
				{
					Direction = FlexDirection.Row,
					BackgroundColor = (Color)FindTemplateResource("lightblue")
				};
				// Screen readers read the whole header as one element named by PrioritaTitle, not
				// by its child labels.
				priorityBar.SetBinding(AutomationProperties.NameProperty, "PrioritaTitle");
				AutomationProperties.SetIsInAccessibleTree(priorityBar, true);

				var priorityBox = new ContentView
				{
					BackgroundColor = (Color)FindTemplateResource("primary"),
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				// A relative basis of 0.06 gives the priority box 6% of the header width. Grow and
				// shrink at 0 keep it at exactly that width.
				FlexLayout.SetBasis(priorityBox, new FlexBasis(0.06f, true));
				FlexLayout.SetGrow(priorityBox, 0f);
				FlexLayout.SetShrink(priorityBox, 0f);

				var priorityLabel = new CustomLabel
				{
					Margin = new Thickness(0, -2, 0, -2),
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.Center,
					FontAttributes = FontAttributes.Bold,
					FontFamily = (string)FindTemplateResource("BaseFont"),
					FontSize = (double)FindTemplateResource("fontM"),
					TextColor = (Color)FindTemplateResource("white")
				};
				// Padding is applied through CustomLabel's own bindable property.
				priorityLabel.SetValue(CustomLabel.PaddingProperty, new Thickness(5, 3, 5, 3));
				priorityLabel.SetBinding(Label.TextProperty, "Priorita");
				priorityBox.Content = priorityLabel;
				priorityBar.Children.Add(priorityBox);

				var priorityTitle = new CustomLabel
				{
					Margin = new Thickness(4, -2, 3, -2),
					VerticalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Start,
					HorizontalTextAlignment = TextAlignment.Start,
					FontAttributes = FontAttributes.Bold,
					FontFamily = (string)FindTemplateResource("BaseFont"),
					FontSize = (double)FindTemplateResource("fontM"),
					TextColor = (Color)FindTemplateResource("black")
				};
				priorityTitle.SetValue(CustomLabel.PaddingProperty, new Thickness(0, 3, 0, 3));
				// The title keeps its natural width, neither growing nor shrinking. This leaves
				// the filler below as the only child that absorbs extra or missing space.
				FlexLayout.SetGrow(priorityTitle, 0f);
				FlexLayout.SetShrink(priorityTitle, 0f);
				priorityTitle.SetBinding(Label.TextProperty, "PrioritaTitle");
				priorityBar.Children.Add(priorityTitle);

				var priorityFiller = new CustomLabel
				{
					Margin = new Thickness(0, -2, 1, -2),
					Text = "",
					HorizontalOptions = LayoutOptions.Start,
					LineBreakMode = LineBreakMode.TailTruncation,
					VerticalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.Center,
					HorizontalTextAlignment = TextAlignment.Start,
					FontFamily = (string)FindTemplateResource("BaseFont"),
					FontSize = (double)FindTemplateResource("fontM"),
					TextColor = (Color)FindTemplateResource("black")
				};
				priorityFiller.SetValue(CustomLabel.PaddingProperty, new Thickness(0, 3, 0, 3));
				// With grow and shrink both at 1, this empty label takes whatever width is left.
				// The priority box and title therefore stay packed at the left of the bar.
				FlexLayout.SetGrow(priorityFiller, 1f);
				FlexLayout.SetShrink(priorityFiller, 1f);
				priorityBar.Children.Add(priorityFiller);

				container.Children.Add(priorityBar);

				// Body
				var body = new StackLayout
				{
					BackgroundColor = (Color)FindTemplateResource("white"),
					Padding = new Thickness(10)
				};

				var grid = new Grid
				{
					ColumnSpacing = 0,
					Padding = new Thickness(0),
					RowSpacing = 0,
					VerticalOptions = LayoutOptions.Start
				};
				// Three auto-height rows and two columns: a star column for the text and a fixed
				// 80-unit column for the preview.
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });

				var dateStack = new StackLayout
				{
					Padding = new Thickness(0),
					Margin = new Thickness(0, -6, 0, 0),
					VerticalOptions = LayoutOptions.Start,
					Orientation = StackOrientation.Vertical
				};
				Grid.SetRow(dateStack, 0);
				Grid.SetColumn(dateStack, 0);
				// The gap between "Ricetta del " and the date comes from the item, so the item can
				// adjust it.
				dateStack.SetBinding(StackLayout.SpacingProperty, "DataRicettaLabelSpacing");
				AutomationProperties.SetIsInAccessibleTree(dateStack, true);
				// The stack is exposed to accessibility as a single node read as
				// VoiceDataPrescrizione, instead of as two separate labels.
				dateStack.SetBinding(AutomationProperties.NameProperty, "VoiceDataPrescrizione");

				var ricettaLabel = new CustomLabel
				{
					Text = "Ricetta del ",
					FontFamily = (string)FindTemplateResource("BaseFont"),
					FontSize = (double)FindTemplateResource("fontM"),
					TextColor = (Color)FindTemplateResource("black")
				};
				dateStack.Children.Add(ricettaLabel);

				var dataPrescrizione = new CustomLabel
				{
					StyleId = "dataPrescrizione",
					FontFamily = (string)FindTemplateResource("BaseFont"),
					FontSize = (double)FindTemplateResource("fontM"),
					TextColor = (Color)FindTemplateResource("black"),
					FontAttributes = FontAttributes.Bold
				};
				dataPrescrizione.SetBinding(Label.TextProperty, "DataPrescrizione");
				dateStack.Children.Add(dataPrescrizione);

				grid.Children.Add(dateStack);

				var visiteStack = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					Margin = new Thickness(0, 10, 0, 3),
					Padding = new Thickness(0)
				};
				Grid.SetRow(visiteStack, 1);
				Grid.SetColumn(visiteStack, 0);
				// Spacing between the visit lines is also bound to the item.
				visiteStack.SetBinding(StackLayout.SpacingProperty, "VisiteListSpacing");

				// The first two visit lines are cut at the tail when too long. The MoreVisite line
				// below sets no line break mode of its own.
				var firstVisita = new CustomLabel
				{
					FontSize = (double)FindTemplateResource("fontM"),
					TextColor = (Color)FindTemplateResource("black"),
					FontFamily = (string)FindTemplateResource("BaseFont"),
					LineBreakMode = LineBreakMode.TailTruncation
				};
				AutomationProperties.SetIsInAccessibleTree(firstVisita, true);
				firstVisita.SetBinding(AutomationProperties.NameProperty, "FirstVisita");
				firstVisita.SetBinding(Label.TextProperty, "FirstVisita");
				visiteStack.Children.Add(firstVisita);

				var secondVisita = new CustomLabel
				{
					FontSize = (double)FindTemplateResource("fontM"),
					TextColor = (Color)FindTemplateResource("black"),
					FontFamily = (string)FindTemplateResource("BaseFont"),
					LineBreakMode = LineBreakMode.TailTruncation
				};
				AutomationProperties.SetIsInAccessibleTree(secondVisita, true);
				secondVisita.SetBinding(AutomationProperties.NameProperty, "SecondVisita");
				secondVisita.SetBinding(Label.TextProperty, "SecondVisita");
				visiteStack.Children.Add(secondVisita);

				var moreVisite = new CustomLabel
				{
					FontSize = (double)FindTemplateResource("fontM"),
					TextColor = (Color)FindTemplateResource("black"),
					FontFamily = (string)FindTemplateResource("BaseFont")
				};
				AutomationProperties.SetIsInAccessibleTree(moreVisite, true);
				moreVisite.SetBinding(AutomationProperties.NameProperty, "MoreVisite");
				moreVisite.SetBinding(Label.TextProperty, "MoreVisite");
				visiteStack.Children.Add(moreVisite);

				grid.Children.Add(visiteStack);

				// Preview
				var preview = new StackLayout
				{
					StyleId = "preview",
					Orientation = StackOrientation.Vertical,
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.EndAndExpand,
					Margin = new Thickness(0, -10, 0, 0),
					Spacing = 0
				};
				// Spanning rows 0 and 1 in the 80-unit column keeps the preview beside both the
				// date and the visit lines.
				Grid.SetRow(preview, 0);
				Grid.SetRowSpan(preview, 2);
				Grid.SetColumn(preview, 1);
				AutomationProperties.SetIsInAccessibleTree(preview, true);
				AutomationProperties.SetName(preview, "ANTEPRIMA");

				var previewTap = new TapGestureRecognizer();
				previewTap.Tapped += PreviewDetail;
				// "." binds CommandParameter to the cell's whole binding context, the list item
				// itself. The tap is delivered through the Tapped event to PreviewDetail.
				previewTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
				preview.GestureRecognizers.Add(previewTap);

				// The icon text is drawn with the "Icon" font family, sized by "fontIconM".
				var previewIcon = new CustomLabel
				{
					Text = "y",
					HorizontalTextAlignment = TextAlignment.Center,
					FontSize = (double)FindTemplateResource("fontIconM"),
					TextColor = (Color)FindTemplateResource("primary"),
					FontFamily = (string)FindTemplateResource("Icon")
				};
				preview.Children.Add(previewIcon);

				var previewLabel = new CustomLabel
				{
					Text = "ANTEPRIMA",
					Margin = new Thickness(0, -5, 0, 0),
					HorizontalTextAlignment = TextAlignment.Center,
					FontSize = (double)FindTemplateResource("fontXS"),
					TextColor = (Color)FindTemplateResource("primary"),
					FontFamily = (string)FindTemplateResource("BaseFont")
				};
				// Allows the "ANTEPRIMA" caption to wrap instead of being held to one line.
				previewLabel.SetValue(CustomLabel.ForceOneLineProperty, false);
				preview.Children.Add(previewLabel);

				grid.Children.Add(preview);

				body.Children.Add(grid);

				// State
				var stateBar = new FlexLayout
				{
					Margin = new Thickness(0, -15, 0, 0),
					Padding = new Thickness(0, 5, 0, 0),
					HeightRequest = 33,
					Direction = FlexDirection.Row,
					JustifyContent = FlexJustify.Start
				};
				AutomationProperties.SetIsInAccessibleTree(stateBar, true);
				stateBar.SetBinding(AutomationProperties.NameProperty, "StateString");

				var stateLabel = new CustomLabel
				{
					VerticalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center,
					LineBreakMode = LineBreakMode.TailTruncation,
					FontAttributes = FontAttributes.Bold,
					FontSize = (double)FindTemplateResource("fontM"),
					FontFamily = (string)FindTemplateResource("BaseFont")
				};
				// The state text may shrink and is tail-truncated when the row is too narrow,
				// while the icon keeps its size.
				FlexLayout.SetShrink(stateLabel, 1f);
				FlexLayout.SetGrow(stateLabel, 0f);
				// The label and the icon both bind StateColor, so they always share one color.
				stateLabel.SetBinding(Label.TextColorProperty, "StateColor");
				stateLabel.SetBinding(Label.TextProperty, "StateString");
				stateBar.Children.Add(stateLabel);

				var stateIcon = new CustomLabel
				{
					Margin = new Thickness(0, -5, 0, 0),
					VerticalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center,
					FontSize = (double)FindTemplateResource("fontIcon"),
					FontFamily = (string)FindTemplateResource("Icon"),
					Text = "U"
				};
				FlexLayout.SetGrow(stateIcon, 0f);
				FlexLayout.SetShrink(stateIcon, 0f);
				// A fixed basis of 33, with no grow or shrink, reserves the icon's width whether
				// or not it is visible.
				FlexLayout.SetBasis(stateIcon, new FlexBasis(33));
				stateIcon.SetBinding(Label.TextColorProperty, "StateColor");
				// Whether the icon appears is driven by the item's StateIconVisibility.
				stateIcon.SetBinding(VisualElement.IsVisibleProperty, "StateIconVisibility");
				stateBar.Children.Add(stateIcon);

				body.Children.Add(stateBar);

				// Detail button
				var buttonBar = new FlexLayout
				{
					Margin = new Thickness(0, -5, 0, 0),
					Direction = FlexDirection.Row
				};

				var btnOpenDetail = new CustomButton
				{
					StyleId = "btnOpenDetail",
					Text = "Vedi dettagli",
					FontSize = (double)FindTemplateResource("fontL"),
					TextColor = (Color)FindTemplateResource("white"),
					FontFamily = (string)FindTemplateResource("BaseFont"),
					BackgroundColor = (Color)FindTemplateResource("primary")
				};
				// Grow 1 stretches the button across the full width of its row.
				FlexLayout.SetGrow(btnOpenDetail, 1f);
				btnOpenDetail.SetValue(CustomButton.LineBreakModeProperty, "TailTruncation");
				// Like the preview tap, the click passes the bound item as CommandParameter, here
				// to ViewDetail.
				btnOpenDetail.Clicked += ViewDetail;
				btnOpenDetail.SetBinding(Button.CommandParameterProperty, ".");
				// A radius of 0 gives the button square corners, matching the card edges.
				btnOpenDetail.SetValue(Button.BorderRadiusProperty, 0);
				AutomationProperties.SetIsInAccessibleTree(btnOpenDetail, true);
				AutomationProperties.SetName(btnOpenDetail, "Vedi dettagli");
				buttonBar.Children.Add(btnOpenDetail);

				body.Children.Add(buttonBar);

				container.Children.Add(body);

				card.Content = container;
				// The card becomes the cell's only view. A new cell with its own element tree is
				// returned on every call of the factory.
				cell.View = card;
				return cell;
			});
		}
	}
}
