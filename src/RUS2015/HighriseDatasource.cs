/*
 * Reads one configured Highrise endpoint, companies or people, as whole entity objects through the
 * paging reader of HighriseDatasourceBase. Initialize parses, checks and keeps the JSON settings,
 * and PrepareForRead resets the base reader for the named endpoint. Each ReadNextData call then
 * pulls a portion and copies the base's end-of-endpoint flag into FinishedReading. Fields are
 * inferred by sampling up to 1000 entities and taking the public properties of the first one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravaLor.Datasources.RUS2015;
using BravaLor.Datasources.RUS2015.Interface;
using BravaLor.Datasources.RUS2015.Support;
using BravaLor.Datasources.RUS2015.Exceptions;
using BravaLor.Datasources.Highrise.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BravaLor.Datasources.Highrise.RUS2015
{
    public class HighriseDatasource : HighriseDatasourceBase, IDatasource
    {
        #region declarations
        /// <summary>
        /// Set by DatasourceInitialize and read by every later step, so Initialize must run first.
        /// </summary>
        private HighriseSettings _settings;
        #endregion

        #region functions and procedures for IDatasource

        protected override object DatasourceGetInfo(string JsonDatasourceGetInfoRequest)
        {
            // Only these names are accepted as the Endpoint setting later on.
            return (from e in Endpoints select e.Name).ToArray();
        }

        protected override string DatasourceInitialize(string JsonDatasourceSettings, bool FullImport)
        {
            //read the settings
            _settings = JsonConvert.DeserializeObject<HighriseSettings>(JsonDatasourceSettings);
            //check the settings
            if (_settings == null)
                throw new ArgumentException("Missing Highrise settings");

            // UriKind.Absolute rejects relative addresses; the scheme itself is replaced with
            // https when requests are built.
            if (string.IsNullOrEmpty(_settings.Uri) || (!Uri.IsWellFormedUriString(_settings.Uri, UriKind.Absolute)))
            {
                throw new ArgumentException("Invalid Highrise Uri");
            }
            if(string.IsNullOrEmpty(_settings.Token))
            {
                throw new ArgumentNullException("Token");
            }
            // Only presence is checked here; a name not in Endpoints fails later in GetEndpoint.
            if(string.IsNullOrEmpty(_settings.Endpoint))
            {
                throw new ArgumentNullException("Endpoint");
            }

            // The settings are re-serialized, so unknown JSON members are dropped and missing ones
            // appear as null.
            return JsonConvert.SerializeObject(_settings);
        }

        protected override IEnumerable<DatasourceField> DatasourceAutoCreateFields()
        {
            return createDatasourceFields();
        }

        protected override int DatasourceGetTotalRecords()
        {
            return -1; //unknown
        }

        protected override void DatasourcePrepareForPreview(int PreviewSize)
        {
            DatasourcePrepareForRead();
        }

        protected override void DatasourcePrepareForRead()
        {
            // Paging restarts at offset zero, so an earlier preview or field detection does not
            // shift where the read begins.
            InitializeHighrise(_settings, GetEndpoint(_settings.Endpoint));
        }

        protected override IEnumerable<object> DatasourceReadNextData(int Portion)
        {
            var data = ReadNextDataFromHighrise(Portion);
            // This is copied after the read because the base sets its flag only while handing out
            // the last entities.
            FinishedReading = FinishedReadingEndpoint;
            return data;
        }

        protected override void DatasourceFinalize()
        {

        }

        #endregion

        #region helper functions and procedures
        private HighriseEndpoint GetEndpoint(string EndpointName)
        {
            // The match is case-sensitive, and First throws InvalidOperationException when no
            // endpoint has the name.
            return Endpoints.First(ep => ep.Name.Equals(EndpointName));
        }

        private IEnumerable<DatasourceField> createDatasourceFields()
        {
            InitializeHighrise(_settings, GetEndpoint(_settings.Endpoint));
            // Downloads pages until 1000 entities are buffered or the endpoint ends, leaving the
            // reader mid-stream until PrepareForRead resets it.
            var data = ReadNextDataFromHighrise(1000);
            return createDatasourceFieldsforData(data);
        }

        private IEnumerable<DatasourceField> createDatasourceFieldsforData(IEnumerable<object> Data)
        {
            if (Data == null)
                throw new ArgumentNullException("Data");

            List<DatasourceField> fields = new List<DatasourceField>();
            // An endpoint that returned no entities at all gives no fields.
            var firstEntity = Data.FirstOrDefault();
            if (firstEntity != null)
            {
                // Json.NET serializes the entity's public properties, so for Company or Person the
                // fields are Identifier, DisplayName, Type, PhoneNumbers and PopupUri.
                foreach (var property in JObject.FromObject(firstEntity).Properties())
                {
                    DatasourceField newfield = new DatasourceField()
                    {
                        Identifier = property.Name,
                        FieldLabel = property.Name,
                        FieldType = DatasourceFieldType.String
                    };
                    // The whole sample, not just the first entity, is passed to the phone-number
                    // test.
                    if (TestPropertyAsPhoneNumberField(property.Name, Data))
                    {
                        newfield.FieldType = DatasourceFieldType.NumberPhone;
                    }
                    fields.Add(newfield);
                }
            }

            return fields;
        }
        #endregion
    }
}
