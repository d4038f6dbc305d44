/*
 * Adapts an IDatasource to COM-plain IDatasourceDelphiComDll: object results become JSON strings
 * through Newtonsoft, and event arguments become flat parameter lists through its own delegates.
 * Concrete subclasses pass the wrapped datasource to the constructor, which forwards the wrapped
 * events for the adapter's lifetime. The events carry the method names of
 * IDatasourceDelphiComDllEvents, which the example host uses to connect a sink by name.
 */
using System.Runtime.InteropServices;
using BravaLor.Datasources.DelphiComDll.Interface;
using BravaLor.Datasources.RUS2015.Interface;
using Newtonsoft.Json;

namespace BravaLor.Datasources.DelphiComDll
{
    /// <summary>
    /// The signature equals IDatasourceDelphiComDllEvents.OnLog, so Delegate.CreateDelegate can
    /// bind a sink's method to this event.
    /// </summary>
    [ComVisible(false)]
    public delegate void OnLogEventHandler(int LogLevel, string Message);

    [ComVisible(false)]
    public delegate void OnProgressInfoEventHandler(string Message, int Progress, int TotalRecords);

    /// <summary>
    /// Hands each call of a native host to the wrapped IDatasource, and its events on as those of
    /// IDatasourceDelphiComDllEvents.
    /// </summary>
    [ComVisible(false)]
    public abstract class ConvertIDatasourceToDelphiComDll : IDatasourceDelphiComDll
    {
        #region declarations
        /// <summary>
        /// Subscribed to once in the constructor and never unsubscribed.
        /// </summary>
        private readonly IDatasource _datasource;
        #endregion

        #region events
        public event OnLogEventHandler OnLog;
        public event OnProgressInfoEventHandler OnProgressInfo;
        #endregion

        public ConvertIDatasourceToDelphiComDll(IDatasource Datasource)
        {
            _datasource = Datasource;
            // The cast gives the enum's declaration order: Trace 0, Debug 1, Information 2,
            // Warning 3. An Information message therefore arrives with level 2.
            _datasource.OnLog += (sender, e) => OnLog?.Invoke((int)e.LogLevel, e.Message);
            // A null total becomes -1, as the events interface documents, because the plain int
            // parameter cannot carry null.
            _datasource.OnProgressInfo += (sender, e) => OnProgressInfo?.Invoke(e.Message, e.Progress, e.TotalRecords ?? -1);
        }

        #region functions and procedures for IDatasourceDelphiComDll

        public bool FinishedReading => _datasource.FinishedReading;

        /// <summary>
        /// The object is serialized as it is, so an endpoint-name array gives ["Company","Person"].
        /// </summary>
        public string GetInfo(string JsonDatasourceGetInfoRequest) => JsonConvert.SerializeObject(_datasource.GetInfo(JsonDatasourceGetInfoRequest));

        public string Initialize(string JsonDatasourceSettings, bool FullImport) => _datasource.Initialize(JsonDatasourceSettings, FullImport);

        /// <summary>
        /// FieldType is serialized as its number with the default settings, so Uri gives
        /// "FieldType":3.
        /// </summary>
        public string AutoCreateFields() => JsonConvert.SerializeObject(_datasource.AutoCreateFields());

        public int GetTotalRecords() => _datasource.GetTotalRecords();

        public void PrepareForPreview(int PreviewSize) => _datasource.PrepareForPreview(PreviewSize);

        public void PrepareForRead() => _datasource.PrepareForRead();

        /// <summary>
        /// Serializing enumerates the returned sequence, so the whole portion is read before the
        /// string is returned.
        /// </summary>
        public string ReadNextData(int Portion) => JsonConvert.SerializeObject(_datasource.ReadNextData(Portion));

        public void FinalizeDatasource() => _datasource.FinalizeDatasource();

        #endregion
    }
}
