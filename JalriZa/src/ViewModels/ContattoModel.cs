/*
 * Holds one contact entry (title, value, placeholder) for binding, with three string flags
 * "true"/"false" that the constructor sets to "false" together when the contact is empty. The
 * constructor also picks SetKey, either "Telephone" or "Email", from the title text.
 */
using System;
using System.ComponentModel;

namespace JalriZa.ViewModels
{
    public class ContattoModel : INotifyPropertyChanged
    {
        private string title;
        /// <summary>
        /// The state flags are strings and are public fields as well as properties; all three start
        /// as "true".
        /// </summary>
        public string statetitle = "true";

        private string contact;
        public string statecontact = "true";

        public string stateimage = "true";

        private string setKey;

        private string placeholder;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }
        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                this.title = value;
            }
        }
        public string Contact
        {
            get
            {
                return this.contact;
            }
            set
            {
                if (this.contact != value)
                {
                    this.contact = value;
                    // Contact is the only property that raises PropertyChanged; the other setters
                    // change silently.
                    if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Contact"));
                }
            }
        }

        public string SetKey
        {
            get
            {
                return this.setKey;
            }
            set
            {
                this.setKey = value;
            }
        }

        public string StateTitle
        {
            get
            {
                return statetitle;
            }
            set
            {
                statetitle = value;
            }
        }

        public string StateContact
        {
            get
            {
                return statecontact;
            }
            set
            {
                statecontact = value;
            }
        }

        public string StateImage
        {
            get
            {
                return stateimage;
            }
            set
            {
                stateimage = value;
            }
        }

        public string Placeholder
        {
            get
            {
                return placeholder;
            }
            set
            {
                placeholder = value;
            }
        }

        public bool IsSet
        {
            get
            {
                // Null and empty both count as not set.
                return !string.IsNullOrEmpty(contact);
            }
        }

        public ContattoModel(int id, string title, string contact, string placeholder)
        {
            Id = id;
            this.title = title;
            this.contact = contact;
            this.placeholder = placeholder;

            // Only the exact empty string switches the flags off: a null contact leaves them
            // "true" even though IsSet is false.
            if (contact == "")
            {
                this.statetitle = "false";
                this.statecontact = "false";
                this.stateimage = "false";
            }

            // Matching is case-sensitive apart from the listed capitalized forms: "Numero di
            // telefono" yields "Telephone", while "NUMERO" matches none and yields "Email". A null
            // title throws here.
            if (title.Contains("numero") || title.Contains("number") || title.Contains("Numero") || title.Contains("Number"))
            {
                SetKey = "Telephone";
            }
            else
            {
                SetKey = "Email";
            }
        }
    }
}
