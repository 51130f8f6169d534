/*
 * Keeps one instance of each extension class found in a folder's dlls and forwards each proxy call
 * to the instance whose class full name matches the given ID. Init stores the folder and fills the
 * catalog through LoadAssemblies, so it must come before any lookup. LoadAssemblies can be called
 * again to rebuild the catalog, and UnloadAssemblies empties it. Most members look the extension
 * up by ID and return its answer; ID, FileName and Version are read from the class and its
 * assembly instead. Deriving from MarshalByRefObject lets callers in another AppDomain reach this
 * object through a proxy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace WSECore
{
    /// <summary>
    /// Created by CWSELoader inside the extensions' own AppDomain. Loads the extension assemblies of
    /// the folder and answers for them; see IBBWebServiceExtensionProxy.
    /// </summary>
    public class CRemoteLoader : MarshalByRefObject, IBBWebServiceExtensionProxy
    {
        /// <summary>
        /// Must be set by Init before LoadAssemblies runs, since that method reads the folder from
        /// here.
        /// </summary>
        private string msWSEFolder;
        // The assembly catalog: one instance of each extension class, in load order
        private List<IBBWebServiceExtension> moExtensions = new List<IBBWebServiceExtension>();

        public void Init(String sWSEFolder)
        {
            msWSEFolder = sWSEFolder;
            LoadAssemblies();
        }

        // An extension's ID is its class's full name
        private IBBWebServiceExtension Extension(string sID)
        {
            // First throws InvalidOperationException when no extension has this ID. If two loaded
            // classes share a full name, the one loaded earlier wins.
            return moExtensions.First(oExtension => oExtension.GetType().FullName == sID);
        }

        public int AdditionalFileCount(string sId)
        {
            return Extension(sId).AdditionalFileCount();
        }

        public string AdditionalFileName(string sId, int iFileIndex)
        {
            return Extension(sId).AdditionalFileName(iFileIndex);
        }

        public int Count()
        {
            return moExtensions.Count;
        }

        public WSEExtensionTypes ExtensionType(string sID)
        {
            return Extension(sID).ExtensionType();
        }

        public string FileName(string sID)
        {
            // For the sample this is "SampleExtension.dll", the file name without its folder.
            return Path.GetFileName(Extension(sID).GetType().Assembly.Location);
        }

        public string ID(int i)
        {
            // Indexes follow load order. The list indexer throws for any i outside 0 to Count() -
            // 1.
            return moExtensions[i].GetType().FullName;
        }

        public void InitCom(string sWSEFolder)
        {
            // CWSELoader has already set up the domain for a COM client
            Init(sWSEFolder);
        }

        public bool InvokeAssembly(int iHwnd, string sID, object oSC, object oDataObject = null, string sMenuTag = "", object oDoc = null)
        {
            return Extension(sID).InvokeAssembly(iHwnd, oSC, oDataObject, sMenuTag, oDoc);
        }

        public bool InvokeConfiguration(int iHwnd, string sID, object oSC)
        {
            return Extension(sID).InvokeConfiguration(iHwnd, oSC);
        }

        public bool InvokeUsageStatistics(int iHwnd, string sID, object oSC)
        {
            return Extension(sID).InvokeUsageStatistics(iHwnd, oSC);
        }

        public void LoadAssemblies()
        {
            // Clearing first makes a second call rebuild the catalog rather than add a second
            // instance of each class.
            moExtensions.Clear();
            // Only *.dll files directly in the folder are read. They are sorted by file name with
            // an ordinal comparison, so the load order, and with it ID(i), does not depend on the
            // file system. For example, "B.dll" comes before "a.dll".
            foreach (string sFile in Directory.GetFiles(msWSEFolder, "*.dll").OrderBy(sPath => Path.GetFileName(sPath), StringComparer.Ordinal))
            {
                foreach (Type oType in Assembly.LoadFrom(sFile).GetExportedTypes())
                {
                    // WSECore.dll is loaded from the folder too. Its interfaces are not classes,
                    // and CRemoteLoader implements only the proxy interface, so none of its types
                    // is added.
                    if (oType.IsClass && !oType.IsAbstract && typeof(IBBWebServiceExtension).IsAssignableFrom(oType))
                    {
                        // Activator.CreateInstance needs a public parameterless constructor.
                        // Without one it throws, and the rest of the folder is not loaded.
                        moExtensions.Add((IBBWebServiceExtension)Activator.CreateInstance(oType));
                    }
                }
            }
        }

        public int MenuItemCount(string sID)
        {
            return Extension(sID).MenuItemCount();
        }

        public string MenuTag(string sID, int iMenuIndex)
        {
            return Extension(sID).MenuTag(iMenuIndex);
        }

        public string MenuText(string sID, int iMenuIndex)
        {
            return Extension(sID).MenuText(iMenuIndex);
        }

        public string MoreInfoURL(string sID)
        {
            return Extension(sID).MoreInfoURL();
        }

        public string Name(string sID)
        {
            return Extension(sID).Name();
        }

        public int ProductIsRequirementCount(string sID)
        {
            return Extension(sID).ProductIsRequirementCount();
        }

        public int ProductIsRequirement(string sID, int i)
        {
            return Extension(sID).ProductIsRequirement(i);
        }

        public object ShellDocument(string sID)
        {
            return Extension(sID).ShellDocument();
        }

        public bool SupportsConfiguration(string sID)
        {
            return Extension(sID).SupportsConfiguration();
        }

        public bool SupportsUsageStatistics(string sID)
        {
            return Extension(sID).SupportsUsageStatistics();
        }

        public void UnloadAssemblies()
        {
            // Releases the assembly catalog; CWSELoader then unloads the whole domain
            moExtensions.Clear();
        }

        public string Verbiage(string sID)
        {
            return Extension(sID).Verbiage();
        }

        public string Version(string sID)
        {
            return Extension(sID).GetType().Assembly.GetName().Version.ToString();
        }
    }
}
