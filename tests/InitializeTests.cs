/*
 * Checks the calls a host makes before reading, with no server running. It covers the endpoint
 * names from GetInfo, the settings JSON Initialize gives back, and Initialize's refusal of
 * incomplete settings. It also covers the simple datasource's fields and the COM adapter's JSON
 * results. Theories create each datasource type through Activator to run the same check on both.
 */
using BravaLor.Datasources.DelphiComDll.Interface;
using BravaLor.Datasources.Highrise.DelphiComDll;
using BravaLor.Datasources.Highrise.RUS2015;
using BravaLor.Datasources.RUS2015.Interface;

namespace BravaLor.Datasources.Highrise.Tests
{
    /// <summary>
    /// The calls a host makes before reading, which need no server.
    /// </summary>
    public class InitializeTests
    {
        /// <summary>
        /// The token is never sent, since no test here reads.
        /// </summary>
        private const string SimpleSettings = "{\"Uri\":\"https://localhost\",\"Token\":\"secret\"}";

        [Theory]
        [InlineData(typeof(HighriseSimpleDatasource))]
        [InlineData(typeof(HighriseDatasource))]
        public void GetInfoGivesTheEndpointNames(Type DatasourceType)
        {
            var datasource = (IDatasource)Activator.CreateInstance(DatasourceType);
            Assert.Equal(new[] { "Company", "Person" }, datasource.GetInfo("{}"));
        }

        [Fact]
        public void InitializeReturnsTheTypedSettings()
        {
            IDatasource datasource = new HighriseDatasource();
            var settings = datasource.Initialize("{\"Uri\":\"https://localhost\",\"Token\":\"secret\",\"Endpoint\":\"Person\",\"Other\":1}", true);
            // The result is re-serialized from typed settings: the unknown "Other" is dropped, and
            // Endpoint comes first.
            Assert.Equal("{\"Endpoint\":\"Person\",\"Uri\":\"https://localhost\",\"Token\":\"secret\"}", settings);
        }

        /// <summary>
        /// The cases are an empty string, JSON null, a Uri without scheme, a missing Uri, a missing
        /// Token, and HighriseDatasource without Endpoint. ThrowsAny also accepts derived types
        /// such as ArgumentNullException.
        /// </summary>
        [Theory]
        [InlineData(typeof(HighriseSimpleDatasource), "")]
        [InlineData(typeof(HighriseDatasource), "null")]
        [InlineData(typeof(HighriseSimpleDatasource), "{\"Uri\":\"localhost\",\"Token\":\"secret\"}")]
        [InlineData(typeof(HighriseDatasource), "{\"Token\":\"secret\",\"Endpoint\":\"Person\"}")]
        [InlineData(typeof(HighriseSimpleDatasource), "{\"Uri\":\"https://localhost\"}")]
        [InlineData(typeof(HighriseDatasource), "{\"Uri\":\"https://localhost\",\"Token\":\"secret\"}")]
        public void InitializeRefusesIncompleteSettings(Type DatasourceType, string Settings)
        {
            var datasource = (IDatasource)Activator.CreateInstance(DatasourceType);
            Assert.ThrowsAny<ArgumentException>(() => datasource.Initialize(Settings, true));
        }

        [Fact]
        public void SimpleAutoCreateFieldsGivesTheRecordFields()
        {
            IDatasource datasource = new HighriseSimpleDatasource();
            datasource.Initialize(SimpleSettings, true);
            var fields = datasource.AutoCreateFields().Select(f => $"{f.Identifier}:{f.FieldLabel}:{f.FieldType}");
            // Labels equal identifiers here, and only DisplayName is searchable.
            Assert.Equal(new[] { "Identifier:Identifier:String", "DisplayName:DisplayName:StringSearch", "Type:Type:String",
                "PhoneNumber:PhoneNumber:NumberPhone", "PhoneLabel:PhoneLabel:String", "PopUpUri:PopUpUri:Uri" }, fields);
        }

        [Fact]
        public void DelphiComDllHandsOnAsJson()
        {
            IDatasourceDelphiComDll datasource = new HighriseDatasourceDelphiComDll();
            Assert.Equal("[\"Company\",\"Person\"]", datasource.GetInfo("{}"));
            // Equal to the input only because its keys are already in typed order and none are
            // unknown.
            Assert.Equal(SimpleSettings, datasource.Initialize(SimpleSettings, true));
            // FieldType 3 is Uri by the enum's declaration order.
            Assert.Contains("{\"Identifier\":\"PopUpUri\",\"FieldLabel\":\"PopUpUri\",\"FieldType\":3}", datasource.AutoCreateFields());
        }
    }
}
