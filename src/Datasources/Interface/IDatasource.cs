using System;
using System.Collections.Generic;
using BravaLor.Datasources.RUS2015.Events;
using BravaLor.Datasources.RUS2015.Support;

namespace BravaLor.Datasources.RUS2015.Interface
{
    /// <summary>
    /// The host's view of a datasource. The host calls GetInfo and Initialize, then PrepareForRead
    /// (or PrepareForPreview) and ReadNextData until FinishedReading, then FinalizeDatasource.
    /// </summary>
    public interface IDatasource
    {
        event EventHandler<DatasourceLogEventArgs> OnLog;
        event EventHandler<DatasourceProgressInfoEventArgs> OnProgressInfo;

        bool FinishedReading { get; }

        object GetInfo(string JsonDatasourceGetInfoRequest);
        string Initialize(string JsonDatasourceSettings, bool FullImport);
        IEnumerable<DatasourceField> AutoCreateFields();
        int GetTotalRecords();
        void PrepareForPreview(int PreviewSize);
        void PrepareForRead();
        IEnumerable<object> ReadNextData(int Portion);
        void FinalizeDatasource();
    }
}
