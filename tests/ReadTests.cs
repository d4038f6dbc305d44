using BravaLor.Datasources.DelphiComDll.Interface;
using BravaLor.Datasources.Highrise.DelphiComDll;
using BravaLor.Datasources.Highrise.Entities;
using BravaLor.Datasources.Highrise.RUS2015;
using BravaLor.Datasources.RUS2015.Exceptions;
using BravaLor.Datasources.RUS2015.Interface;
using Newtonsoft.Json.Linq;

namespace BravaLor.Datasources.Highrise.Tests
{
    /// <summary>
    /// Reading contacts from the stand-in server as a host does.
    /// </summary>
    public class ReadTests : IClassFixture<HighriseServerFixture>
    {
        private const string Settings = "{\"Uri\":\"https://localhost\",\"Token\":\"" + HighriseServerFixture.Token + "\"}";
        /// <summary>
        /// HighriseDatasource needs an Endpoint, which InitializeTests shows it refuses to go
        /// without.
        /// </summary>
        private const string PersonSettings = "{\"Uri\":\"https://localhost\",\"Token\":\"" + HighriseServerFixture.Token + "\",\"Endpoint\":\"Person\"}";

        private readonly HighriseServerFixture _server;

        public ReadTests(HighriseServerFixture Server)
        {
            _server = Server;
        }

        /// <summary>
        /// Reads in portions of 10 until FinishedReading, giving up after 100 portions.
        /// </summary>
        private static List<object> readAll(IDatasource Datasource)
        {
            var records = new List<object>();
            Datasource.PrepareForRead();
            // The cap of 100 portions ends a read that never finishes; the assert below then fails
            // instead of the test hanging.
            for (var i = 0; i < 100 && !Datasource.FinishedReading; i++)
                records.AddRange(Datasource.ReadNextData(10));
            Assert.True(Datasource.FinishedReading);
            return records;
        }

        [Fact]
        public void SimpleDatasourceReadsARecordForEachNumber()
        {
            IDatasource datasource = new HighriseSimpleDatasource();
            var progress = new List<int>();
            datasource.OnProgressInfo += (sender, e) => progress.Add(e.Progress);
            datasource.Initialize(Settings, true);
            var records = readAll(datasource).Cast<HighriseSimplePhoneRecord>().ToList();

            // Companies give 0+1+2 = 3 number records; the 26 people after person 1 give one each.
            Assert.Equal(3 + 26, records.Count);
            // Company 1 has no number, so Company 2 comes first, and Company 3 appears once per
            // number. Person 1 has none, so person 2 follows.
            Assert.Equal(new[] { "Company 2", "Company 3", "Company 3", "Last 2, First" }, records.Take(4).Select(r => r.DisplayName));
            Assert.Equal(new[] { "Work 1", "Work 1", "Work 2" }, records.Take(3).Select(r => r.PhoneLabel));
            var last = records.Last();
            // Person 27 has an empty first name, so there is no ", First"; 127 is the id.
            Assert.Equal(("Last 27", "Person", "https://localhost/people/127", "+49 30 123451"), (last.DisplayName, last.Type, last.PopUpUri, last.PhoneNumber));
            Assert.Equal(("Company", "https://localhost/companies/2"), (records[0].Type, records[0].PopUpUri));
            // These match a running count of contacts per page: 3 companies, then 25 people (28),
            // then the last 2 (30).
            Assert.Equal(new[] { 3, 28, 30 }, progress);
        }

        [Fact]
        public void DatasourceReadsPeopleToTheEnd()
        {
            IDatasource datasource = new HighriseDatasource();
            datasource.Initialize(PersonSettings, true);
            var fields = datasource.AutoCreateFields().Select(f => $"{f.Identifier}:{f.FieldType}");
            Assert.Equal(new[] { "Identifier:String", "DisplayName:String", "Type:String", "PhoneNumbers:NumberPhone", "PopupUri:String" }, fields);

            var people = readAll(datasource).Cast<Person>().ToList();
            // All 27 people come back across both pages, including person 1 without a number.
            Assert.Equal(27, people.Count);
            Assert.Equal("Last 27", people.Last().DisplayName);
        }

        [Fact]
        public void PreviewReadsTheFirstRecords()
        {
            IDatasource datasource = new HighriseSimpleDatasource();
            datasource.Initialize(Settings, true);
            datasource.PrepareForPreview(2);
            // The first two records come from the only companies with numbers.
            var records = datasource.ReadNextData(2).Cast<HighriseSimplePhoneRecord>();
            Assert.Equal(new[] { "Company 2", "Company 3" }, records.Select(r => r.DisplayName));
        }

        [Fact]
        public void EndpointWithoutContactsGivesNoFields()
        {
            // Saved first, because the fixture's data is shared by the whole class.
            var companies = File.ReadAllText(Path.Combine(_server.DataFolder, "companies.xml"));
            _server.WriteContacts("companies", new string[0]);
            try
            {
                IDatasource datasource = new HighriseDatasource();
                // Settings has one "}" at its end, so Replace appends the Endpoint property.
                datasource.Initialize(Settings.Replace("}", ",\"Endpoint\":\"Company\"}"), true);
                Assert.Empty(datasource.AutoCreateFields());
            }
            finally
            {
                // Restored even when the assert fails, so later tests see the three companies.
                File.WriteAllText(Path.Combine(_server.DataFolder, "companies.xml"), companies);
            }
        }

        [Fact]
        public void WrongTokenFailsAuthorization()
        {
            IDatasource datasource = new HighriseSimpleDatasource();
            datasource.Initialize("{\"Uri\":\"https://localhost\",\"Token\":\"wrong\"}", true);
            datasource.PrepareForRead();
            // The refusal appears only when reading reaches the server; Initialize and
            // PrepareForRead still succeed.
            Assert.Throws<AuthorizationFailedException>(() => datasource.ReadNextData(10));
        }

        [Fact]
        public void DelphiComDllReadsRecordsAsJsonAndRaisesEvents()
        {
            var datasource = new HighriseDatasourceDelphiComDll();
            var events = new List<string>();
            datasource.OnLog += (level, message) => events.Add($"{level} {message}");
            // The concrete class's events take plain parameters instead of event arguments.
            datasource.OnProgressInfo += (message, progress, total) => events.Add($"{message} {progress} {total}");
            IDatasourceDelphiComDll com = datasource;
            com.Initialize(Settings, true);
            com.PrepareForRead();
            var records = new JArray();
            for (var i = 0; i < 100 && !com.FinishedReading; i++)
                records.Merge(JArray.Parse(com.ReadNextData(10)));

            // 29 is the count the simple datasource reads, with the same first DisplayName.
            Assert.Equal(29, records.Count);
            Assert.Equal("Company 2", (string)records[0]["DisplayName"]);
            // A level of 2 is Information after the adapter's cast.
            Assert.Contains("2 Read data from Endpoint \"Person\"", events);
            // The last event carries -1, because the total was null.
            Assert.Equal("Reading Data from Person 30 -1", events.Last());
        }
    }
}
