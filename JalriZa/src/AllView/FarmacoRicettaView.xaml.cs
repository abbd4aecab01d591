/*
 * Shows one prescribed drug in a Xamarin.Forms view. The constructor picks an uppercased title
 * from the drug's equivalence-group and AIC fields, chosen by its non-substitutability code, and
 * shows or hides the doctor's notes. OpenFarmacoDetail builds a detail panel with
 * GetDettagliFarmaco, made of AddDettaglio blocks and black separators, and opens it in the app's
 * menuView popup. The drug and the AIFA note are kept in fields at construction and read again
 * each time the panel is built.
 */
using System;
using System.Collections.Generic;
using JalriZa.BusinessObjects;
using JalriZa.Masterdetail;
using JalriZa.PCL;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FarmacoRicettaView : ContentView
    {
        Farmaco farmaco;
        string notaAIFA = "";
        /// <summary>
        /// Filled once per instance; OpenFarmacoDetail takes the popup title from its
        /// "DettagliFarmacista" entry.
        /// </summary>
        Dictionary<string, string> headers = HelpManager.GetHeaderDict();

        public FarmacoRicettaView(Farmaco f, string _notaAIFA)
        {
            // Must run before the GruppoEquivalenza setter and the note labels are used, since
            // they are XAML-named controls.
            InitializeComponent();
            farmaco = f;
            notaAIFA = _notaAIFA;
            // Null codes become "" so the branch tests only compare against "". noticeLv is left
            // as is; a null value just fails every == test.
            string gruppoEquiv =  farmaco.CodiceGruppoDiEquivalenza ?? "";
            string AIC = farmaco.AIC ?? "";
            string noticeLv = farmaco.CodiceNonSostituibilita;

            //Gruppo Equivalenza non vuoto, AIC vuoto 
            if(gruppoEquiv != "" && AIC == "")
            {
           
                // Example: group "X1" with no AIC gives the group description, or "X1" if there is
                // none.
                GruppoEquivalenza = farmaco.DescrizioneGruppoDiEquivalenza ?? farmaco.CodiceGruppoDiEquivalenza;

            //Gruppo Equivalenza vuoto, AIC valorizzato, noticelevel = 4
            }else if (gruppoEquiv == "" && AIC != "" && noticeLv == "4"){
                // Example: AIC "123", no group and code "4" gives the AIC description, or "123".
                GruppoEquivalenza = farmaco.DescrizioneAIC ?? farmaco.AIC;

            }else if(gruppoEquiv != "" && AIC != "" && (noticeLv == "1" || noticeLv == "2" || noticeLv == "3")){
                // With both codes set and code 1 to 3, a missing AIC description falls back to the
                // group code, not to the AIC.
                GruppoEquivalenza = farmaco.DescrizioneAIC ?? farmaco.CodiceGruppoDiEquivalenza;

            }else{
                // Covers the rest, such as both codes set with code "4". If both group values are
                // null, the setter ignores null and nomeFarmaco keeps its XAML text.
                GruppoEquivalenza = farmaco.DescrizioneGruppoDiEquivalenza ?? farmaco.CodiceGruppoDiEquivalenza;
            }

            // Empty or null notes hide both the note label and its title.
            if (!string.IsNullOrEmpty(farmaco.NoteDelMedico))
                lblNoteMedico.Text = HelpManager.CapitalizeFirst(farmaco.NoteDelMedico);
            else
                lblNoteMedico.IsVisible = lblNoteMedicoTitle.IsVisible = false;
        }

        async void OpenFarmacoDetail(object sender, EventArgs e)
        {
            // The effect is awaited before the popup opens. Being async void, exceptions here are
            // not returned to the caller.
            await HelpManager.playEffect(true);
            ((App)Application.Current).menuView.PopUpSingle(GetDettagliFarmaco(), null,
                                                     null,
                                                     headers["DettagliFarmacista"],
                                                     "Ok", false, false, false,null,false,false,true);
        }

        public string GruppoEquivalenza
        {
            // Returns the label text, so the value read back is the uppercased one.
            get{ return nomeFarmaco.Text;}
            set{ if (value != null) nomeFarmaco.Text = value.ToUpper(); }
        }

        /// <summary>
        /// Each row hides itself when its value is empty. Each separator uses the same test as the
        /// row after it, so a line shows only above a visible row; the first row has none.
        /// </summary>
        ContentView GetDettagliFarmaco()
        {
            ContentView vue = new ContentView();
            vue.Content =
                new StackLayout
                {
                    Margin = new Thickness(10, 10, 10, 20),
                    Children =
                    {
                        AddDettaglio(farmaco.DescrizioneGruppoDiEquivalenza ??
                                         farmaco.CodiceGruppoDiEquivalenza,
                                         "Gruppo equivalenza"),
                        new BoxView
                        {
                            BackgroundColor = StaticVariables.BLACK,
                            HeightRequest = 2,IsVisible = !string.IsNullOrEmpty(farmaco.DescrizioneAIC??farmaco.AIC)
                        },//Line separator gruppo equivalenza
                        AddDettaglio(farmaco.DescrizioneAIC ?? farmaco.AIC, "AIC"),
                        new BoxView
                        {
                            BackgroundColor = StaticVariables.BLACK,
                            HeightRequest = 2,IsVisible = !string.IsNullOrEmpty(farmaco.CodiceNonSostituibilita)
                        },//Line separator Codes
                        AddDettaglio(farmaco.CodiceNonSostituibilita, "Codice di non sostituibilità"),

                        new BoxView
                        {
                            BackgroundColor = StaticVariables.BLACK,
                            HeightRequest = 2, IsVisible = !string.IsNullOrEmpty(farmaco.Quantita.ToString())
                        },//Line separator codice non sostuituibilita
                        AddDettaglio(farmaco.Quantita.ToString(), farmaco.Quantita == 1 ? "Confezione" : "Confezioni"),
                        
                        new BoxView
                        {
                            BackgroundColor = StaticVariables.BLACK,
                            HeightRequest = 2,
                            IsVisible = !string.IsNullOrEmpty(notaAIFA)
                        },
                        AddDettaglio(notaAIFA, "Nota AIFA")
                    }
                };
            // Makes the panel's layout part of the accessibility tree.
            AutomationProperties.SetIsInAccessibleTree(vue.Content, true);
            return vue;
        }

        /// <summary>
        /// The first argument is the value, shown bold on top; the second is the caption shown
        /// below it. For example, Quantita 3 gives "3" over "Confezioni". The block is hidden when
        /// the value is null or empty.
        /// </summary>
        StackLayout AddDettaglio(string titolo, string descrizione)
        {
            bool isVisible = !string.IsNullOrEmpty(titolo);

            return new StackLayout
            {
                Spacing = 0,
                IsVisible = isVisible,
                Children =
                {
                    new CustomLabel
                    {
                        Text = titolo,
                        FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                        FontSize = (double) Application.Current.Resources["fontM"],
                        TextColor = StaticVariables.BLACK,
                        FontAttributes = FontAttributes.Bold
                    },
                    new CustomLabel
                    {
                        Text = descrizione,
                        FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                        FontSize = (double) Application.Current.Resources["fontM"],
                        TextColor = StaticVariables.BLACK
                    }
                }
            };
        }
    }
}
