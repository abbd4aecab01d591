/*
 * Loads certificate metadata for the current CF and exposes it to the certificates page. The
 * constructor starts LoadMetadata without awaiting it; that method reads the patient MPI from
 * Store, shows the app's loading overlay and awaits RetrieveMetadata. RetrieveMetadata asks
 * BackendManager for the vaccination certificate and the DGC list and caches fresh results
 * encrypted in Store. When the backend returns null, it falls back to the cached metadata and
 * keeps only certificates whose PDF is already on disk. Each DGC entry goes both into
 * DGCCertificateList and into the shared Certificati object, and Error is raised when neither kind
 * of certificate is available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using JalriZa.State;
using JalriZa.Models;
using Xamarin.Forms;
using Newtonsoft.Json;
using JalriZa.ViewModels.Commands;
using JalriZa.AllView;
using JalriZa.AllView.Element;

namespace JalriZa.ViewModels
{
    public class CertificatiVM : INotifyPropertyChanged
    {
        private List<DGCBindingObject> dgcCertificateList;
        private bool isBusy;
        private bool visible;
        private bool error;
        private bool refreshing;

        private DocumentReference metadatiCertificatoVaccinale = null;

        public ScaricaPDFCertificatoCommand ScaricaPDFCertificatoCommand { get; set; }
        public RefreshCommand RefreshCommand { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public List<DGCBindingObject> DGCCertificateList
        {
            get
            {
                return this.dgcCertificateList;
            }

            set
            {
                if (this.dgcCertificateList == value)
                    return;

                this.dgcCertificateList = value;
                OnPropertyChanged("DGCCertificateList");
            }
        }

        public string MPI { get; set; }


        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }

            set
            {
                if (this.isBusy == value)
                    return;

                this.isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public bool Visible
        {
            get
            {
                return this.visible;
            }

            set
            {
                if (this.visible == value)
                    return;

                this.visible = value;
                OnPropertyChanged("Visible");
            }
        }

        public bool Error
        {
            get
            {
                return this.error;
            }

            set
            {
                if (this.error == value)
                    return;

                this.error = value;
                OnPropertyChanged("Error");
            }
        }

        public bool Refreshing
        {
            get
            {
                return this.refreshing;
            }

            set
            {
                if (this.refreshing == value)
                    return;

                this.refreshing = value;
                OnPropertyChanged("Refreshing");
            }
        }

        public DocumentReference MetadatiCertificatoVaccinale
        {
            get
            {
                return this.metadatiCertificatoVaccinale;
            }

            set
            {
                if (this.metadatiCertificatoVaccinale == value)
                    return;

                this.metadatiCertificatoVaccinale = value;
                OnPropertyChanged("MetadatiCertificatoVaccinale");
            }
        }

        public Certificati Certificati { get; set; }

        /// <summary>
        /// Error and Refreshing are cleared before LoadMetadata starts; the constructor returns
        /// while the load is still running.
        /// </summary>
        public CertificatiVM(Certificati certificati)
        {
            Error = false;
            Refreshing = false;

            DGCCertificateList = new List<DGCBindingObject>();
            ScaricaPDFCertificatoCommand = new ScaricaPDFCertificatoCommand(this);
            RefreshCommand = new RefreshCommand(this);

            Certificati = certificati;

            LoadMetadata();
        }

        /// <summary>
        /// async void: callers cannot await it, and exceptions escaping it are not returned to
        /// them. Store.GetEncrypted throws when no patientMPI is stored for the current CF, and
        /// this happens before the overlay or IsBusy are touched.
        /// </summary>
        public async void LoadMetadata()
        {
            this.MPI = Store.GetEncrypted("patientMPI", AppState.CurrentCF);

            ((App)Application.Current).menuView.LoadingOverlay.IsVisible = true;
            IsBusy = true;
            Visible = false;

            await RetrieveMetadata();

            ((App)Application.Current).menuView.LoadingOverlay.IsVisible = false;

            // Busy and refreshing state are cleared once the retrieval finishes, whichever branch
            // it took.
            IsBusy = false;
            Refreshing = false;
        }

        public async Task RetrieveMetadata()
        {
            // Both flags start true and turn false only when neither the backend nor the cache
            // yields data, so Error below needs both kinds missing.
            bool certVaccinaleExist = true;
            bool certDGCExist = true;

            try
            {
                // Certificati is cleared first so the AppendDGC calls below rebuild it instead of
                // adding to the previous load.
                Certificati.ResetCertificati();

                // metadati certificato vaccinale
                MetadatiCertificatoVaccinale = await BackendManager.ITI67_GetCertificatoVaccinale(MPI, AppState.CurrentCF);
                if (MetadatiCertificatoVaccinale != null)
                {
                    Visible = true;
                    Store.SetEncrypted("certVaccinale", JsonConvert.SerializeObject(MetadatiCertificatoVaccinale), AppState.CurrentCF);
                }
                else
                {
                    // The backend returned null, so the cached metadata is restored. It is
                    // restored even when its PDF is missing, but only an existing file makes the
                    // section visible.
                    if (Store.ContainsKey("certVaccinale", AppState.CurrentCF))
                    {
                        MetadatiCertificatoVaccinale = JsonConvert.DeserializeObject<DocumentReference>(Store.GetEncrypted("certVaccinale", AppState.CurrentCF));

                        int fileId = ScaricaPDFCertificatoCommand.getFileId();

                        // The PDF is looked up under the folder number from getFileId; for
                        // example, fileId 7 gives "7/certificato_vaccinale.pdf".
                        var fileName = string.Format("{0}/certificato_vaccinale.pdf", fileId);
                        if (FileUtility.CheckFileExist(fileName, "application/pdf"))
                        {
                            Visible = true;
                        }
                        else
                        {
                            certVaccinaleExist = false;
                        }
                    }
                    else
                    {
                        certVaccinaleExist = false;
                    }
                }

                // metadati dei certificati DGC
                var metadatiCertificatiDGC = await BackendManager.ITI67_GetCertificatoDGC(MPI, AppState.CurrentCF);
                if (metadatiCertificatiDGC != null)
                {
                    // A non-null empty list changes nothing and leaves certDGCExist true; an empty
                    // DGC list with no vaccination data anywhere still leaves Error false.
                    if (metadatiCertificatiDGC.Count > 0)
                    {
                        Visible = true;

                        // A fresh list replaces the old one, so the setter raises the change for
                        // the view; the items are sorted newest Created first.
                        DGCCertificateList = new List<DGCBindingObject>();
                        var orderedList = metadatiCertificatiDGC.OrderByDescending(d => d.Created);

                        foreach (var metadatoDGC in orderedList)
                        {
                            DGCBindingObject dgcBindingObject = new DGCBindingObject();
                            dgcBindingObject.DocumentReference = metadatoDGC;
                            // Each entry gets its own download command bound to this view model.
                            dgcBindingObject.ScaricaPDFCertificatoCommand = new ScaricaPDFCertificatoCommand(this);

                            DGCCertificateList.Add(dgcBindingObject);
                            Certificati.AppendDGC(dgcBindingObject);
                        }

                        // The ordered sequence is serialized as a JSON array, the same shape the
                        // fallback branch reads back as IEnumerable<DocumentReference>.
                        Store.SetEncrypted("dgcListF", JsonConvert.SerializeObject(orderedList), AppState.CurrentCF);
                    }
                }
                else
                {
                    if (Store.ContainsKey("dgcListF", AppState.CurrentCF))
                    {
                        // Cached entries are added to the current DGCCertificateList instance, and
                        // only for certificates whose PDF is already on disk.
                        var metadatiCertificatiDGCFromStore = JsonConvert.DeserializeObject<IEnumerable<DocumentReference>>(Store.GetEncrypted("dgcListF", AppState.CurrentCF));

                        foreach (var metadatoDGC in metadatiCertificatiDGCFromStore)
                        {
                            int fileId = ScaricaPDFCertificatoCommand.getFileId();

                            // The name is rebuilt from the MD5 of Created.ToString(), so the same
                            // Created value always maps to the same file name.
                            var fileNameDGC = "dgc_green_pass_" +
                                              ScaricaPDFCertificatoCommand.CreateMD5(metadatoDGC.Created.ToString());

                            var fileName = string.Format("{0}/{1}.pdf", fileId, fileNameDGC);
                            if (FileUtility.CheckFileExist(fileName, "application/pdf"))
                            {
                                DGCBindingObject dgcBindingObject = new DGCBindingObject();
                                dgcBindingObject.DocumentReference = metadatoDGC;
                                dgcBindingObject.ScaricaPDFCertificatoCommand = new ScaricaPDFCertificatoCommand(this);

                                DGCCertificateList.Add(dgcBindingObject);
                                Certificati.AppendDGC(dgcBindingObject);
                            }
                        }
                    }
                    else
                    {
                        certDGCExist = false;
                    }
                }

                // Error is only ever set to true in this method, never back to false.
                if (!certDGCExist && !certVaccinaleExist)
                {
                    Error = true;
                }
            }
            catch
            {
                // Any exception from the backend, Store or JSON calls lands here and flags Error,
                // including a not-found from GetEncrypted. Whatever was loaded before the throw
                // stays in place.
                Error = true;
            }
        }
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
