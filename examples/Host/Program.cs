/*
 * Lists every extension found in a folder and runs each one through the proxy interface, the way a
 * COM client or a web service would. The loader is started once: by InitCom when the second
 * argument is "com", and by Init otherwise. Every later call goes through
 * IBBWebServiceExtensionProxy and names an extension by the ID string that ID(i) returned. For
 * each extension the host prints its details, runs InvokeAssembly once per menu tag, and calls
 * InvokeConfiguration or InvokeUsageStatistics only when the matching Supports flag is true.
 * UnloadAssemblies ends the run.
 */
using System;
using WSECore;

namespace Host
{
    /// <summary>
    /// An example host: does what a COM client or a web service does with CWSELoader.
    /// Usage: Host.exe [folder] [com]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no arguments the folder is the host's own base directory, so WSECore.dll and
            // the extension dlls must sit beside Host.exe.
            string sFolder = args.Length > 0 ? args[0] : AppDomain.CurrentDomain.BaseDirectory;
            CWSELoader oLoader = new CWSELoader();
            IBBWebServiceExtensionProxy oProxy = oLoader;
            if (args.Length > 1 && args[1] == "com")
            {
                oProxy.InitCom(sFolder);
            }
            else
            {
                // Init is called on the class itself because the proxy interface offers only
                // InitCom.
                oLoader.Init(sFolder);
            }

            for (int i = 0; i < oProxy.Count(); i++)
            {
                string sID = oProxy.ID(i);
                Console.WriteLine(sID + ": " + oProxy.Name(sID) + " " + oProxy.Version(sID) + " from " + oProxy.FileName(sID) + ", " + oProxy.ExtensionType(sID));
                Console.WriteLine("  " + oProxy.Verbiage(sID) + " More: " + oProxy.MoreInfoURL(sID));
                for (int iMenu = 0; iMenu < oProxy.MenuItemCount(sID); iMenu++)
                {
                    string sTag = oProxy.MenuTag(sID, iMenu);
                    Console.WriteLine("  Menu item " + oProxy.MenuText(sID, iMenu) + " [" + sTag + "]");
                    // Argument order matters here: the fourth argument is oDataObject and the menu
                    // tag goes fifth as sMenuTag. For the sample, "HELLO" or "GOODBYE" makes it
                    // return True.
                    Console.WriteLine("  InvokeAssembly: " + oProxy.InvokeAssembly(0, sID, null, "from the example host", sTag));
                }
                for (int iFile = 0; iFile < oProxy.AdditionalFileCount(sID); iFile++)
                {
                    Console.WriteLine("  Additional file: " + oProxy.AdditionalFileName(sID, iFile));
                }
                for (int iProduct = 0; iProduct < oProxy.ProductIsRequirementCount(sID); iProduct++)
                {
                    Console.WriteLine("  Product requirement: " + oProxy.ProductIsRequirement(sID, iProduct));
                }
                bool bConfiguration = oProxy.SupportsConfiguration(sID);
                bool bUsageStatistics = oProxy.SupportsUsageStatistics(sID);
                Console.WriteLine("  SupportsConfiguration: " + bConfiguration + ", SupportsUsageStatistics: " + bUsageStatistics);
                if (bConfiguration)
                {
                    Console.WriteLine("  InvokeConfiguration: " + oProxy.InvokeConfiguration(0, sID, null));
                }
                if (bUsageStatistics)
                {
                    Console.WriteLine("  InvokeUsageStatistics: " + oProxy.InvokeUsageStatistics(0, sID, null));
                }
            }
            oProxy.UnloadAssemblies();
        }
    }
}
