namespace WSECore
{
    /// <summary>
    /// What a host calls on CWSELoader, and what CWSELoader forwards to the CRemoteLoader in the
    /// extensions' domain. Extensions are named by their ID, see ID(i) for i below Count().
    /// </summary>
    public interface IBBWebServiceExtensionProxy
    {
        int AdditionalFileCount(string sId);
        string AdditionalFileName(string sId, int iFileIndex);
        int Count();
        WSEExtensionTypes ExtensionType(string sID);
        string FileName(string sID);
        string ID(int i);
        void InitCom(string sWSEFolder);
        bool InvokeAssembly(int iHwnd, string sID, object oSC, object oDataObject = null, string sMenuTag = "", object oDoc = null);
        bool InvokeConfiguration(int iHwnd, string sID, object oSC);
        bool InvokeUsageStatistics(int iHwnd, string sID, object oSC);
        void LoadAssemblies();
        int MenuItemCount(string sID);
        string MenuTag(string sID, int iMenuIndex);
        string MenuText(string sID, int iMenuIndex);
        string MoreInfoURL(string sID);
        string Name(string sID);
        int ProductIsRequirementCount(string sID);
        int ProductIsRequirement(string sID, int i);
        object ShellDocument(string sID);
        bool SupportsConfiguration(string sID);
        bool SupportsUsageStatistics(string sID);
        void UnloadAssemblies();
        string Verbiage(string sID);
        string Version(string sID);
    }
}
