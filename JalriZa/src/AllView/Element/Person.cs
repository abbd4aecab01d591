/*
 * Person builds a display name from its two name parts, and PersonList is a List of Person with a
 * Heading that exposes itself through Persons.
 */
using System.Collections.Generic;

namespace JalriZa.AllView.Element
{
    public class Person
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }

        public string DisplayName
        {
            get
            {
                // Builds "Last, First"; a null part becomes empty, e.g. FirstName "Ada" and
                // LastName null give ", Ada".
                return LastName + ", " + FirstName;
            }
        }
    }

    public class PersonList : List<Person>
    {
        public string Heading { get; set; }
        public List<Person> Persons
        {
            // Returns the list itself, so changes made through Persons change this same
            // PersonList.
            get { return this; }
        }
    }
}
