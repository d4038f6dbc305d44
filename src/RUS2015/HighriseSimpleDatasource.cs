/*
 * Reads every Highrise endpoint in turn and flattens each company or person into one record per
 * phone number, returned in portions sized by the caller. Initialize checks the settings and hooks
 * the base progress event, and PrepareForRead resets buffers and counters and opens the first
 * endpoint. ReadNextData pulls entities from the base reader, expands them into
 * HighriseSimplePhoneRecord rows, and moves to the next endpoint when the base reports one
 * finished. Progress from the current endpoint is added to totals kept from the finished ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravaLor.Datasources.RUS2015;
using BravaLor.Datasources.RUS2015.Events;
using BravaLor.Datasources.RUS2015.Interface;
using BravaLor.Datasources.RUS2015.Support;
using BravaLor.Datasources.RUS2015.Exceptions;
using BravaLor.Datasources.Highrise.Entities;
using Newtonsoft.Json;

namespace BravaLor.Datasources.Highrise.RUS2015
{
    public class HighriseSimpleDatasource : HighriseDatasourceBase, IDatasource
    {
        #region declarations
        private HighriseSimpleSettings _settings;
        /// <summary>
        /// Walks Endpoints in order; Current is the endpoint being read and also names it in
        /// progress messages.
        /// </summary>
        private IEnumerator<HighriseEndpoint> _endpointEnumerator;

        /// <summary>
        /// Flattened records waiting to be returned; reset by PrepareForRead and dropped by
        /// DatasourceFinalize.
        /// </summary>
        private List<HighriseSimplePhoneRecord> _data;
        /// <summary>
        /// Set when the enumerator has no endpoint left after the current one finished.
        /// </summary>
        private bool _endpointsDone;

        /// <summary>
        /// Progress and total last reported by the base for the current endpoint.
        /// </summary>
        private int _endpointProgress;
        private int? _endpointTotalRecords;

        /// <summary>
        /// Sums carried over from endpoints already finished, added to the current endpoint's
        /// values when reporting.
        /// </summary>
        private int _progress;
        private int? _totalRecords;

        #endregion

        #region functions and procedures for IDatasource

        protected override object DatasourceGetInfo(string JsonDatasourceGetInfoRequest)
        {
            return (from e in Endpoints select e.Name).ToArray();
        }

        protected override string DatasourceInitialize(string JsonDatasourceSettings, bool FullImport)
        {
            //read the settings
            _settings = JsonConvert.DeserializeObject<HighriseSimpleSettings>(JsonDatasourceSettings);
            //check the settings
            if (_settings == null)
                throw new ArgumentException("Missing Highrise settings");

            if (string.IsNullOrEmpty(_settings.Uri) || (!Uri.IsWellFormedUriString(_settings.Uri, UriKind.Absolute)))
            {
                throw new ArgumentException("Invalid Highrise Uri");
            }
            if (string.IsNullOrEmpty(_settings.Token))
            {
                throw new ArgumentNullException("Token");
            }

            // The base fires this event from its paging loop, which drives the combined progress
            // messages.
            OnEndpointProgressInfo += HighriseSimpleDatasource_OnEndpointProgressInfo;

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
            _data = new List<HighriseSimplePhoneRecord>();

            _endpointProgress = 0;
            _endpointTotalRecords = 0;

            _progress = 0;
            _totalRecords = 0;

            _endpointsDone = false;

            //Endpoint reader
            _endpointEnumerator = Endpoints.GetEnumerator();
            // Moves to the first endpoint, Company by the list order in the base constructor;
            // initializeEndpoint and the progress handler need Current set.
            _endpointEnumerator.MoveNext();
            initializeEndpoint(_endpointEnumerator.Current);
        }



        protected override IEnumerable<object> DatasourceReadNextData(int Portion)
        {
            // Each base call returns up to Portion entities, and an entity with no phone numbers
            // adds no records. Several calls can therefore be needed to fill one portion, and they
            // may cross into the next endpoint.
            while ((_data.Count < Portion) & !_endpointsDone)
            {
                var data = ReadNextDataFromHighrise(Portion);
                if (data != null)
                {
                    foreach (var d in data)
                    {
                        // The type comparison is exact, so only Company and Person themselves are
                        // flattened and anything else is skipped.
                        if (d.GetType().Equals(typeof(Company)))
                        {
                            var company = d as Company;
                            // Makes one record per phone number, each repeating the owner's
                            // identifier, name, type and popup link; AddRange materializes the
                            // query.
                            var phonedata = from t in company.PhoneNumbers
                                            select new HighriseSimplePhoneRecord()
                                            {
                                                DisplayName = company.DisplayName,
                                                Identifier = company.Identifier,
                                                Type = company.Type,
                                                PopUpUri = company.PopupUri,
                                                PhoneLabel = t.Label,
                                                PhoneNumber = t.Number
                                            };
                            _data.AddRange(phonedata);
                        }
                        else if (d.GetType().Equals(typeof(Person)))
                        {
                            var person = d as Person;
                            var phonedata = from t in person.PhoneNumbers
                                            select new HighriseSimplePhoneRecord()
                                            {
                                                DisplayName = person.DisplayName,
                                                Identifier = person.Identifier,
                                                Type = person.Type,
                                                PopUpUri = person.PopupUri,
                                                PhoneLabel = t.Label,
                                                PhoneNumber = t.Number
                                            };
                            _data.AddRange(phonedata);
                        }
                    }
                }
                else
                {
                    FinishedReading = true;
                }

                // Once the base has returned its last entity, this switches to the next endpoint
                // or notes that all are done, and the loop keeps filling from the new endpoint.
                if (FinishedReadingEndpoint)
                {
                    if (_endpointEnumerator.MoveNext())
                    {
                        initializeEndpoint(_endpointEnumerator.Current);
                    }
                    else
                    {
                        _endpointsDone = true;
                    }
                }                
            }

            var count = _data.Count;
            var n = Portion;
            // Trims as the base does: with Portion 100, a buffer of 130 returns 100 and keeps 30,
            // while 40 after the last endpoint returns all 40 and ends reading.
            if (count <= Portion)
            {
                n = count;
                if (_endpointsDone)
                    FinishedReading = true;
            }
            var part = _data.GetRange(0, n);
            _data.RemoveRange(0, n);

            return part;
        }



        protected override void DatasourceFinalize()
        {
            // PrepareForRead must run again before the next read, because the buffer is null
            // afterwards.
            _data = null;
        }
        #endregion

        #region events

        private void HighriseSimpleDatasource_OnEndpointProgressInfo(object sender, DatasourceEndpointProgressInfoEventArgs e)
        {
            // If TotalRecords is null, the lifted int? addition below makes the reported total
            // null as well.
            _endpointProgress = e.Progress;
            _endpointTotalRecords = e.TotalRecords;
            // Example: if Company ended at 60, _progress is 60, so a Person progress of 25 is
            // reported as 85.
            fireProgressInfo($"Reading Data from {_endpointEnumerator.Current.Name}", _progress + _endpointProgress, _totalRecords + _endpointTotalRecords);
        }
        #endregion
        #region helper functions and procedures

        private IEnumerable<DatasourceField> createDatasourceFields()
        {
            // The field list is fixed and independent of the data, matching
            // HighriseSimplePhoneRecord. Only DisplayName is searchable, and PhoneNumber is typed
            // as a phone number.
            return new List<DatasourceField>()
            {
                new DatasourceField(){
                        Identifier = constIdentifier,
                        FieldLabel = constIdentifier,
                        FieldType = DatasourceFieldType.String
                    },
                    new DatasourceField(){
                        Identifier = constDisplayName,
                        FieldLabel = constDisplayName,
                        FieldType = DatasourceFieldType.StringSearch
                    },
                    new DatasourceField(){
                        Identifier = constType,
                        FieldLabel = constType,
                        FieldType = DatasourceFieldType.String
                    },
                    new DatasourceField(){
                        Identifier = constPhoneNumber,
                        FieldLabel = constPhoneNumber,
                        FieldType = DatasourceFieldType.NumberPhone
                    },
                    new DatasourceField(){
                        Identifier = constPhoneLabel,
                        FieldLabel = constPhoneLabel,
                        FieldType = DatasourceFieldType.String
                    },
                    new DatasourceField(){
                        Identifier = constPopUpUri,
                        FieldLabel = constPopUpUri,
                        FieldType = DatasourceFieldType.Uri
                    },
            };
        }

        /// <summary>
        /// Each value equals a HighriseSimplePhoneRecord property name, which keeps the fields in
        /// step with the returned records.
        /// </summary>
        private const string constIdentifier = "Identifier";
        private const string constDisplayName = "DisplayName";
        private const string constPhoneNumber = "PhoneNumber";
        private const string constPhoneLabel = "PhoneLabel";
        private const string constPopUpUri = "PopUpUri";
        private const string constType = "Type";

        private void initializeEndpoint(HighriseEndpoint HighriseEndpoint)
        {
            fireLog(DatasourceLogLevel.Information, $"Read data from Endpoint \"{HighriseEndpoint.Name}\"");
            InitializeHighrise(_settings, HighriseEndpoint);
            // Folds the previous endpoint's last values into the running totals before the new
            // endpoint's events overwrite them; at PrepareForRead both are zero, so nothing is
            // added.
            _progress += _endpointProgress;
            _totalRecords += _endpointTotalRecords;
        }
        #endregion
    }
}
