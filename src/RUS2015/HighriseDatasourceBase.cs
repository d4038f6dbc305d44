/*
 * Pages through a Highrise XML endpoint and hands out the parsed Company or Person objects in
 * portions sized by the caller. InitializeHighrise must run first to reset the offset, buffer and
 * end flags. ReadNextDataFromHighrise then downloads pages with token authentication into a buffer
 * until it can fill the portion or the endpoint is exhausted, reporting the offset as progress.
 * Subclasses read FinishedReadingEndpoint to learn when the last entities have been returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BravaLor.Datasources.RUS2015;
using BravaLor.Datasources.RUS2015.Support;
using BravaLor.Datasources.RUS2015.Exceptions;
using BravaLor.Datasources.Highrise.Entities;
using Newtonsoft.Json;
using System.Xml;
using System.Xml.Linq;
using System.Net;

namespace BravaLor.Datasources.Highrise.RUS2015
{
    public abstract class HighriseDatasourceBase : DatasourceBase
    {
        #region declarations

        private HighriseSettingsBase _settings;

        private HighriseEndpoint _endpoint;
        /// <summary>
        /// Holds entities downloaded but not yet returned; the head of the list is handed out
        /// first.
        /// </summary>
        private List<object> _unprocessedData;
        /// <summary>
        /// Number of entities downloaded so far, sent as the n query parameter of the next request.
        /// </summary>
        private int _offset;
        /// <summary>
        /// Set once a page comes back short; no further requests follow.
        /// </summary>
        private bool _finishedDownloading;
        /// <summary>
        /// Set only when the buffer has been emptied after downloading finished.
        /// </summary>
        private bool _finishedReadingEndpoint;
        /// <summary>
        /// A page with fewer entities than this is taken as the last one.
        /// </summary>
        private const int constLimit = 25;

        #endregion
        #region functions and procedures for IDatasource

        #region endpoints

        private List<HighriseEndpoint> _endpoints;

        /// <summary>
        /// These names must match the cases in ReadNextDataFromHighrise; any other name downloads
        /// pages but yields no entities.
        /// </summary>
        public HighriseDatasourceBase()
        {
            _endpoints = new List<HighriseEndpoint>();
            _endpoints.Add(new HighriseEndpoint()
            {
                Name = "Company",
                ApiRequest = "companies.xml"
            });
            _endpoints.Add(new HighriseEndpoint()
            {
                Name = "Person",
                ApiRequest = "people.xml"
            });
        }

        public IEnumerable<HighriseEndpoint> Endpoints => _endpoints;
        #endregion

        #endregion

        #region functions and procedures


        protected bool FinishedReadingEndpoint { get => _finishedReadingEndpoint;}

        /// <summary>
        /// Calling this again restarts the same or another endpoint from the first page and
        /// discards buffered entities.
        /// </summary>
        protected void InitializeHighrise(HighriseSettingsBase Settings, HighriseEndpoint Endpoint)
        {
            _offset = 0;
            _unprocessedData = new List<object>();
            _finishedReadingEndpoint = false;
            _finishedDownloading = false;
            _settings = Settings;
            _endpoint = Endpoint;
        }

        protected IEnumerable<object> ReadNextDataFromHighrise(int Portion)
        {
            // Example with pages of 25, 25 and 10 and Portion 100: requests go out at offsets 0,
            // 25 and 50, and the short third page stops downloading with 60 buffered.
            while ((_unprocessedData.Count < Portion) && !_finishedDownloading)
            {
                var builder = new UriBuilder(_settings.Uri);
                // The configured scheme and port are overridden, so requests use https on 443
                // whatever the settings say.
                builder.Scheme = "https";
                builder.Port = 443;
                builder.Path = _endpoint.ApiRequest;
                // The first page is requested without a query.
                if (_offset > 0)
                    builder.Query = "n=" + _offset;

                var downloadedData = new List<object>();

                fireLog(DatasourceLogLevel.Debug, string.Format("Request data from Uri: {0}", builder.Uri));

                XDocument doc = requestXmlData(builder.Uri, _settings.Token);

                switch (_endpoint.Name)
                {
                    case "Company":
                        var companies = doc.Descendants("company").Select(p => new Company(p, _settings.Uri));
                        downloadedData.AddRange(companies);
                        break;
                    case "Person":
                        var people = doc.Descendants("person").Select(p => new Person(p, _settings.Uri));
                        downloadedData.AddRange(people);
                        break;
                    default:
                        fireLog(DatasourceLogLevel.Warning, "Unsupported endpoint");
                        break;
                }         
                


                // An empty page also ends downloading, so an endpoint with no entities finishes
                // after one request.
                if (downloadedData.Count() < constLimit)
                    _finishedDownloading = true;

                _offset += downloadedData.Count();
                // The total is passed as null because the endpoint's size is not known.
                fireDatasourceEndpointProgressInfo(_offset, null);
                _unprocessedData.AddRange(downloadedData);
            }

            var count = _unprocessedData.Count;
            var n = Portion;
            // Continuing the example, 60 buffered against Portion 100 returns all 60 and marks the
            // endpoint finished, while 130 would return 100 and keep 30. A buffer exactly equal to
            // Portion also finishes the endpoint when downloading is done.
            if (count <= Portion)
            {
                n = count;
                if (_finishedDownloading)
                    _finishedReadingEndpoint = true;
            }
            var part = _unprocessedData.GetRange(0, n);
            _unprocessedData.RemoveRange(0, n);

            return part;
        }

        private XDocument requestXmlData(Uri Uri, string Token)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Uri);
            request.Accept = "txt/xml";

            request.Headers["Authorization"] = generateAuthenticationHeader(Token);

            fireLog(DatasourceLogLevel.Trace, string.Format("GET: {0}", Uri));
            try
            {
                using var response = request.GetResponse();
                fireLog(DatasourceLogLevel.Trace, "Response Uri: " + response.ResponseUri);
                fireLog(DatasourceLogLevel.Trace, "Create XmlReader from response stream");
                using (XmlReader reader = XmlReader.Create(response.GetResponseStream()))
                {
                    fireLog(DatasourceLogLevel.Trace, "Load XDocument");
                    return XDocument.Load(reader);
                }
            }
            catch (WebException e)
            {
                // Any WebException, whatever its cause, surfaces as AuthorizationFailedException
                // carrying only the message.
                throw new AuthorizationFailedException(e.Message);
            }
        }

        private string generateAuthenticationHeader(string Token)
        {
            // Builds HTTP Basic credentials with the token as user name and X as password, so
            // token T is sent as Base64 of "T:X".
            var auth = System.Convert.ToBase64String(Encoding.ASCII.GetBytes(Token + ":X"));
            return "Basic " + auth;
        }

        #endregion
    }
}
