/*
 * Holds three consent flags as a bindable model and saves them as one encrypted JSON entry per cf.
 * C1 gates the other two, because clearing it also clears C2 and C3. SaveTostore and LoadFromstore
 * move the flags between this object and Store under the "consensi" key. ValueInStore reads the
 * same stored JSON without touching the properties.
 */
using System.ComponentModel;
using Newtonsoft.Json.Linq;

namespace JalriZa.Models
{
    public class Consensi : INotifyPropertyChanged
    {

        private bool _c1;
        private bool _c2;
        private bool _c3;


        public event PropertyChangedEventHandler PropertyChanged;


        public bool C1
        {
            set
            {
                _c1 = value;
                // Setting C1 to false goes through the C2 and C3 setters, so their events fire
                // before C1's own. Setting it to true leaves C2 and C3 as they were.
                if (value == false)
                {
                    C2 = false;
                    C3 = false;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("C1"));
            }
            get
            {
                return _c1;
            }
        }

        public bool C2
        {
            set
            {
                _c2 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("C2"));
            }
            get
            {
                return _c2;
            }
        }

        public bool C3
        {
            set
            {
                _c3 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("C3"));
            }
            get
            {
                return _c3;
            }
        }

        public bool ContainedInStore { get; set; }

        public bool BackendIsWorking { get; set; }

        public void SaveTostore(string cf)
        {
            var jo = new JObject();
            jo["c1"] = C1;
            jo["c2"] = C2;
            jo["c3"] = C3;

            // The stored text is a JSON object with boolean keys "c1", "c2" and "c3", encrypted
            // under cf.
            Store.SetEncrypted("consensi", jo.ToString(), cf);
        }

        public void LoadFromstore(string cf)
        {
            // When nothing is stored for cf, only ContainedInStore changes and the flags keep
            // their current values.
            if (!Store.ContainsKey("consensi", cf))
            {
                ContainedInStore = false;
                return;
            }
            ContainedInStore = true;
            var jo = JObject.Parse(Store.GetEncrypted("consensi", cf));
            // C1 is assigned first so that its cascade cannot wipe the stored C2 and C3, which are
            // assigned after it.
            C1 = jo["c1"].Value<bool>();
            C2 = jo["c2"].Value<bool>();
            C3 = jo["c3"].Value<bool>();

        }

        /// <summary>
        /// Returns the parsed stored JSON, or null when cf has no entry; the flags are left
        /// untouched.
        /// </summary>
        public JObject ValueInStore(string cf)
        {
            if (!Store.ContainsKey("consensi", cf))
            {
                return null;
            }
            return JObject.Parse(Store.GetEncrypted("consensi", cf));
        }

    }
}
