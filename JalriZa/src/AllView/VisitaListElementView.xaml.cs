/*
 * Fills a list element view from a Visita, showing its lowercased description and, only when above
 * one, its prescribed quantity.
 */
using System;
using JalriZa.BusinessObjects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitaListElementView : ContentView
    {
        public VisitaListElementView(Visita visita)
        {
            InitializeComponent();
            visitaDesc.Text = visita.Descrizione?.ToLower() ?? "";
            // For example, 3 gives "quantità: 3", while 1 or less leaves the label blank.
            quantita.Text = visita.QuantitaPrescritta > 1 ? "quantità: " + visita.QuantitaPrescritta.ToString() : "";
        }
    }
}
