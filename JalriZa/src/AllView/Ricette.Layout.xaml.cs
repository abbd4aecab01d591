/*
 * Builds the Ricette view in code. A pull-to-refresh scroll holds the user header, a medicines
 * panel with two buttons side by side, and a visits panel with its own button.
 */
using Refractored.XamForms.PullToRefresh;
using JalriZa.PCL;
using Xamarin.Forms;

namespace JalriZa.AllView
{
	public partial class Ricette
	{
		PullToRefreshLayout pullToRefresh;
		CustomLabel lblPrincipaleViewsTutalato;
		CustomLabel Selfie;
		CustomLabel lblCredenziali;
		CustomLabel numRicetteDisp;
		CustomButton btnVediRicette;
		CustomButton btnRichiediRinnovo;
		ContentView visiteDisponibiliFrame;
		CustomLabel numVisiteDisp;
		CustomButton visiteDisponibiliBtn;

		static T Risorsa<T>(string chiave)
		{
			return (T)Application.Current.Resources[chiave];
		}

		private void InitializeComponent()
		{
			SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

			var contenitore = new StackLayout
			{
				BackgroundColor = Risorsa<Color>("white"),
				VerticalOptions = LayoutOptions.Fill
			};

			pullToRefresh = new PullToRefreshLayout();
			pullToRefresh.SetBinding(PullToRefreshLayout.RefreshCommandProperty, "RefreshCommand");
			pullToRefresh.IsRefreshing = false;
			pullToRefresh.RefreshColor = Risorsa<Color>("primary");

			var scroll = new ScrollView
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.Fill,
				Orientation = ScrollOrientation.Vertical
			};

			var contenuto = new StackLayout
			{
				BackgroundColor = Risorsa<Color>("white"),
				Padding = new Thickness(10, 0, 10, 0),
				Spacing = 0
			};

			lblPrincipaleViewsTutalato = new CustomLabel
			{
				Text = "",
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Fill,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Risorsa<Color>("grey"),
				FontFamily = Risorsa<string>("BaseFont"),
				FontSize = Risorsa<double>("fontMS")
			};
			contenuto.Children.Add(lblPrincipaleViewsTutalato);

			var contenitoreSelfie = new ContentView
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			AutomationProperties.SetName(contenitoreSelfie, "immagine utente");
			AutomationProperties.SetIsInAccessibleTree(contenitoreSelfie, true);

			Selfie = new CustomLabel
			{
				Text = "F",
				TextColor = Risorsa<Color>("black"),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontFamily = Risorsa<string>("Icon"),
				FontSize = Risorsa<double>("fontIconXXL"),
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			Selfie.SetValue(CustomLabel.PaddingProperty, new Thickness(5));
			contenitoreSelfie.Content = Selfie;
			contenuto.Children.Add(contenitoreSelfie);

			lblCredenziali = new CustomLabel
			{
				Text = "Nome\nCognome",
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Fill,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Risorsa<Color>("black"),
				FontFamily = Risorsa<string>("BaseFont"),
				FontSize = Risorsa<double>("fontL"),
				FontAttributes = FontAttributes.Bold
			};
			contenuto.Children.Add(lblCredenziali);

			var corniceFarmaci = new ContentView
			{
				Margin = new Thickness(0, 20, 0, 0),
				BackgroundColor = Risorsa<Color>("primary"),
				Padding = new Thickness(3)
			};
			var sfondoFarmaci = new ContentView
			{
				BackgroundColor = Risorsa<Color>("white")
			};
			var pannelloFarmaci = new StackLayout
			{
				Spacing = 0,
				Padding = new Thickness(0, 0, 0, 5)
			};

			var intestazioneFarmaci = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(5)
			};
			AutomationProperties.SetName(intestazioneFarmaci, "farmaci");
			AutomationProperties.SetIsInAccessibleTree(intestazioneFarmaci, true);
			intestazioneFarmaci.Children.Add(new CustomLabel
			{
				Text = "m",
				TextColor = Risorsa<Color>("black"),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Center,
				FontFamily = Risorsa<string>("Icon"),
				FontSize = Risorsa<double>("fontIconM")
			});
			intestazioneFarmaci.Children.Add(new CustomLabel
			{
				Text = "Farmaci",
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				FontFamily = Risorsa<string>("BaseFont"),
				FontSize = Risorsa<double>("fontL"),
				TextColor = Risorsa<Color>("black"),
				FontAttributes = FontAttributes.Bold
			});
			pannelloFarmaci.Children.Add(intestazioneFarmaci);
			pannelloFarmaci.Children.Add(new CustomSeparator
			{
				HeightRequest = 10
			});

			numRicetteDisp = new CustomLabel
			{
				Text = "",
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				FontFamily = Risorsa<string>("BaseFont"),
				FontSize = Risorsa<double>("fontL"),
				TextColor = Risorsa<Color>("black"),
				FontAttributes = FontAttributes.Bold
			};
			pannelloFarmaci.Children.Add(numRicetteDisp);

			sfondoFarmaci.Content = pannelloFarmaci;
			corniceFarmaci.Content = sfondoFarmaci;
			contenuto.Children.Add(corniceFarmaci);

			var grigliaPulsanti = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			grigliaPulsanti.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grigliaPulsanti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grigliaPulsanti.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			btnVediRicette = new CustomButton
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = "Vedi ricette",
				BorderRadius = 0
			};
			Grid.SetColumn(btnVediRicette, 0);
			Grid.SetRow(btnVediRicette, 1);
			btnVediRicette.SetValue(CustomButton.LineBreakModeProperty, "TailTruncation");
			btnVediRicette.Clicked += OpenVediRicetteView;
			btnVediRicette.FontFamily = Risorsa<string>("BaseFont");
			btnVediRicette.FontSize = Risorsa<double>("fontL");
			btnVediRicette.TextColor = Risorsa<Color>("white");
			btnVediRicette.BackgroundColor = Risorsa<Color>("primary");
			grigliaPulsanti.Children.Add(btnVediRicette);

			btnRichiediRinnovo = new CustomButton();
			Grid.SetColumn(btnRichiediRinnovo, 1);
			Grid.SetRow(btnRichiediRinnovo, 1);
			btnRichiediRinnovo.Clicked += OpenRichiediFarmacoView;
			btnRichiediRinnovo.HorizontalOptions = LayoutOptions.FillAndExpand;
			btnRichiediRinnovo.Text = "Richiedi ricetta";
			btnRichiediRinnovo.BorderRadius = 0;
			btnRichiediRinnovo.SetValue(CustomButton.LineBreakModeProperty, "TailTruncation");
			btnRichiediRinnovo.FontFamily = Risorsa<string>("BaseFont");
			btnRichiediRinnovo.FontSize = Risorsa<double>("fontL");
			btnRichiediRinnovo.TextColor = Risorsa<Color>("white");
			btnRichiediRinnovo.BackgroundColor = Risorsa<Color>("primary");
			grigliaPulsanti.Children.Add(btnRichiediRinnovo);

			contenuto.Children.Add(grigliaPulsanti);

			visiteDisponibiliFrame = new ContentView
			{
				Margin = new Thickness(0, 20, 0, 0),
				BackgroundColor = Risorsa<Color>("primary"),
				Padding = new Thickness(3)
			};
			var sfondoVisite = new ContentView
			{
				BackgroundColor = Risorsa<Color>("white")
			};
			var pannelloVisite = new StackLayout
			{
				Spacing = 0,
				Padding = new Thickness(0, 0, 0, 5)
			};

			var intestazioneVisite = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(5)
			};
			AutomationProperties.SetName(intestazioneVisite, "Visite ed esami");
			AutomationProperties.SetIsInAccessibleTree(intestazioneVisite, true);
			intestazioneVisite.Children.Add(new CustomLabel
			{
				Text = "Q",
				TextColor = Risorsa<Color>("black"),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Center,
				FontFamily = Risorsa<string>("Icon"),
				FontSize = Risorsa<double>("fontIconM")
			});
			intestazioneVisite.Children.Add(new CustomLabel
			{
				Text = "Visite ed esami",
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				FontFamily = Risorsa<string>("BaseFont"),
				FontSize = Risorsa<double>("fontL"),
				TextColor = Risorsa<Color>("black"),
				FontAttributes = FontAttributes.Bold
			});
			pannelloVisite.Children.Add(intestazioneVisite);

			var separatoreVisite = new CustomSeparator
			{
				HeightRequest = 10
			};
			separatoreVisite.StrokeColor = Risorsa<Color>("primary");
			pannelloVisite.Children.Add(separatoreVisite);

			numVisiteDisp = new CustomLabel
			{
				Text = "Ricette disponibili",
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				FontFamily = Risorsa<string>("BaseFont"),
				FontSize = Risorsa<double>("fontL"),
				TextColor = Risorsa<Color>("black"),
				FontAttributes = FontAttributes.Bold
			};
			pannelloVisite.Children.Add(numVisiteDisp);

			sfondoVisite.Content = pannelloVisite;
			visiteDisponibiliFrame.Content = sfondoVisite;
			contenuto.Children.Add(visiteDisponibiliFrame);

			visiteDisponibiliBtn = new CustomButton
			{
				Margin = new Thickness(0, 6, 0, 5),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = "Vedi ricette",
				BorderRadius = 0
			};
			visiteDisponibiliBtn.SetValue(CustomButton.LineBreakModeProperty, "TailTruncation");
			visiteDisponibiliBtn.Clicked += OpenVediVisiteView;
			visiteDisponibiliBtn.FontFamily = Risorsa<string>("BaseFont");
			visiteDisponibiliBtn.FontSize = Risorsa<double>("fontL");
			visiteDisponibiliBtn.TextColor = Risorsa<Color>("white");
			visiteDisponibiliBtn.BackgroundColor = Risorsa<Color>("primary");
			contenuto.Children.Add(visiteDisponibiliBtn);

			scroll.Content = contenuto;
			pullToRefresh.Content = scroll;
			contenitore.Children.Add(pullToRefresh);
			Content = contenitore;
		}
	}
}
