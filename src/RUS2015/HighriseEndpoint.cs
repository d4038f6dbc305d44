/*
 * Pairs an endpoint name, used in settings and dispatch, with its requested XML resource path.
 */
using BravaLor.Datasources.RUS2015;

namespace BravaLor.Datasources.Highrise.RUS2015
{
    public class HighriseEndpoint
    {
        public string Name { get; set; }
        public string ApiRequest { get; set; }
    }
}
