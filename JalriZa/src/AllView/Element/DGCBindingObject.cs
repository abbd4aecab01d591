/*
 * Holds a DocumentReference together with a ScaricaPDFCertificatoCommand so that one object can be
 * bound to a view.
 */
using JalriZa.Models;
using JalriZa.ViewModels.Commands;

namespace JalriZa.AllView.Element
{
    public class DGCBindingObject
    {
        public DocumentReference DocumentReference { get; set; }

        public ScaricaPDFCertificatoCommand ScaricaPDFCertificatoCommand { get; set; }
    }
}
