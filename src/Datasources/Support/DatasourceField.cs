namespace BravaLor.Datasources.RUS2015.Support
{
    /// <summary>
    /// One field a datasource offers its host. Identifier names the property of the records.
    /// </summary>
    public class DatasourceField
    {
        public string Identifier { get; set; }
        public string FieldLabel { get; set; }
        public DatasourceFieldType FieldType { get; set; }
    }

    public enum DatasourceFieldType
    {
        String,
        StringSearch,
        NumberPhone,
        Uri
    }

    public enum DatasourceLogLevel
    {
        Trace,
        Debug,
        Information,
        Warning
    }
}
