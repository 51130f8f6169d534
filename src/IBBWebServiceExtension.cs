namespace WSECore
{
    /// <summary>
    /// What an extension class implements so that CRemoteLoader finds it. The loader derives the
    /// ID, FileName and Version itself.
    /// </summary>
    public interface IBBWebServiceExtension
    {
        string Name();
        string Verbiage();
        string MoreInfoURL();
        WSEExtensionTypes ExtensionType();
        int MenuItemCount();
        string MenuText(int iMenuIndex);
        string MenuTag(int iMenuIndex);
        int AdditionalFileCount();
        string AdditionalFileName(int iFileIndex);
        int ProductIsRequirementCount();
        int ProductIsRequirement(int i);
        object ShellDocument();
        bool SupportsConfiguration();
        bool SupportsUsageStatistics();
        bool InvokeAssembly(int iHwnd, object oSC, object oDataObject, string sMenuTag, object oDoc);
        bool InvokeConfiguration(int iHwnd, object oSC);
        bool InvokeUsageStatistics(int iHwnd, object oSC);
    }
}
