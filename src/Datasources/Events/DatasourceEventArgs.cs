using System;
using BravaLor.Datasources.RUS2015.Support;

namespace BravaLor.Datasources.RUS2015.Events
{
    public class DatasourceLogEventArgs : EventArgs
    {
        public DatasourceLogLevel LogLevel { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// TotalRecords is null when the total is unknown.
    /// </summary>
    public class DatasourceProgressInfoEventArgs : EventArgs
    {
        public string Message { get; set; }
        public int Progress { get; set; }
        public int? TotalRecords { get; set; }
    }

    /// <summary>
    /// Progress within the endpoint being read.
    /// </summary>
    public class DatasourceEndpointProgressInfoEventArgs : EventArgs
    {
        public int Progress { get; set; }
        public int? TotalRecords { get; set; }
    }
}
