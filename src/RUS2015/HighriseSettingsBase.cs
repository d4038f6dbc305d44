/*
 * Connection settings shared by both datasources: the account base address and the API token.
 */
using System;
using BravaLor.Datasources.RUS2015;

namespace BravaLor.Datasources.Highrise.RUS2015
{
    public class HighriseSettingsBase
    {
        public string Uri { get; set; }
        public string Token { get; set; }
    }
}
