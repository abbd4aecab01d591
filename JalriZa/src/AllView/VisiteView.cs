/*
 * Builds in code the list-row template for a prescription card: a ViewCell holding a coloured
 * frame with a priority strip, then a white body with the prescription date, up to three visit
 * lines, a preview tap target, a booking-state line and a row of action buttons. Nearly every
 * visible value is bound to the row's BindingContext, while colours, fonts and sizes are read once
 * through StaticResource, which walks up from the owning VisiteView before falling back to the
 * application resources. Tap and click events are routed to handlers on root, so root must be set
 * before LoadDataTemplate is called.
 */
using JalriZa.PCL;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace JalriZa.AllView
{
	public partial class VisiteView : ContentView
	{
		private sealed partial class VisitaItemTemplate
		{
			/// <summary>
			/// Owning view; it is both the starting point of resource lookup and the target of
			/// every event handler wired below. If it is null, lookups go straight to the
			/// application dictionary, but handler wiring fails.
			/// </summary>
			internal VisiteView root;

			/// <summary>
			/// Each call creates a fresh tree and a fresh NameScope, so names such as "preview" are
			/// unique within one cell and never collide across rows.
			/// </summary>
			internal object LoadDataTemplate ()
			{
				var nameScope = new NameScope ();
				var viewCell = new ViewCell ();
				// The same scope is attached to the cell, the frame and each named element, so a
				// name lookup from any of them resolves inside this cell only.
				NameScope.SetNameScope (viewCell, nameScope);

				var container = new ContentView {
					Margin = new Thickness (0, 0, 0, 15),
					Padding = new Thickness (3, 3, 3, 3),
					BackgroundColor = StaticResource<Color> ("primary")
				};
				NameScope.SetNameScope (container, nameScope);
				// The frame is left out of the accessible tree, so screen readers reach the
				// header, date, preview and buttons as separate elements instead of one block.
				AutomationProperties.SetIsInAccessibleTree (container, false);
				AutomationProperties.SetName (container, "Prescrizione");

				var outerStack = new StackLayout {
					Spacing = 0,
					Orientation = StackOrientation.Vertical
				};
				AutomationProperties.SetIsInAccessibleTree (outerStack, false);

				// Priority header
				var priorityFlex = new FlexLayout {
					Direction = FlexDirection.Row,
					BackgroundColor = StaticResource<Color> ("lightblue")
				};
				AutomationProperties.SetIsInAccessibleTree (priorityFlex, true);
				// The whole strip is read aloud as one element using PrioritaTitle, rather than
				// the badge and title being read separately.
				priorityFlex.SetBinding (AutomationProperties.NameProperty, "PrioritaTitle");

				var priorityBox = new ContentView {
					BackgroundColor = StaticResource<Color> ("primary"),
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				// A relative basis sizes the badge to 6% of the strip width; for example, 21.6
				// units on a 360-unit row. Grow and shrink at 0 keep that width fixed.
				FlexLayout.SetBasis (priorityBox, new FlexBasis (0.06f, true));
				FlexLayout.SetGrow (priorityBox, 0);
				FlexLayout.SetShrink (priorityBox, 0);

				var priorityLabel = new CustomLabel {
					Margin = new Thickness (0, -2, 0, -2),
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.Center,
					FontAttributes = FontAttributes.Bold,
					FontFamily = StaticResource<string> ("BaseFont"),
					FontSize = StaticResource<double> ("fontM"),
					TextColor = StaticResource<Color> ("white")
				};
				// Padding is set through CustomLabel's own bindable property, not through a Label
				// member.
				priorityLabel.SetValue (CustomLabel.PaddingProperty, new Thickness (5, 3, 5, 3));
				priorityLabel.SetBinding (Label.TextProperty, "Priorita");
				priorityBox.Content = priorityLabel;
				priorityFlex.Children.Add (priorityBox);

				var priorityTitleLabel = new CustomLabel {
					Margin = new Thickness (4, -2, 3, -2),
					VerticalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Start,
					HorizontalTextAlignment = TextAlignment.Start,
					FontAttributes = FontAttributes.Bold,
					FontFamily = StaticResource<string> ("BaseFont"),
					FontSize = StaticResource<double> ("fontM"),
					TextColor = StaticResource<Color> ("black")
				};
				priorityTitleLabel.SetValue (CustomLabel.PaddingProperty, new Thickness (0, 3, 0, 3));
				// The title keeps its natural width and is never squeezed, so the filler label
				// below takes up the slack.
				FlexLayout.SetGrow (priorityTitleLabel, 0);
				FlexLayout.SetShrink (priorityTitleLabel, 0);
				priorityTitleLabel.SetBinding (Label.TextProperty, "PrioritaTitle");
				priorityFlex.Children.Add (priorityTitleLabel);

				var spacerLabel = new CustomLabel {
					Margin = new Thickness (0, -2, 1, -2),
					Text = "",
					HorizontalOptions = LayoutOptions.Start,
					LineBreakMode = LineBreakMode.TailTruncation,
					VerticalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.Center,
					HorizontalTextAlignment = TextAlignment.Start,
					FontFamily = StaticResource<string> ("BaseFont"),
					FontSize = StaticResource<double> ("fontM"),
					TextColor = StaticResource<Color> ("black")
				};
				spacerLabel.SetValue (CustomLabel.PaddingProperty, new Thickness (0, 3, 0, 3));
				// With grow and shrink at 1 and no text of its own, this label absorbs the
				// leftover width, which keeps the badge and title packed to the left.
				FlexLayout.SetGrow (spacerLabel, 1);
				FlexLayout.SetShrink (spacerLabel, 1);
				priorityFlex.Children.Add (spacerLabel);

				outerStack.Children.Add (priorityFlex);

				// Card body
				var card = new StackLayout {
					Spacing = 0,
					BackgroundColor = StaticResource<Color> ("white"),
					Padding = new Thickness (10, 10, 10, 10)
				};
				AutomationProperties.SetIsInAccessibleTree (card, false);

				var headerGrid = new Grid {
					ColumnSpacing = 0,
					Padding = new Thickness (0),
					RowSpacing = 0,
					VerticalOptions = LayoutOptions.Start
				};
				AutomationProperties.SetIsInAccessibleTree (headerGrid, false);
				// Auto rows size to content. The star column takes all width not used by the fixed
				// 80-unit preview column.
				headerGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				headerGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				headerGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				headerGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
				headerGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (80) });

				var dateStack = new StackLayout {
					Padding = new Thickness (0),
					Margin = new Thickness (0, -6, 0, 0),
					VerticalOptions = LayoutOptions.Start,
					Orientation = StackOrientation.Vertical
				};
				// Spacing comes from the view model, so the gap between caption and date can
				// differ per row.
				dateStack.SetBinding (StackLayout.SpacingProperty, "DataRicettaLabelSpacing");
				Grid.SetRow (dateStack, 0);
				Grid.SetColumn (dateStack, 0);
				AutomationProperties.SetIsInAccessibleTree (dateStack, true);
				// Caption and date are announced together as VoiceDataPrescrizione instead of as
				// two fragments.
				dateStack.SetBinding (AutomationProperties.NameProperty, "VoiceDataPrescrizione");

				var dateCaption = new CustomLabel {
					Text = "Ricetta del ",
					FontFamily = StaticResource<string> ("BaseFont"),
					FontSize = StaticResource<double> ("fontM"),
					TextColor = StaticResource<Color> ("black")
				};
				dateStack.Children.Add (dateCaption);

				var dataPrescrizione = new CustomLabel {
					FontFamily = StaticResource<string> ("BaseFont"),
					FontSize = StaticResource<double> ("fontM"),
					TextColor = StaticResource<Color> ("black"),
					FontAttributes = FontAttributes.Bold
				};
				// The date label is registered under "dataPrescrizione" so code holding this
				// cell's scope can find it by name.
				RegisterName (nameScope, "dataPrescrizione", dataPrescrizione);
				dataPrescrizione.SetBinding (Label.TextProperty, "DataPrescrizione");
				dateStack.Children.Add (dataPrescrizione);

				headerGrid.Children.Add (dateStack);

				var visitsStack = new StackLayout {
					Orientation = StackOrientation.Vertical,
					Margin = new Thickness (0, 10, 0, 3),
					Padding = new Thickness (0)
				};
				AutomationProperties.SetIsInAccessibleTree (visitsStack, false);
				Grid.SetRow (visitsStack, 1);
				Grid.SetColumn (visitsStack, 0);
				visitsStack.SetBinding (StackLayout.SpacingProperty, "VisiteListSpacing");

				// Each visit line takes its text and accessible name from the text path. The
				// visibility path only controls whether the line is in the accessible tree.
				visitsStack.Children.Add (CreateVisitLabel ("FirstVisitaVisibility", "FirstVisita"));
				visitsStack.Children.Add (CreateVisitLabel ("SecondVisitaVisibility", "SecondVisita"));
				visitsStack.Children.Add (CreateVisitLabel ("MoreVisiteVisibility", "MoreVisite"));

				headerGrid.Children.Add (visitsStack);

				var preview = new StackLayout {
					Orientation = StackOrientation.Vertical,
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.EndAndExpand,
					Margin = new Thickness (0, -10, 0, 0),
					Spacing = 0
				};
				RegisterName (nameScope, "preview", preview);
				Grid.SetRow (preview, 0);
				// The preview target sits in the 80-unit column and spans the date and visit rows,
				// so it stays beside both.
				Grid.SetRowSpan (preview, 2);
				Grid.SetColumn (preview, 1);
				AutomationProperties.SetIsInAccessibleTree (preview, true);
				AutomationProperties.SetName (preview, "ANTEPRIMA");

				var previewTap = new TapGestureRecognizer ();
				previewTap.Tapped += root.PreviewDetail;
				// Binding "." hands the whole row item to the recognizer, so root.PreviewDetail
				// can tell which card was tapped.
				previewTap.SetBinding (TapGestureRecognizer.CommandParameterProperty, ".");
				preview.GestureRecognizers.Add (previewTap);

				var previewIcon = new CustomLabel {
					Text = "y",
					HorizontalTextAlignment = TextAlignment.Center,
					FontSize = StaticResource<double> ("fontIconM"),
					TextColor = StaticResource<Color> ("primary"),
					FontFamily = StaticResource<string> ("Icon")
				};
				preview.Children.Add (previewIcon);

				var previewLabel = new CustomLabel {
					Text = "ANTEPRIMA",
					Margin = new Thickness (0, -5, 0, 0),
					HorizontalTextAlignment = TextAlignment.Center,
					FontSize = StaticResource<double> ("fontXS"),
					TextColor = StaticResource<Color> ("primary"),
					FontFamily = StaticResource<string> ("BaseFont")
				};
				// Turning off the one-line mode lets the small caption wrap inside the narrow
				// column.
				previewLabel.SetValue (CustomLabel.ForceOneLineProperty, false);
				preview.Children.Add (previewLabel);

				headerGrid.Children.Add (preview);
				card.Children.Add (headerGrid);

				// Booking state
				var stateFlex = new FlexLayout {
					Margin = new Thickness (0, -15, 0, 0),
					Padding = new Thickness (0, 5, 0, 0),
					HeightRequest = 33,
					Direction = FlexDirection.Row,
					JustifyContent = FlexJustify.Start
				};
				// The line enters the accessible tree only when StateStringVisibility is true, and
				// it is read as StateString.
				stateFlex.SetBinding (AutomationProperties.IsInAccessibleTreeProperty, "StateStringVisibility");
				stateFlex.SetBinding (AutomationProperties.NameProperty, "StateString");

				var stateLabel = new CustomLabel {
					VerticalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center,
					LineBreakMode = LineBreakMode.TailTruncation,
					FontAttributes = FontAttributes.Bold,
					FontSize = StaticResource<double> ("fontM"),
					FontFamily = StaticResource<string> ("BaseFont")
				};
				// The label may shrink and truncates at the tail, so long state text yields width
				// instead of pushing the icon out of the row.
				FlexLayout.SetShrink (stateLabel, 1);
				FlexLayout.SetGrow (stateLabel, 0);
				stateLabel.SetBinding (Label.TextColorProperty, "StateColor");
				stateLabel.SetBinding (Label.TextProperty, "StateString");
				stateFlex.Children.Add (stateLabel);

				var stateIcon = new CustomLabel {
					Margin = new Thickness (0, -5, 0, 0),
					VerticalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center,
					FontSize = StaticResource<double> ("fontIcon"),
					FontFamily = StaticResource<string> ("Icon"),
					Text = "U"
				};
				FlexLayout.SetGrow (stateIcon, 0);
				FlexLayout.SetShrink (stateIcon, 0);
				// The icon keeps a fixed 33-unit slot, and its colour follows StateColor like the
				// label. It shows only when StateIconVisibility is true.
				FlexLayout.SetBasis (stateIcon, new FlexBasis (33));
				stateIcon.SetBinding (Label.TextColorProperty, "StateColor");
				stateIcon.SetBinding (VisualElement.IsVisibleProperty, "StateIconVisibility");
				stateFlex.Children.Add (stateIcon);

				card.Children.Add (stateFlex);

				// Actions
				var actionsGrid = new Grid {
					Margin = new Thickness (0, -5, 0, 0),
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				actionsGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				// Two equal star columns. The detail button sits in column 0, and the three other
				// buttons all share column 1, overlapping there, with their bound visibility
				// deciding which one shows.
				actionsGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
				actionsGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });

				var btnOpenDetail = CreateActionButton ("Vedi dettagli");
				RegisterName (nameScope, "btnOpenDetail", btnOpenDetail);
				Grid.SetRow (btnOpenDetail, 0);
				Grid.SetColumn (btnOpenDetail, 0);
				// The span is bound, so a value of 2 stretches the detail button across both
				// columns when no column-1 button is shown.
				btnOpenDetail.SetBinding (Grid.ColumnSpanProperty, "DetailBtnColumnSpan");
				btnOpenDetail.IsVisible = true;
				btnOpenDetail.Clicked += root.ViewDetail;
				AutomationProperties.SetIsInAccessibleTree (btnOpenDetail, true);
				actionsGrid.Children.Add (btnOpenDetail);

				var btnContattaCUP = CreateActionButton ("Contatta il CUP");
				RegisterName (nameScope, "btnContattaCUP", btnContattaCUP);
				Grid.SetRow (btnContattaCUP, 0);
				Grid.SetColumn (btnContattaCUP, 1);
				btnContattaCUP.Clicked += root.btnContattaCUP_Clicked;
				btnContattaCUP.HorizontalOptions = LayoutOptions.FillAndExpand;
				btnContattaCUP.SetBinding (VisualElement.IsVisibleProperty, "ContattaCUPListVisibilita");
				// Accessibility follows the same flag as visibility, so a hidden button is never
				// announced. The same pattern repeats for the next two buttons.
				btnContattaCUP.SetBinding (AutomationProperties.IsInAccessibleTreeProperty, "ContattaCUPListVisibilita");
				actionsGrid.Children.Add (btnContattaCUP);

				var btnActionContatto = CreateActionButton ("Richiesta contatto");
				RegisterName (nameScope, "btnActionContatto", btnActionContatto);
				Grid.SetRow (btnActionContatto, 0);
				Grid.SetColumn (btnActionContatto, 1);
				btnActionContatto.Clicked += root.btnRichiestaContatto_Clicked;
				btnActionContatto.HorizontalOptions = LayoutOptions.FillAndExpand;
				btnActionContatto.SetBinding (VisualElement.IsVisibleProperty, "RichiestaContattoCUPListVisibilita");
				btnActionContatto.SetBinding (AutomationProperties.IsInAccessibleTreeProperty, "RichiestaContattoCUPListVisibilita");
				actionsGrid.Children.Add (btnActionContatto);

				var btnActionVediPrenotazione = CreateActionButton ("Vedi prenotazione");
				RegisterName (nameScope, "btnActionVediPrenotazione", btnActionVediPrenotazione);
				Grid.SetRow (btnActionVediPrenotazione, 0);
				Grid.SetColumn (btnActionVediPrenotazione, 1);
				btnActionVediPrenotazione.Clicked += root.vediPrenotazione_Clicked;
				btnActionVediPrenotazione.HorizontalOptions = LayoutOptions.FillAndExpand;
				btnActionVediPrenotazione.SetBinding (VisualElement.IsVisibleProperty, "VediPrenotazioneListVisibilita");
				btnActionVediPrenotazione.SetBinding (AutomationProperties.IsInAccessibleTreeProperty, "VediPrenotazioneListVisibilita");
				actionsGrid.Children.Add (btnActionVediPrenotazione);

				card.Children.Add (actionsGrid);
				outerStack.Children.Add (card);

				container.Content = outerStack;
				viewCell.View = container;
				return viewCell;
			}

			/// <summary>
			/// Creates one visit line with shared font settings. The text is tail-truncated so long
			/// visit names stay on one line within the star column.
			/// </summary>
			private CustomLabel CreateVisitLabel (string visibilityPath, string textPath)
			{
				var label = new CustomLabel {
					FontSize = StaticResource<double> ("fontM"),
					TextColor = StaticResource<Color> ("black"),
					FontFamily = StaticResource<string> ("BaseFont"),
					LineBreakMode = LineBreakMode.TailTruncation
				};
				label.SetBinding (AutomationProperties.IsInAccessibleTreeProperty, visibilityPath);
				label.SetBinding (AutomationProperties.NameProperty, textPath);
				label.SetBinding (Label.TextProperty, textPath);
				return label;
			}

			/// <summary>
			/// Gives every action button the same primary-coloured style and uses its caption as
			/// its accessible name.
			/// </summary>
			private CustomButton CreateActionButton (string text)
			{
				var button = new CustomButton {
					Text = text,
					FontSize = StaticResource<double> ("fontM"),
					TextColor = StaticResource<Color> ("white"),
					FontFamily = StaticResource<string> ("BaseFont"),
					BackgroundColor = StaticResource<Color> ("primary")
				};
				button.SetValue (CustomButton.LineBreakModeProperty, "TailTruncation");
				// The row item becomes the command parameter, which lets the shared click handlers
				// on root identify which card's button was pressed.
				button.SetBinding (Button.CommandParameterProperty, ".");
				// A border radius of 0 gives square corners.
				button.SetValue (Button.BorderRadiusProperty, 0);
				AutomationProperties.SetName (button, text);
				return button;
			}

			/// <summary>
			/// Attaches the cell's scope to the element, registers it under the name, and uses that
			/// name as StyleId only when none is set, so an existing StyleId is kept. Each call in
			/// LoadDataTemplate passes a distinct name.
			/// </summary>
			private static void RegisterName (INameScope nameScope, string name, Xamarin.Forms.Element element)
			{
				NameScope.SetNameScope (element, nameScope);
				nameScope.RegisterName (name, element);
				if (element.StyleId == null)
					element.StyleId = name;
			}

			/// <summary>
			/// Resolves a resource once, when the template is loaded. The values are copied into
			/// the properties, so later changes to a dictionary do not reach cells that were
			/// already built.
			/// </summary>
			private T StaticResource<T> (string key)
			{
				// Walks from root through each parent, and the nearest VisualElement whose
				// Resources holds the key wins. For example, a "primary" defined on the page
				// overrides the application's "primary".
				for (Xamarin.Forms.Element element = root; element != null; element = element.Parent) {
					var visualElement = element as VisualElement;
					object value;
					// The cast from object is an unboxing for value types, so the stored value
					// must have exactly type T. For example, "fontM" must be stored as a double,
					// and a stored int would fail the cast.
					if (visualElement != null && visualElement.Resources != null && visualElement.Resources.TryGetValue (key, out value))
						return (T)value;
				}
				// Falls back to the application dictionary when no ancestor defines the key. This
				// needs Application.Current to be set and the key to exist there.
				return (T)Application.Current.Resources [key];
			}
		}
	}
}
