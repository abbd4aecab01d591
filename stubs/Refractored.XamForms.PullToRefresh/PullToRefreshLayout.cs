// Stand-in for Refractored.XamForms.PullToRefresh (not served here): a ContentView whose pull,
// driven by the device stand-in through Pull(), runs RefreshCommand.
using System.Windows.Input;
using Xamarin.Forms;

namespace Refractored.XamForms.PullToRefresh
{
    public class PullToRefreshLayout : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty =
            BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(PullToRefreshLayout), false, BindingMode.TwoWay);

        public static readonly BindableProperty RefreshCommandProperty =
            BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(PullToRefreshLayout));

        public static readonly BindableProperty RefreshColorProperty =
            BindableProperty.Create(nameof(RefreshColor), typeof(Color), typeof(PullToRefreshLayout), Color.Default);

        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }

        public ICommand RefreshCommand
        {
            get => (ICommand)GetValue(RefreshCommandProperty);
            set => SetValue(RefreshCommandProperty, value);
        }

        public Color RefreshColor
        {
            get => (Color)GetValue(RefreshColorProperty);
            set => SetValue(RefreshColorProperty, value);
        }

        /// <summary>The user's pull: shows the spinner and runs the command when it can.</summary>
        public void Pull()
        {
            if (RefreshCommand == null || !RefreshCommand.CanExecute(null)) return;
            IsRefreshing = true;
            RefreshCommand.Execute(null);
        }
    }
}
