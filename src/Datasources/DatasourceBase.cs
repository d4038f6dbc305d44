/*
 * Abstract base that hands each host call, with members matching IDatasource, to a protected
 * abstract Datasource… member a subclass implements. It also raises the log and progress events
 * for subclasses through its fire… helpers. Only subclasses set FinishedReading, while both
 * Prepare… calls reset it to false before the subclass prepares. A host therefore calls
 * ReadNextData until a subclass sets it true. TestPropertyAsPhoneNumberField serializes records to
 * JSON and applies isPhoneNumber to each string value, so a subclass can decide which field type
 * to offer for a property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravaLor.Datasources.RUS2015.Events;
using BravaLor.Datasources.RUS2015.Support;
using Newtonsoft.Json.Linq;

namespace BravaLor.Datasources.RUS2015
{
    /// <summary>
    /// Base of the datasources. Each public call of the host hands on to its protected Datasource…
    /// member.
    /// </summary>
    public abstract class DatasourceBase
    {
        #region events
        public event EventHandler<DatasourceLogEventArgs> OnLog;
        public event EventHandler<DatasourceProgressInfoEventArgs> OnProgressInfo;
        /// <summary>
        /// Protected, so only subclasses can subscribe to it; fireDatasourceEndpointProgressInfo
        /// raises it, and hosts never see it.
        /// </summary>
        protected event EventHandler<DatasourceEndpointProgressInfoEventArgs> OnEndpointProgressInfo;
        #endregion

        #region functions and procedures for IDatasource

        /// <summary>
        /// Hosts loop on this flag, so a subclass that never sets it true leaves a host reading
        /// until its own limit.
        /// </summary>
        public bool FinishedReading { get; protected set; }

        public object GetInfo(string JsonDatasourceGetInfoRequest) => DatasourceGetInfo(JsonDatasourceGetInfoRequest);

        public string Initialize(string JsonDatasourceSettings, bool FullImport) => DatasourceInitialize(JsonDatasourceSettings, FullImport);

        public IEnumerable<DatasourceField> AutoCreateFields() => DatasourceAutoCreateFields();

        public int GetTotalRecords() => DatasourceGetTotalRecords();

        public void PrepareForPreview(int PreviewSize)
        {
            // Reset before the subclass prepares, so a new pass after a finished one is not seen
            // as done at once; the subclass may still set it true while preparing.
            FinishedReading = false;
            DatasourcePrepareForPreview(PreviewSize);
        }

        public void PrepareForRead()
        {
            FinishedReading = false;
            DatasourcePrepareForRead();
        }

        /// <summary>
        /// Portion is passed on unchecked; the base does not look at FinishedReading here, so any
        /// end or size rule is the subclass's.
        /// </summary>
        public IEnumerable<object> ReadNextData(int Portion) => DatasourceReadNextData(Portion);

        public void FinalizeDatasource() => DatasourceFinalize();

        protected abstract object DatasourceGetInfo(string JsonDatasourceGetInfoRequest);
        protected abstract string DatasourceInitialize(string JsonDatasourceSettings, bool FullImport);
        protected abstract IEnumerable<DatasourceField> DatasourceAutoCreateFields();
        protected abstract int DatasourceGetTotalRecords();
        protected abstract void DatasourcePrepareForPreview(int PreviewSize);
        protected abstract void DatasourcePrepareForRead();
        protected abstract IEnumerable<object> DatasourceReadNextData(int Portion);
        protected abstract void DatasourceFinalize();

        #endregion

        #region helper functions and procedures

        protected void fireLog(DatasourceLogLevel LogLevel, string Message)
        {
            // With no subscriber the null-conditional call skips the event, so firing is harmless
            // before a host attaches handlers.
            OnLog?.Invoke(this, new DatasourceLogEventArgs() { LogLevel = LogLevel, Message = Message });
        }

        protected void fireProgressInfo(string Message, int Progress, int? TotalRecords)
        {
            // A null TotalRecords means the total is unknown; the COM adapter turns it into -1.
            OnProgressInfo?.Invoke(this, new DatasourceProgressInfoEventArgs() { Message = Message, Progress = Progress, TotalRecords = TotalRecords });
        }

        protected void fireDatasourceEndpointProgressInfo(int Progress, int? TotalRecords)
        {
            OnEndpointProgressInfo?.Invoke(this, new DatasourceEndpointProgressInfoEventArgs() { Progress = Progress, TotalRecords = TotalRecords });
        }

        /// <summary>
        /// True when every non-empty value of the property in Data is a phone number, or an array
        /// or object with a phone number among its string values, and at least one object has one.
        /// </summary>
        protected bool TestPropertyAsPhoneNumberField(string PropertyName, IEnumerable<object> Data)
        {
            // Stays false until some item has a non-empty text, so Data that is empty, all null or
            // without values for the property gives false.
            var found = false;
            foreach (var item in Data.Where(d => d != null))
            {
                // Each item must serialize to a JSON object. A missing property gives null from
                // the indexer and falls to the empty sequence below.
                var value = JObject.FromObject(item)[PropertyName];
                // A container yields its string values at any depth. For example,
                // [{"location":"Work 1","number":"+49 30 123451"}] gives both strings, and Any
                // below needs only the number to match. A number scalar such as 12345678 is kept
                // as its text and is then no phone number.
                var strings = value is JContainer container
                    ? container.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.String)
                    : value is JValue scalar ? new[] { scalar } : Enumerable.Empty<JValue>();
                var texts = strings.Select(v => v.ToString()).Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
                if (texts.Count == 0)
                    continue;
                // One item whose texts hold no phone number ends the whole test with false,
                // however many items matched before.
                if (!texts.Any(isPhoneNumber))
                    return false;
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Digits with the usual separators, at least six digits, with a leading + or 0 or a
        /// separator, so that a plain numeric id is not a phone number.
        /// </summary>
        private static bool isPhoneNumber(string Value)
        {
            // Texts reach here only when not blank, so number is non-empty and number[0] is safe.
            // For example, "+49 30 123451" has only allowed characters, 10 digits and a leading +
            // and passes. "123456" fails, because it is all digits without a leading 0. "12-34-56"
            // passes through its separators, and "030 1234" passes through its leading 0.
            var number = Value.Trim();
            return number.All(c => char.IsAsciiDigit(c) || "+-()/. ".Contains(c))
                && number.Count(char.IsAsciiDigit) >= 6
                && (number[0] == '+' || number[0] == '0' || !number.All(char.IsAsciiDigit));
        }

        #endregion
    }
}
