// Example host: creates a datasource class as its host would, prints its events, and reads all of
// its records, or previews PREVIEW_SIZE records. Usage: Example CLASS SETTINGS_JSON [PREVIEW_SIZE],
// where CLASS is HighriseSimpleDatasource, HighriseDatasource or the COM class
// HighriseDatasourceDelphiComDll.
using BravaLor.Datasources.DelphiComDll.Interface;
using BravaLor.Datasources.Highrise.RUS2015;
using BravaLor.Datasources.RUS2015.Interface;
using Newtonsoft.Json;

var previewSize = args.Length > 2 ? int.Parse(args[2]) : 0;
var instance = Activator.CreateInstance(typeof(HighriseDatasource).Assembly.GetTypes().First(t => t.Name == args[0]));
if (instance is IDatasource datasource)
{
    datasource.OnLog += (sender, e) => Console.WriteLine($"OnLog {e.LogLevel}: {e.Message}");
    datasource.OnProgressInfo += (sender, e) => Console.WriteLine($"OnProgressInfo {e.Message}: {e.Progress} of {e.TotalRecords}");
    Console.WriteLine("GetInfo: " + JsonConvert.SerializeObject(datasource.GetInfo("{}")));
    Console.WriteLine("Initialize: " + datasource.Initialize(args[1], true));
    Console.WriteLine("AutoCreateFields: " + JsonConvert.SerializeObject(datasource.AutoCreateFields()));
    if (previewSize > 0)
        datasource.PrepareForPreview(previewSize);
    else
        datasource.PrepareForRead();
    do
        foreach (var record in datasource.ReadNextData(previewSize > 0 ? previewSize : 10))
            Console.WriteLine(JsonConvert.SerializeObject(record));
    while (previewSize == 0 && !datasource.FinishedReading);
    datasource.FinalizeDatasource();
}
else
{
    // A native host connects its sink of IDatasourceDelphiComDllEvents to the events of the same names.
    var sink = new EventSink();
    foreach (var method in typeof(IDatasourceDelphiComDllEvents).GetMethods())
    {
        var comEvent = instance.GetType().GetEvent(method.Name);
        comEvent.AddEventHandler(instance, Delegate.CreateDelegate(comEvent.EventHandlerType, sink, method.Name));
    }
    var com = (IDatasourceDelphiComDll)instance;
    Console.WriteLine("GetInfo: " + com.GetInfo("{}"));
    Console.WriteLine("Initialize: " + com.Initialize(args[1], true));
    Console.WriteLine("AutoCreateFields: " + com.AutoCreateFields());
    if (previewSize > 0)
        com.PrepareForPreview(previewSize);
    else
        com.PrepareForRead();
    do
        Console.WriteLine(com.ReadNextData(previewSize > 0 ? previewSize : 10));
    while (previewSize == 0 && !com.FinishedReading);
    com.FinalizeDatasource();
}

class EventSink : IDatasourceDelphiComDllEvents
{
    public void OnLog(int LogLevel, string Message) => Console.WriteLine($"OnLog {LogLevel}: {Message}");

    public void OnProgressInfo(string Message, int Progress, int TotalRecords) => Console.WriteLine($"OnProgressInfo {Message}: {Progress} of {TotalRecords}");
}
