/*
 * Reads one phone-number XML element, taking its location text as Label and its number text as
 * Number; each is empty when absent.
 */
using System.Xml.Linq;

namespace BravaLor.Datasources.Highrise.Entities
{
    public class PhoneNumber : Entity
    {
        public string Label { get; set; }
        public string Number { get; set; }

        public PhoneNumber(XContainer phonenumber)
        {
            Label = GetElementValue(phonenumber, "location");
            Number = GetElementValue(phonenumber, "number");
        }
    }
}
