/*
 * Exposes the Highrise phone-record datasource to COM under a fixed class id and ProgId. It does
 * this by wrapping a new HighriseSimpleDatasource in the shared COM adapter base, whose source
 * events follow IDatasourceDelphiComDllEvents.
 */
using BravaLor.Datasources.Highrise.RUS2015;
using BravaLor.Datasources.DelphiComDll;
using System;
using System.Runtime.InteropServices;
using BravaLor.Datasources.DelphiComDll.Interface;

namespace BravaLor.Datasources.Highrise.DelphiComDll
{
    [ComVisible(true)]
    [Guid("DE69410D-BC18-4E7A-8258-BC96DE7AE7B7")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IDatasourceDelphiComDllEvents))]
    [ProgId("HighriseDatasource")]
    public class HighriseDatasourceDelphiComDll : ConvertIDatasourceToDelphiComDll
    {
        public HighriseDatasourceDelphiComDll() : base(new HighriseSimpleDatasource())
        {
        }
    }
}
