/*
 * Identifies one stored document: its entry and repository ids, format coding, creation time and a
 * type code that ScaricaPDFCertificatoCommand switches on.
 */
using JalriZa.State;
using System;
using Xamarin.Forms;

namespace JalriZa.Models
{
    public class DocumentReference{
        public string DocumentEntryUniqueId {get;set;}
        public string RepositoryUniqueId { get; set; }
        public Coding FormatCode { get; set; }
        public DateTime Created { get; set; }
        public string TypeCode { get; set; }
    }
}
