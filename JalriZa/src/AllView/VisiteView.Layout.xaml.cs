/*
 * Builds the prescription list view in code: a bold heading label above a pull-to-refresh list
 * whose refresh runs the bound RefreshCommand and whose rows come from VisitaItemTemplate.
 */
using JalriZa.PCL;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisiteView : ContentView, IConfigurationSerializer
    {
        private CustomLabel lblDisp;
        private ListView ListaRicette;

        /// <summary>
        /// Builds the view in code; resource keys must exist in Application resources or the
        /// lookups and casts throw.
        /// </summary>
        private void InitializeComponent()
        {
            var layout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(3, 0, 3, 0)
            };

            lblDisp = new CustomLabel
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)Application.Current.Resources["black"],
                FontFamily = (string)Application.Current.Resources["BaseFont"],
                FontSize = (double)Application.Current.Resources["fontM"]
            };
            lblDisp.SetValue(CustomLabel.PaddingProperty, new Thickness(5, 10, 5, 10));
            AutomationProperties.SetIsInAccessibleTree(lblDisp, true);
            layout.Children.Add(lblDisp);

            ListaRicette = new ListView(ListViewCachingStrategy.RetainElement)
            {
                HasUnevenRows = true,
                IsRefreshing = false,
                IsPullToRefreshEnabled = true,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 5, 5, 5),
                BackgroundColor = (Color)Application.Current.Resources["white"]
            };
            ListaRicette.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            ListaRicette.ItemTemplate = new DataTemplate(new VisitaItemTemplate { root = this }.LoadDataTemplate);
            AutomationProperties.SetIsInAccessibleTree(ListaRicette, true);
            AutomationProperties.SetName(ListaRicette, "Lista ricette");
            layout.Children.Add(ListaRicette);

            Content = layout;
        }
    }
}
