using PerpetualEngine.Storage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using JalriZa.PCL;

using Plugin.CurrentActivity;
using Plugin.Messaging;

using Newtonsoft.Json;
using System.Net.Http;

using Refractored.XamForms.PullToRefresh;



#if __ANDROID__
using Android.Content.PM;
#endif

namespace JalriZa.AllView
{
	[Xamarin.Forms.Xaml.XamlFilePathAttribute ("AllView/Consensi/GestioneConsensi.xaml")]
	public partial class GestioneConsensi : ContentView, IConfigurationSerializer
	{
		private CustomButton btnGestisci;
		private CustomButton btnGestisciConsensi;
		private CustomLabel icon1;
		private CustomLabel icon2;
		private CustomLabel icon3;
		private CustomLabel lbl1;
		private CustomLabel lbl2;
		private CustomLabel lbl3;
		private CustomLabel lblConsensiNomeCognome;
		private StackLayout mainStack;
		private StackLayout nessunConsenso;
		private CustomLabel NoConsensiTitle;
		private CustomLabel PageTextConsensiMancanti;
		private PullToRefreshLayout pullToRefresh;
		private CustomLabel scopriConsensi;
		private StackLayout stk2;

		public GestioneConsensi ()
		{
			InitializeComponent ();

		}

		static T Resource<T> (string key)
		{
			return (T)Application.Current.Resources [key];
		}

		private void InitializeComponent ()
		{
			BackgroundColor = Resource<Color> ("white");

			pullToRefresh = new PullToRefreshLayout {
				IsRefreshing = false,
				RefreshColor = Resource<Color> ("primary")
			};
			pullToRefresh.SetBinding (PullToRefreshLayout.RefreshCommandProperty, "RefreshCommand");

			// Consents overview
			mainStack = new StackLayout {
				Padding = new Thickness (15),
				BackgroundColor = Resource<Color> ("white"),
				VerticalOptions = LayoutOptions.StartAndExpand,
				IsVisible = false
			};

			var introLabel = new CustomLabel {
				Text = "In questa pagina puoi rilasciare o modificare i consensi al Fascicolo Sanitario Elettronico. Clicca su \"Gestisci i consensi\" per avviare la procedura. Potrai modificare le tue scelte in qualsiasi momento.",
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				TextColor = Resource<Color> ("black"),
				FontFamily = Resource<string> ("BaseFont"),
				FontSize = Resource<double> ("fontM")
			};
			mainStack.Children.Add (introLabel);

			lblConsensiNomeCognome = new CustomLabel {
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness (0, 10, 0, 10),
				TextColor = Resource<Color> ("black"),
				FontAttributes = FontAttributes.Bold,
				FontFamily = Resource<string> ("BaseFont"),
				FontSize = Resource<double> ("fontM")
			};
			mainStack.Children.Add (lblConsensiNomeCognome);

			var grid = new Grid {
				RowSpacing = 20,
				ColumnSpacing = 6
			};
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1) });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1) });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

			// Row 0: feeding consent
			var feedingLabel = new CustomLabel {
				Text = "Consenso all'Alimentazione",
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				TextColor = Resource<Color> ("black"),
				FontFamily = Resource<string> ("BaseFont"),
				FontSize = Resource<double> ("fontM")
			};
			Grid.SetRow (feedingLabel, 0);
			Grid.SetColumn (feedingLabel, 0);
			grid.Children.Add (feedingLabel);

			var stk1 = new StackLayout {
				Orientation = StackOrientation.Vertical,
				Spacing = 0
			};
			Grid.SetRow (stk1, 0);
			Grid.SetColumn (stk1, 1);
			AutomationProperties.SetIsInAccessibleTree (stk1, true);
			AutomationProperties.SetName (stk1, "Non gestibile");

			icon1 = new CustomLabel {
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				TextColor = Resource<Color> ("primary"),
				FontFamily = Resource<string> ("Icon"),
				FontSize = Resource<double> ("fontIconXS")
			};
			stk1.Children.Add (icon1);

			lbl1 = new CustomLabel {
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				TextColor = Resource<Color> ("primary"),
				FontAttributes = FontAttributes.Bold,
				FontFamily = Resource<string> ("BaseFont"),
				FontSize = Resource<double> ("fontM")
			};
			stk1.Children.Add (lbl1);
			grid.Children.Add (stk1);

			var separator1 = new BoxView {
				BackgroundColor = Resource<Color> ("primary")
			};
			Grid.SetRow (separator1, 1);
			Grid.SetColumn (separator1, 0);
			Grid.SetColumnSpan (separator1, 2);
			grid.Children.Add (separator1);

			// Row 2: consultation consent
			var consultationLabel = new CustomLabel {
				Text = "Consenso alla Consultazione",
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				TextColor = Resource<Color> ("black"),
				FontFamily = Resource<string> ("BaseFont"),
				FontSize = Resource<double> ("fontM")
			};
			Grid.SetRow (consultationLabel, 2);
			Grid.SetColumn (consultationLabel, 0);
			grid.Children.Add (consultationLabel);

			stk2 = new StackLayout {
				Orientation = StackOrientation.Vertical,
				Spacing = 0
			};
			Grid.SetRow (stk2, 2);
			Grid.SetColumn (stk2, 1);

			icon2 = new CustomLabel {
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				TextColor = Resource<Color> ("primary"),
				FontFamily = Resource<string> ("Icon"),
				FontSize = Resource<double> ("fontIconXS")
			};
			stk2.Children.Add (icon2);

			lbl2 = new CustomLabel {
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				TextColor = Resource<Color> ("primary"),
				FontAttributes = FontAttributes.Bold,
				FontFamily = Resource<string> ("BaseFont"),
				FontSize = Resource<double> ("fontM")
			};
			stk2.Children.Add (lbl2);
			grid.Children.Add (stk2);

			var separator2 = new BoxView {
				BackgroundColor = Resource<Color> ("primary")
			};
			Grid.SetRow (separator2, 3);
			Grid.SetColumn (separator2, 0);
			Grid.SetColumnSpan (separator2, 2);
			grid.Children.Add (separator2);

			// Row 4: feeding consent with past data
			var pastDataLabel = new CustomLabel {
				Text = "Consenso all'Alimentazione con dati pregressi",
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				TextColor = Resource<Color> ("black"),
				FontFamily = Resource<string> ("BaseFont"),
				FontSize = Resource<double> ("fontM")
			};
			Grid.SetRow (pastDataLabel, 4);
			Grid.SetColumn (pastDataLabel, 0);
			grid.Children.Add (pastDataLabel);

			var stk3 = new StackLayout {
				Orientation = StackOrientation.Vertical,
				Spacing = 0
			};
			Grid.SetRow (stk3, 4);
			Grid.SetColumn (stk3, 1);
			AutomationProperties.SetIsInAccessibleTree (stk3, true);
			AutomationProperties.SetName (stk3, "Non gestibile");

			icon3 = new CustomLabel {
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				TextColor = Resource<Color> ("red"),
				FontFamily = Resource<string> ("Icon"),
				FontSize = Resource<double> ("fontIconXS")
			};
			stk3.Children.Add (icon3);

			lbl3 = new CustomLabel {
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				TextColor = Resource<Color> ("red"),
				FontAttributes = FontAttributes.Bold,
				FontFamily = Resource<string> ("BaseFont"),
				FontSize = Resource<double> ("fontM")
			};
			stk3.Children.Add (lbl3);
			grid.Children.Add (stk3);

			mainStack.Children.Add (grid);

			btnGestisci = new CustomButton {
				Text = "Gestisci i consensi",
				Margin = new Thickness (0, 15, 0, 15),
				VerticalOptions = LayoutOptions.EndAndExpand,
				BorderRadius = 0,
				FontAttributes = FontAttributes.Bold,
				FontFamily = Resource<string> ("BaseFont"),
				FontSize = Resource<double> ("fontXL"),
				TextColor = Resource<Color> ("white"),
				BackgroundColor = Resource<Color> ("primary")
			};
			AutomationProperties.SetIsInAccessibleTree (btnGestisci, true);
			btnGestisci.Clicked += ManageConsents;
			mainStack.Children.Add (btnGestisci);

			// Notice shown when no consent has been given
			nessunConsenso = new StackLayout {
				Padding = new Thickness (15, 50, 15, 15),
				VerticalOptions = LayoutOptions.StartAndExpand,
				IsVisible = false
			};

			var warningIcon = new CustomLabel {
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Text = "q",
				TextColor = Resource<Color> ("primary"),
				FontFamily = Resource<string> ("Icon"),
				FontSize = Resource<double> ("fontIconXL")
			};
			nessunConsenso.Children.Add (warningIcon);

			NoConsensiTitle = new CustomLabel {
				Text = "Attenzione: il servizio non è attivo",
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Resource<Color> ("black"),
				FontAttributes = FontAttributes.Bold,
				FontFamily = Resource<string> ("BaseFont"),
				FontSize = Resource<double> ("fontM")
			};
			nessunConsenso.Children.Add (NoConsensiTitle);

			PageTextConsensiMancanti = new CustomLabel {
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Text = "Per poter usufruire dei servizi Sanità km zero è necessario aver rilasciato gli appositi consensi al Fascicolo Sanitario Elettronico regionale. \nCliccando su \"gestisci i consensi\" puoi gestire i tuoi consensi modificando le tue scelte in qualsiasi momento.",
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Resource<Color> ("black"),
				FontFamily = Resource<string> ("BaseFont"),
				FontSize = Resource<double> ("fontM")
			};
			nessunConsenso.Children.Add (PageTextConsensiMancanti);

			btnGestisciConsensi = new CustomButton {
				Text = "Gestisci i consensi",
				IsVisible = true,
				Margin = new Thickness (0, 15, 0, 15),
				VerticalOptions = LayoutOptions.Center,
				BorderRadius = 0,
				FontAttributes = FontAttributes.Bold,
				FontFamily = Resource<string> ("BaseFont"),
				FontSize = Resource<double> ("fontXL"),
				TextColor = Resource<Color> ("white"),
				BackgroundColor = Resource<Color> ("primary")
			};
			AutomationProperties.SetIsInAccessibleTree (btnGestisciConsensi, true);
			btnGestisciConsensi.Clicked += ManageConsents;
			nessunConsenso.Children.Add (btnGestisciConsensi);

			scopriConsensi = new CustomLabel {
				Text = "Cosa sono i consensi?",
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				FontFamily = Resource<string> ("BaseFont"),
				FontSize = Resource<double> ("fontM"),
				TextColor = Resource<Color> ("primary")
			};
			scopriConsensi.SetValue (CustomLabel.IsUnderlineProperty, true);
			nessunConsenso.Children.Add (scopriConsensi);

			var contentStack = new StackLayout ();
			contentStack.Children.Add (mainStack);
			contentStack.Children.Add (nessunConsenso);

			pullToRefresh.Content = new ScrollView {
				Content = contentStack
			};

			Content = pullToRefresh;
		}
	}
}
