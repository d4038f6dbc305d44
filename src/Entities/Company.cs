/*
 * Builds a company record from one company XML element. The id and name become Identifier and
 * DisplayName, and Type is fixed. The popup link comes from the account base address, and each
 * nested phone-number element becomes a PhoneNumber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace BravaLor.Datasources.Highrise.Entities
{
    public class Company : Entity
    {
        public string Identifier { get; set; }
        public string DisplayName { get; set; }
        public string Type { get; set; }

        public IEnumerable<PhoneNumber> PhoneNumbers { get; set; }

        public string PopupUri { get; set; }

        public Company(XContainer company, string baseUri)
        {

            Identifier = GetElementValue(company, "id");
            DisplayName = GetElementValue(company, "name");
            Type = "Company";

            XContainer phonenumbers = company.Element("contact-data").Element("phone-numbers");

            var builder = new UriBuilder(baseUri);
            // Setting Path replaces any path in baseUri, so an Identifier of 42 gives the path
            // /companies/42 on the base host.
            builder.Path = "companies/" + Identifier;
            PopupUri = builder.Uri.AbsoluteUri;

            // This is a deferred query, so new PhoneNumber objects are built each time the
            // sequence is enumerated.
            PhoneNumbers = from n in phonenumbers.Descendants("phone-number") select new PhoneNumber(n);
        }
    }
}
