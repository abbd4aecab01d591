/*
 * Shows a progress bar with two labels; each property reads and writes its named child control
 * directly, so the view keeps no state of its own.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityIndicatorView : ContentView
    {
        public ActivityIndicatorView()
        {
            // Creates progressBar, text and description, so it must run before any property is
            // used.
            InitializeComponent();
        }

        /// <summary>
        /// Passed straight to the ProgressBar, whose range is 0 to 1, so 0.25 shows a quarter
        /// filled.
        /// </summary>
        public double Progress
        {
            get
            {
                return progressBar.Progress;
            }
            set
            {
                progressBar.Progress = value;
            }
        }

        public string Text
        {
            get
            {
                return text.Text;
            }
            set
            {
                text.Text = value;
            }
        }

        public string Description
        {
            get
            {
                return description.Text;
            }
            set
            {
                description.Text = value;
            }
        }
    }
}
