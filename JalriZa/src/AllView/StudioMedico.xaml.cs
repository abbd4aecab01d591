/*
 * Builds the view for one medical office from a JSON token. It fills the phone, address and office
 * labels, and turns the "orari" array into a two-column grid of days and time slots. The
 * constructor creates the Italian TextInfo before SetOrario uses it, then attaches a tap gesture
 * that dials the shown number. SetOrario first merges entries per three-letter day into a
 * '|'-joined string, marking booking-only slots with '*'. It then splits those strings back into
 * labels and separators.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using Plugin.Messaging;
using JalriZa.Masterdetail;
using JalriZa.PCL;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StudioMedico : ContentView
    {
        private TextInfo myTI;

        public StudioMedico(JToken studio, int idx)
        {
            InitializeComponent();
            // Slashes are stripped so the label text can be passed straight to the dialer when
            // tapped.
            Telefono = studio["tel"].Value<string>().Replace("/", "");
            Indirizzo = HelpManager.CapitalizeFirst(studio["via"].Value<string>()) + ", "
                + HelpManager.CapitalizeFirst(studio["co"].Value<string>())
                + " (" + studio["pv"].Value<string>() + ")";
            Ambulatorio = "ambulatorio " + idx.ToString();
            // Must be set before SetOrario runs, because SetOrario title-cases the day names with
            // it.
            myTI = new CultureInfo("it-IT", false).TextInfo;
            JToken orari = studio["orari"];
            SetOrario(orari);
            AttachEvents();
        }

        private void AttachEvents()
        {
            var tapGesture = new TapGestureRecognizer();
            // The alert appears both when the dialer reports it cannot call and when dialing
            // throws.
            tapGesture.Tapped += (s, e) =>
            {
                try
                {
                    IPhoneCallTask dialer = CrossMessaging.Current.PhoneDialer;
                    if (dialer.CanMakePhoneCall)
                    {
                        // The sender is cast to CustomLabel because this gesture is attached only
                        // to the telefono label.
                        dialer.MakePhoneCall(((CustomLabel)s).Text, null);
                    }
                    else
                    {
                        HelpManager.ShowAlert("DialerError", "Info");
                    }
                }
                catch (Exception)
                {
                    HelpManager.ShowAlert("DialerError", "Info");
                }
            };
            GestureManager.AddGesture(telefono, tapGesture);
        }

        public void SetOrario(JToken orari)
        {
            var days = new List<HoursArray>();

            foreach (JToken entry in orari)
            {
                // Days are keyed by their first three characters, so entries sharing that prefix
                // merge into one grid row.
                string day = entry["gg"].Value<string>().Substring(0, 3);
                var hours = new HoursArray();
                hours.DayName = day;
                string from = "";
                // If reading the "pren" flag throws, the slot is left unmarked.
                try
                {
                    if (entry["pren"].ToString() == "S")
                    {
                        from = "*";
                    }
                }
                catch (Exception)
                {
                }

                // For example, "lun" 08:00-12:00 followed by "lun" with pren S 15:00-18:00 gives
                // Hours "08:00 - 12:00|*15:00 - 18:00".
                if (days.Where(x => x.DayName == day).Any())
                {
                    hours = days.Where(x => x.DayName == day).First();
                    from = "|" + from + entry["da"].Value<string>();
                }
                else
                {
                    days.Add(hours);
                    from += entry["da"].Value<string>();
                }

                string to = entry["a"].Value<string>();
                // Hours starts null, and string concatenation treats null as empty, so the first
                // slot gets no leading separator.
                hours.Hours = hours.Hours + from + " - " + to;
            }

            int row = 0;
            // The cast requires the "fontM" resource to hold a double.
            double fontSize = (double)((App)Application.Current).Resources["fontM"];

            foreach (HoursArray dayHours in days)
            {
                // One star-height row is added per day, in the order each day first appears in
                // orari.
                orariGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                string dayName = dayHours.DayName;
                var dayLayout = new StackLayout();
                dayLayout.Children.Add(new CustomLabel
                {
                    Text = myTI.ToTitleCase(dayName.ToLower()),
                    FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                    FontSize = fontSize,
                    TextColor = StaticVariables.BLACK,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                });

                var hoursLayout = new CustomWrapLayout
                {
                    RowSpacing = 0,
                    ColumnSpacing = 3,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // Splitting reverses the join built above: each piece is one slot, and a leading
                // '*' means booking only.
                string[] slots = dayHours.Hours.Split('|');
                foreach (string slot in slots)
                {
                    var slotLabel = new CustomLabel
                    {
                        Text = slot[0] == '*' ? slot.Substring(1, slot.Length - 1) : slot,
                        FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                        FontSize = fontSize,
                        TextColor = StaticVariables.BLACK,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    if (slot[0] == '*')
                    {
                        // The legend is turned on once any slot is booking-only and is not hidden
                        // again here.
                        soloAppuntamentoLeggend.IsVisible = true;
                        slotLabel.BackgroundColor = StaticVariables.DEFAULT;
                    }

                    var separator = new BoxView
                    {
                        BackgroundColor = StaticVariables.BLACK,
                        HeightRequest = fontSize + 4,
                        WidthRequest = 1
                    };

                    hoursLayout.Children.Add(slotLabel);
                    // Separators go only between slots; none is added after a piece equal to the
                    // last one.
                    if (slot != slots.Last())
                    {
                        hoursLayout.Children.Add(separator);
                    }
                }

                // The day name goes in column 0 and its slots in column 1 of the same row.
                orariGrid.Children.Add(dayLayout, 0, 1, row, row + 1);
                orariGrid.Children.Add(hoursLayout, 1, 2, row, row + 1);
                row++;
            }
        }

        /// <summary>
        /// These properties read and write the XAML labels directly and keep no state of their own.
        /// </summary>
        public string Telefono
        {
            get { return telefono.Text; }
            set { telefono.Text = value; }
        }

        public string Indirizzo
        {
            get { return indirizzo.Text; }
            set { indirizzo.Text = value; }
        }

        public string Ambulatorio
        {
            get { return ambulatorio.Text; }
            set { ambulatorio.Text = value; }
        }

        /// <summary>
        /// Accumulates one day's slots while orari is read, before they are turned into labels.
        /// </summary>
        private class HoursArray
        {
            public string DayName { get; set; }
            public string Hours { get; set; }
        }
    }
}
