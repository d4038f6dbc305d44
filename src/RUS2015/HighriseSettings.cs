/*
 * Settings for the single-endpoint datasource, adding the name of the endpoint to read.
 */
namespace BravaLor.Datasources.Highrise.RUS2015
{
    public class HighriseSettings : HighriseSettingsBase
    {
        public string Endpoint { get; set; }
    }
}
