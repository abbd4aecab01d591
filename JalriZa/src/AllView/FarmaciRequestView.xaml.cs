using Plugin.CurrentActivity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Messaging;
using Refractored.XamForms.PullToRefresh;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using JalriZa.BusinessObjects;
using JalriZa.Masterdetail;
using JalriZa.Models;
using JalriZa.PCL;
using JalriZa.State;
using JalriZa.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalriZa.Droid;
#if __ANDROID__
    using Android.Content;
    using Android.Content.PM;
#else
#endif

namespace JalriZa.AllView
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FarmaciRequestView : ContentView, IConfigurationSerializer
    {
        private ObservableCollection<FarmacoItemModel> listaFarmaci;
        public ObservableCollection<FarmacoItemModel> ListaFarmaci
		{
			get
            {
				return listaFarmaci;
			}
			set
            {
				listaFarmaci = value;
			}
		}
        private string nome;
        private string cognome;
        private string tutoreNomeCognome;
        private string tutoreCF;
        private Persona medico = new Persona();
        private JObject medData;
        private bool isFromLsitItem;
        private bool _selezioneCanale;
        Dictionary<string, string> helps = HelpManager.GetHelpDict();

        public FarmaciRequestView()
        {
            this.InitializeComponent();
            Dictionary<string, string> titles = HelpManager.GetHeaderDict();
            (App.Current as App).menuView.infoPopUp = "RichiestaFarmaci";
            (App.Current as App).menuView.MenuHeader.Text = titles["IMieiFarmaci"];
            AppState.MenuManager.Level = MenuLevel.Primo;
            this.Initialization = this.InitializeAsync();
            Attachevents();
        }

        public Task Initialization { get; private set; }

        async Task InitializeAsync()
        {

            (App.Current as App).menuView.LoadingOverlay.IsVisible = true;
            await Task.Run(() =>
            {
                GetDatiInvio();
            });
            await Refresh();                        
            (App.Current as App).menuView.LoadingOverlay.IsVisible = false;
        }

        public void ClosePanel()
        {
            FarmaciList.IsEnabled = true;
            richiestaLayout.IsVisible = true;
            selezionaInvio.IsVisible = false;
            _selezioneCanale = false;
        }
        
        private void Attachevents()
        {
            var btnCloseGesture = new TapGestureRecognizer();
            btnCloseGesture.Tapped += async (s, e) =>
            {
                await HelpManager.playEffect();

                ClosePanel();
            };
            GestureManager.AddGesture(btnCloseRequest, btnCloseGesture);

            this.richiestaPrescrizioneButton.Clicked += async (sender, ea) =>
            {
                await HelpManager.playEffect(true);

                this.FarmaciList.IsEnabled = false;
                this.richiestaLayout.IsVisible = false;
                this.selezionaInvio.IsVisible = true;

                _selezioneCanale = true;
            };

            var ambulatorioGesture = new TapGestureRecognizer();
            ambulatorioGesture.Tapped += async(s, e) =>
            {
                var v = s as View;
                RequestTapped(0, v);
            };
            GestureManager.AddGesture(ambulatorio, ambulatorioGesture);

            var cellGesture = new TapGestureRecognizer();
            cellGesture.Tapped += async(s, e) =>
            {
                var v = s as View;
                RequestTapped(1, v);
            };
            GestureManager.AddGesture(cellulare, cellGesture);

            var emailGesture = new TapGestureRecognizer();
            emailGesture.Tapped += async(s, e) =>
            {
                var v = s as View;
                RequestTapped(3, v);
            };
            GestureManager.AddGesture(email, emailGesture);

            var smsGesture = new TapGestureRecognizer();
            smsGesture.Tapped += async(s, e) =>
            {
                var v = s as View;
                RequestTapped(2, v);
            };
            GestureManager.AddGesture(sms, smsGesture);

            var waGesture = new TapGestureRecognizer();
            waGesture.Tapped += async(s, e) =>
            {
                var v = s as View;
                RequestTapped(4, v);
            };
            GestureManager.AddGesture(whatsapp, waGesture);
        }

        public void SetRefreshStatuTo(bool status)
        {
            FarmaciList.IsRefreshing = status;
        }

        public async Task Refresh()
        {
            SetRefreshStatuTo(true);
            string cf = AppState.CurrentCF;
            if (Store.ContainsKey("FirstDownload", cf))
            {
              update.IsVisible = false;
              messageLayout.IsVisible = true;
            }
            List<Farmaco> ls = BackendManager.GetFarmaciErogati(AppState.CurrentCF);
            ObservableCollection<FarmacoItemModel> coll = ListaFarmaci;
            ListaFarmaci = new ObservableCollection<FarmacoItemModel>();
            try
            {
                for (int i = 0; i < ls.Count(); i++)
                {
                    DateTime d;
                    if (!DateTime.TryParseExact(ls[i].DataUltimoAcquisto, "dd MM yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                    {
                        ls[i].DataUltimoAcquisto = "01 01 2021";
                    }
                }
            }
            catch (Exception)
            {
            }
            List<FarmacoItemModel> selected = new List<FarmacoItemModel>();
            if (!(coll is null)) selected = coll.Where((x) => x.Selezionato).ToList();
            foreach (Farmaco farmaco in  ls.OrderByDescending(x => DateTime.ParseExact(x.DataUltimoAcquisto, "dd MM yyyy", CultureInfo.InvariantCulture)))
            {
                
                if(((!listaFarmaci.Contains(farmaco, new FarmacoComparer()) 
                    || (listaFarmaci.Where(x => x.AIC == farmaco.AIC).FirstOrDefault().DataUltimoAcquisto.Equals("prescritto")))
                    )
                    
                )
                {
                    var tmpFarmaco = new FarmacoItemModel(farmaco, selected.Exists(x => x.AIC == farmaco.AIC));

                    ListaFarmaci.Add(tmpFarmaco);
                }
            }

            FarmaciList.ItemSelected += (sender, e) => {
                ((ListView)sender).SelectedItem = null;
            };

            FarmaciList.ItemsSource = ListaFarmaci.OrderByDescending((x) => { return DateTime.ParseExact(x.DataUltimoAcquisto, "dd/MM/yyyy", CultureInfo.InvariantCulture); });

            this.BindingContext = new FarmaciViewModel(this);
            if(ls.Count > 0)
            {
                lblMessage.Text = $"Seleziona dalla lista dei {(AppState.IsUtentePrincipale ? "t" : "s")}uoi farmaci quelli per cui desideri richiedere una ricetta.";    
            }
            else{
                lblMessage.Text = $"Non ci sono farmaci per i quali richiedere una ricetta. La prossima ricetta che spenderai in farmacia comincerà a popolare questa sezione.";    
            }

            SetRefreshStatuTo(false);
            richiestaPrescrizioneButton.IsEnabled = selected.Count > 0;      
        }

        private async void RequestTapped(int id, View v= null)
        {
            List<string> nums;
   
            if (!medData.ContainsKey("TelefonoAmbulatorio"))
            {
                nums = new List<string>() { "" };
            }
            else
            {
                nums = medData["TelefonoAmbulatorio"].ToList().Select(s => s.ToString()).ToList();
            }

            string tel = Store.GetEncrypted("medicoTelefono", AppState.CurrentCF);
            if (!string.IsNullOrEmpty(tel))
            {
                nums.AddRange(tel.Split(' ').ToList());
            }
            nums.RemoveAll(string.IsNullOrEmpty);

            if (id == 0)
            {
                if (nums.Count > 1)
                {
                    var r = await HelpManager.RunCommand(ActionSheetAction.ACTION_SHEET, nums);
                    if (r is ActionSheetChoice)
                    {
                        ActionSheetChoice choice = (ActionSheetChoice)r;
                        string s = choice.Choice;
                        if (!string.IsNullOrEmpty(s))
                        {
                            Invio(id, s);
                        }
                        else
                        {
                            RequestTapped(id, v);
                            return;
                        }
                    }
                }
                else if (nums.Count == 1)
                {
                    string s = nums.First();
                    if (!string.IsNullOrEmpty(medico.Telefono) && (!AppState.IsUtentePrincipale ? !string.IsNullOrEmpty(AppState.LoginCF) && AppState.CurrentCF.Equals(AppState.LoginCF) : true))
                    {
                        Invio(id, medico.Telefono);
                    } else if(MedicoView.IsValidTel(s))
                    {
                        Invio(id, s);
                    } else
                    {
                        (App.Current as App).menuView.PopUpSingle(HelpManager.GetContentViewFromKey(helps["TelefonoSbagliato"]), null, null, "Attenzione", "Ok", false, true, false, null, false, false, true);
                    }
                }
                else
                {
                    InvioTapped(id, v);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(id == 1 || id == 2 ? medico.Cellulare : medico.Email))
                {
                    Invio(id);
                }
                else
                {
                    InvioTapped(id, v);
                }
            }
        }

        private async void Invio(int id, string tel = "")
        {
            (App.Current as App).menuView.PopUpSingle(GetPopUpView(), () =>
            {
                SendRichiestaPrescrizione(id, tel);
                return false;
            }, null, "Attenzione", "Ok", false, true, false, null, false, false, true);
        }
        private ContentView GetPopUpView()
        {
            return new ContentView
            {
                Content = new CustomLabel
                {
                    Text = helps["AlertInvioRichiesta"],
                    FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                    FontSize = (double)App.Current.Resources["fontM"],
                    TextColor = StaticVariables.BLACK,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(10, 10, 10, 20),
                }
            };
        }

        private async void SalvaContatto(string name, int id)
        {
            string value = Singleton.GetValue();
            if (name.Equals("e-mail"))
            {
                if (!string.IsNullOrEmpty(value) && MedicoView.IsValidEmail(value))
                {
                    medico.Email = value;
                    RequestTapped(id);
                }
                else
                {
                    (App.Current as App).menuView.PopUpSingle(HelpManager.GetContentViewFromKey(helps["MailSbagliata"]), () =>
                    {
                        RequestTapped(id);
                        return false;
                    }, null, "Attenzione", "Ok", false, true, false, null, false, false, true);
                    return;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(value) && MedicoView.IsValidTel(value))
                {
                    medico.Cellulare = value.Replace(" ", "");
                    RequestTapped(id);
                }
                else
                {
                    (App.Current as App).menuView.PopUpSingle(HelpManager.GetContentViewFromKey(helps["TelefonoSbagliato"]), () =>
                    {
                        RequestTapped(id);
                        return false;
                    }, null, "Attenzione", "Ok", false, true, false, null, false, false, true);
                    return;
                }
            }
            Store.SetEncrypted("medicoContatti", JsonConvert.SerializeObject(medico), AppState.LoginCF +
                Store.GetEncrypted("medicoCRM", AppState.CurrentCF));
        }

        private ContentView GetAddContattoContent(string text)
        {
            Keyboard kb;
            string content = "";
            if (text.Equals("e-mail"))
            {
                kb = Keyboard.Email;
                content = "l'indirizzo mail";
            }
            else
            {
                kb = Keyboard.Telephone;
                content = "il numero di cellulare";
            }
            var entry = new CustomEntry
            {
                Margin = new Thickness(0, 0, 0, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderSize = 6,
                BorderColor = StaticVariables.PRIMARY,
                Keyboard = kb,
                Placeholder = "digita qui " + content,
                Padding = new Thickness(30, 25, 10, 25),
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                FontSize = (double)App.Current.Resources["fontM"],
                TextColor = StaticVariables.BLACK,
            };
            (App.Current as App).menuView.isBtn1Enabled = false;
            entry.Unfocused += (sender, e) =>
            {
                Singleton.SetValue(((CustomEntry)sender).Text);
            };
            entry.TextChanged += (s, e) =>
            {
                var btn1 = (App.Current as App).menuView.btn1Reference;
                if (entry.Text.Length == 0)
                {
                    btn1.IsEnabled = false;
                    return;
                }
                btn1.IsEnabled = true;
            };
            return new ContentView
            {
                Content = new StackLayout
                {
                    Margin = new Thickness(10, 10, 10, 20),
                    Children =
                    {
                        new CustomLabel
                        {
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            Text = string.Format(helps["AlertAggiuntaContatto"], content, (AppState.IsUtentePrincipale ? "t" : "s")),
                            FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                            FontSize = (double)App.Current.Resources["fontM"],
                            TextColor = StaticVariables.BLACK,
                        },
                        entry
                    },
                }
            };
        }

        private void SendRichiestaPrescrizione(int modoId, string tel = "")
        {
            bool isRatingReqest = true;
            string txt = "";
            string prodTmpl = "\n• {0} - {1}";
            string doc = "Dottore";
            try
            {
                doc = "Dott. " + medico.Cognome + " " + medico.Nome;
            }catch(Exception ex)
            { }
            foreach (var item in listaFarmaci.Where(x => x.Selezionato))
            {
                txt += string.Format(prodTmpl, item.CodiceCalcolato, item.DescrizioneCalcolata);
            }
            string mailSubject = string.Format("Richiesta rinnovo farmaco – {0} {1}", nome, cognome);
            string mailBody = "";
            if (AppState.IsUtentePrincipale)
            {
            mailBody = $"\r\nBuongiorno " +
                $"{doc}, cortesemente avrei bisogno della ricetta per i seguenti farmaci: \r\n" +
                $"\r\n" +
                $"{txt}" +
                $"\r\n\r\n" +
                $"Grazie\r\n" +
                $"{nome} {cognome}" +
                $"\r\n" +
                $"({AppState.CurrentCF})";
            }
            else
            {
                if(tutoreNomeCognome != null)
                {
                    mailBody = $"\r\nBuongiorno " +
                        $"{doc}, cortesemente avrei bisogno della ricetta per i seguenti farmaci: \r\n" +
                        $"\r\n" +
                        $"{txt}" +
                        $"\r\n\r\n" +
                        $"Grazie\r\n" +
                        $"{tutoreNomeCognome} per conto di {nome} {cognome}" +
                        $"\r\n" +
                        $"({AppState.CurrentCF})";
                }
                else
                {
                    mailBody = $"\r\nBuongiorno " +
                        $"{doc}, cortesemente avrei bisogno della ricetta per i seguenti farmaci: \r\n" +
                        $"\r\n" +
                        $"{txt}" +
                        $"\r\n\r\n" +
                        $"Grazie\r\n" +
                        $"Utente tutore (CF {tutoreCF}) per conto di {nome} {cognome}" +
                        $"\r\n" +
                        $"({AppState.CurrentCF})";
                }

            }
            CrossMessaging.Current.Settings().Email.UseStrictMode = true;
            switch (modoId)
            {
                case 0:
                    IPhoneCallTask phoneDialer0 = CrossMessaging.Current.PhoneDialer;
                    try
                    {
                        if (phoneDialer0.CanMakePhoneCall && !string.IsNullOrEmpty(tel))
                        {
                            phoneDialer0.MakePhoneCall(tel);
                            isRatingReqest = false;
                        }
                        else if (phoneDialer0.CanMakePhoneCall) {
                            phoneDialer0.MakePhoneCall(medico.Telefono);
                            isRatingReqest = false;
                        }
                        else
                        {
                            HelpManager.ShowAlert("DialerError", "Info");
                        }
                    }
                    catch(Exception ex)
                    {
                        HelpManager.ShowAlert("DialerError", "Info"); 
                    }
                    break;
                case 1:
                    var phoneDialer1 = CrossMessaging.Current.PhoneDialer;
                    try
                    {
                        if (phoneDialer1.CanMakePhoneCall)
                        {
                            phoneDialer1.MakePhoneCall(medico.Cellulare);
                            isRatingReqest = false;
                        }
                        else
                        {
                            HelpManager.ShowAlert("DialerError", "Info");
                        }
                    }
                    catch(Exception ex)
                    {
                        HelpManager.ShowAlert("DialerError", "Info"); 
                    }
                    break;

                case 2:
                    var messenger2 = CrossMessaging.Current.SmsMessenger;
                    if (messenger2.CanSendSms)
                        messenger2.SendSms(medico.Cellulare, mailBody);
                    else
                        HelpManager.ShowAlert("DialerError", "Info");
                    break;

                case 3:
                    var email = CrossMessaging.Current.EmailMessenger;
                    if (email.CanSendEmail)
                        email.SendEmail(medico.Email, mailSubject, mailBody);
                    else
                        HelpManager.ShowAlert("MailError", "Info");
                    break;

                case 4:
                    try
                    {
                        // Check if Whatsapp exists
                        Xamarin.Forms.Forms.Context.PackageManager.GetPackageInfo("com.whatsapp", PackageInfoFlags.MetaData);

                        Intent sendIntent = new Intent(Intent.ActionSend);
                        sendIntent.SetPackage("com.whatsapp");
                        sendIntent.SetType("text/plain");
                        sendIntent.PutExtra(Intent.ExtraText, mailBody);
                        MainActivity.instance.StartActivity(Intent.CreateChooser(sendIntent, "Invia messaggio"));
                    }
                    catch (PackageManager.NameNotFoundException ex)
                    {
                        HelpManager.ShowAlert("WhatsappError", "Info");
                        return;
                    }
                    break;
            }

            (App.Current as App).isFromRequest = true;
            (App.Current as App).isRatingReqest = isRatingReqest;
        }
    }
}
