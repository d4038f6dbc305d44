/*
 * Settings type and row shape for the phone-record datasource; each row pairs one phone number
 * with its owning company or person.
 */
namespace BravaLor.Datasources.Highrise.RUS2015
{
    public class HighriseSimpleSettings : HighriseSettingsBase
    {
    }

    public class HighriseSimplePhoneRecord
    {
        public string Identifier { get; set; }

        public string DisplayName { get; set; }

        public string Type { get; set; }

        public string PopUpUri { get; set; }

        public string PhoneLabel { get; set; }

        public string PhoneNumber { get; set; }
    }
}
