/*
 * Builds a person record from one person XML element, shaped like Company so both can be flattened
 * into phone records. The display name combines the last and first names, and the phone numbers
 * and people/ popup link are derived as in Company.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace BravaLor.Datasources.Highrise.Entities
{
    public class Person : Entity
    {
        public string Identifier { get; set; }
        public string DisplayName { get; set; }
        public string Type { get; set; }
        public IEnumerable<PhoneNumber> PhoneNumbers { get; set; }

        public string PopupUri { get; set; }


        public Person(XContainer person, string baseUri)
        {
            Identifier = GetElementValue(person, "id");
            // With last-name A and first-name B the name is "A, B". With no first name it is just
            // A, and with only a first name it becomes ", B".
            DisplayName =  GetElementValue(person, "last-name");
            var firstname = GetElementValue(person, "first-name");
            if (!string.IsNullOrEmpty(firstname))
            {
                DisplayName += ", " + firstname;
            }
            Type = "Person";

            XContainer phonenumbers = person.Element("contact-data").Element("phone-numbers");

            var builder = new UriBuilder(baseUri);
            builder.Path = "people/" + Identifier;
            PopupUri = builder.Uri.AbsoluteUri;

            // As in Company, this is deferred and is enumerated again each time it is read.
            PhoneNumbers = from n in phonenumbers.Descendants("phone-number") select new PhoneNumber(n);
        }
    }
}
