using System.Runtime.InteropServices;

namespace BravaLor.Datasources.DelphiComDll.Interface
{
    /// <summary>
    /// IDatasource in COM-plain types for native hosts. GetInfo, AutoCreateFields and
    /// ReadNextData give their results as JSON.
    /// </summary>
    [ComVisible(true)]
    [Guid("3B1F6C52-7E0A-4D8B-9C41-5A2E8F0D6B17")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDatasourceDelphiComDll
    {
        bool FinishedReading { get; }

        string GetInfo(string JsonDatasourceGetInfoRequest);
        string Initialize(string JsonDatasourceSettings, bool FullImport);
        string AutoCreateFields();
        int GetTotalRecords();
        void PrepareForPreview(int PreviewSize);
        void PrepareForRead();
        string ReadNextData(int Portion);
        void FinalizeDatasource();
    }

    /// <summary>
    /// The events a native host receives. An unknown TotalRecords is given as -1.
    /// </summary>
    [ComVisible(true)]
    [Guid("9D4A27E3-1C6B-4F85-A0D2-6E3B7C58F941")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDatasourceDelphiComDllEvents
    {
        void OnLog(int LogLevel, string Message);
        void OnProgressInfo(string Message, int Progress, int TotalRecords);
    }
}
