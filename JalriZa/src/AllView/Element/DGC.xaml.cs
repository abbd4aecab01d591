/*
 * Xamarin.Forms view that acts as its own binding context and exposes a document reference, a
 * certificate PDF command and a date string as bindable properties for its XAML. Setting the
 * document reference through its property also fills a label string from the reference's creation
 * date.
 */
using JalriZa.ViewModels.Commands;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView.Element
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DGC : ContentView
    {
        public DGC()
        {
            InitializeComponent();

            // Pointing BindingContext at the view itself makes bindings in its XAML resolve
            // against these properties instead of any context inherited from the parent.
            BindingContext = this;
        }

        public static readonly BindableProperty DocumentReferenceProperty = BindableProperty.Create(nameof(DocumentReference), typeof(Models.DocumentReference), typeof(DGC));
        public Models.DocumentReference DocumentReference
        {
            get
            {
                return (Models.DocumentReference)GetValue(DocumentReferenceProperty);
            }
            set
            {
                SetValue(DocumentReferenceProperty, value);
                // Runs only when this CLR setter is called; bindings that set the value through
                // the bindable property skip it and leave the label unchanged.
                DateAutomationPropertiesName = "Prodotto il " + value.Created.ToString("dd/MM/yyyy");
            }

        }

        public static readonly BindableProperty ScaricaPDFCertificatoCommandProperty = BindableProperty.Create(nameof(ScaricaPDFCertificatoCommand), typeof(ScaricaPDFCertificatoCommand), typeof(DGC));

        public ScaricaPDFCertificatoCommand ScaricaPDFCertificatoCommand
        {
            get
            {
                return (ScaricaPDFCertificatoCommand)GetValue(ScaricaPDFCertificatoCommandProperty);
            }
            set
            {
                SetValue(ScaricaPDFCertificatoCommandProperty, value);
            }
        }
        
         public static readonly BindableProperty DateToProperty = BindableProperty.Create(nameof(DateTo), typeof(string), typeof(DGC));

        public string DateTo
        {
            get
            {
                return (string)GetValue(DateToProperty);
            }
            set
            {
                SetValue(DateToProperty, value);
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification, filled only by the DocumentReference
        /// setter.
        /// </summary>
        public string DateAutomationPropertiesName { get; set; }
    }
}
