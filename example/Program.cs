// Example host: creates a datasource class as its host would, prints its events, and reads all of
// its records. Usage: Example CLASS SETTINGS_JSON, where CLASS is HighriseSimpleDatasource,
// HighriseDatasource or the COM class HighriseDatasourceDelphiComDll.
using BravaLor.Datasources.DelphiComDll.Interface;
using BravaLor.Datasources.Highrise.RUS2015;
using BravaLor.Datasources.RUS2015.Interface;
using Newtonsoft.Json;

var instance = Activator.CreateInstance(typeof(HighriseDatasource).Assembly.GetTypes().First(t => t.Name == args[0]));
if (instance is IDatasource datasource)
{
    datasource.OnLog += (sender, e) => Console.WriteLine($"OnLog {e.LogLevel}: {e.Message}");
    datasource.OnProgressInfo += (sender, e) => Console.WriteLine($"OnProgressInfo {e.Message}: {e.Progress} of {e.TotalRecords}");
    Console.WriteLine("GetInfo: " + JsonConvert.SerializeObject(datasource.GetInfo("{}")));
    Console.WriteLine("Initialize: " + datasource.Initialize(args[1], true));
    Console.WriteLine("AutoCreateFields: " + JsonConvert.SerializeObject(datasource.AutoCreateFields()));
    datasource.PrepareForRead();
    while (!datasource.FinishedReading)
        foreach (var record in datasource.ReadNextData(10))
            Console.WriteLine(JsonConvert.SerializeObject(record));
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
    com.PrepareForRead();
    while (!com.FinishedReading)
        Console.WriteLine(com.ReadNextData(10));
    com.FinalizeDatasource();
}

class EventSink : IDatasourceDelphiComDllEvents
{
    public void OnLog(int LogLevel, string Message) => Console.WriteLine($"OnLog {LogLevel}: {Message}");

    public void OnProgressInfo(string Message, int Progress, int TotalRecords) => Console.WriteLine($"OnProgressInfo {Message}: {Progress} of {TotalRecords}");
}
