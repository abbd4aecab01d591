/*
 * Pairs a Xamarin.Forms Frame with a Label in one model.
 */
using Xamarin.Forms;

namespace JalriZa.Models
{
    class ComunicazionLabelModel
    {
        public Frame Frame { get; set; }
        public Label Label { get; set; }
    }
}
