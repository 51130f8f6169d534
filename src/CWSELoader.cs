using System;
using System.Runtime.Remoting.Lifetime;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;

namespace WSECore
{
    /// <summary>
    /// COM-visible entry point. The Guid fixes the class ID that COM clients register and create,
    /// so changing it breaks existing registrations.
    /// </summary>
    [ComVisible(true)]
    [Guid("374187F7-703A-47c4-A853-269F32B8FF58")]
    public class CWSELoader : IBBWebServiceExtensionProxy 
    {
        // Our internal access to the remote assembly, see IBBWebServiceExtensionProxy for documentation
        private CRemoteLoader moRemoteLoader;
        private IBBWebServiceExtensionProxy moRemoteLoaderProxy;
        private AppDomain moAppDomain;


        public CWSELoader()
        {
        }

        private AppDomain _moAppListen;
        /// <summary>
        /// The setter removes the handler from the old domain before adding it to the new one.
        /// InitRemoteLoader assigns CurrentDomain on every reload, and without this the same
        /// handler would be attached again each time.
        /// </summary>
        private AppDomain moAppListen
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_moAppListen != null)
                {
                    _moAppListen.AssemblyResolve -= new ResolveEventHandler(moAppListen_AssemblyResolve);
                }
                _moAppListen = value;
                if (_moAppListen != null)
                {
                    _moAppListen.AssemblyResolve += new ResolveEventHandler(moAppListen_AssemblyResolve);
                }
            }

            get
            {
                return _moAppListen;
            }
        }

        #region Configuration

        // State of the loading process, true = loaded
        private bool mbLoadedState;
        private string msWSEFolder;
        private bool mbCOMClient;

        /// <summary>
        /// Hidden from COM; COM clients call InitCom, which selects the \custom ApplicationBase and
        /// the COM friendly name.
        /// </summary>
        [ComVisible(false)]
        public void Init(String sWSEFolder)
        {
            mbCOMClient = false;
            msWSEFolder = sWSEFolder;
            InitRemoteLoader();

        }

        #endregion

        #region IBBWebServiceExtensionProxy Members

        /// <summary>
        /// Every forwarding member needs Init, InitCom or LoadAssemblies to have run first. Before
        /// that, or after UnloadAssemblies, the proxy is null.
        /// </summary>
        int IBBWebServiceExtensionProxy.AdditionalFileCount(string sId)
        {
            return moRemoteLoaderProxy.AdditionalFileCount(sId);
        }

        string IBBWebServiceExtensionProxy.AdditionalFileName(string sId, int iFileIndex)
        {
            return moRemoteLoaderProxy.AdditionalFileName(sId, iFileIndex);
        }

        int IBBWebServiceExtensionProxy.Count()
        {
            return moRemoteLoaderProxy.Count();
        }

        WSEExtensionTypes IBBWebServiceExtensionProxy.ExtensionType(string sID)
        {
            return moRemoteLoaderProxy.ExtensionType(sID);
        }

        string IBBWebServiceExtensionProxy.FileName(string sID)
        {
            return moRemoteLoaderProxy.FileName(sID);
        }

        string IBBWebServiceExtensionProxy.ID(int i)
        {
            try
            {
                return moRemoteLoaderProxy.ID(i);
            }
            catch (Exception)
            {
                // Unlike the other members, any failure here, such as an index past Count, gives
                // an empty ID instead of an exception.
                return "";
            }
        }

        void IBBWebServiceExtensionProxy.InitCom(string sWSEFolder)
        {
            msWSEFolder = sWSEFolder;
            mbCOMClient = true;
            InitRemoteLoader();
        }

        bool IBBWebServiceExtensionProxy.InvokeAssembly(int iHwnd, string sID, object oSC, object oDataObject = null, string sMenuTag = "", object oDoc = null)
        {
            return moRemoteLoaderProxy.InvokeAssembly(iHwnd, sID, oSC, oDataObject, sMenuTag, oDoc);
        }

        bool IBBWebServiceExtensionProxy.InvokeConfiguration(int iHwnd, string sID, object oSC)
        {
            return moRemoteLoaderProxy.InvokeConfiguration(iHwnd, sID, oSC);
        }

        bool IBBWebServiceExtensionProxy.InvokeUsageStatistics(int iHwnd, string sID, object oSC)
        {
            return moRemoteLoaderProxy.InvokeUsageStatistics(iHwnd, sID, oSC);
        }

        void IBBWebServiceExtensionProxy.LoadAssemblies()
        {
            // Builds a whole new domain and unloads any existing one first.
            InitRemoteLoader();
        }

        int IBBWebServiceExtensionProxy.MenuItemCount(string sID)
        {
            return moRemoteLoaderProxy.MenuItemCount(sID);
        }

        string IBBWebServiceExtensionProxy.MenuTag(string sID, int iMenuIndex)
        {
            return moRemoteLoaderProxy.MenuTag(sID, iMenuIndex);
        }

        string IBBWebServiceExtensionProxy.MenuText(string sID, int iMenuIndex)
        {
            return moRemoteLoaderProxy.MenuText(sID, iMenuIndex);
        }

        string IBBWebServiceExtensionProxy.MoreInfoURL(string sID)
        {
            return moRemoteLoaderProxy.MoreInfoURL(sID);
        }

        string IBBWebServiceExtensionProxy.Name(string sID)
        {
            return moRemoteLoaderProxy.Name(sID);
        }

        int IBBWebServiceExtensionProxy.ProductIsRequirementCount(string sID)
        {
            return moRemoteLoaderProxy.ProductIsRequirementCount(sID);
        }

        int IBBWebServiceExtensionProxy.ProductIsRequirement(string sID, int i)
        {
            return moRemoteLoaderProxy.ProductIsRequirement(sID, i);
        }

        object IBBWebServiceExtensionProxy.ShellDocument(string sID)
        {
            return moRemoteLoaderProxy.ShellDocument(sID);
        }

        bool IBBWebServiceExtensionProxy.SupportsConfiguration(string sID)
        {
            return moRemoteLoaderProxy.SupportsConfiguration(sID);
        }

        bool IBBWebServiceExtensionProxy.SupportsUsageStatistics(string sID)
        {
            return moRemoteLoaderProxy.SupportsUsageStatistics(sID);
        }

        void IBBWebServiceExtensionProxy.UnloadAssemblies()
        {
            if (mbLoadedState && moAppDomain != null)
            {
                try
                {
                    // Call out to him, and tell him to release his assembly catalog
                    moRemoteLoaderProxy.UnloadAssemblies();
                    // Now Nuke the whole app domain!
                    AppDomain.Unload(moAppDomain);
                    // References into the unloaded domain can no longer be used, so they are
                    // dropped. Calls before a new load then fail with a null reference.
                    moAppDomain = null;
                    moRemoteLoader = null;
                    moRemoteLoaderProxy = null;
                    mbLoadedState = false;
                }
                catch (CannotUnloadAppDomainException)
                {
                    // This could happen if the assemblies are still writelocked, so we'll just fail silently here.
                    // The domain stays loaded, so its catalog is loaded again and a later call can retry.
                    moRemoteLoaderProxy.LoadAssemblies();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        string IBBWebServiceExtensionProxy.Verbiage(string sID)
        {
            return moRemoteLoaderProxy.Verbiage(sID);
        }

        string IBBWebServiceExtensionProxy.Version(string sID)
        {
            return moRemoteLoaderProxy.Version(sID);
        }

        #endregion

        private void InitRemoteLoader()
        {
            AppDomainSetup oSetup;
            string sFriendlyName;

            try
            {
                // XP's firewall will kill a remote object if it's on the network (which we assume accurately to be the case)
                // after 3 minutes of inactivity.  So we'll set the LeaseTime to a year.
                LifetimeServices.LeaseTime = TimeSpan.FromDays(365);
                // These settings can only be set once per application domain, and later calls
                // throw. The empty catch keeps the first values when the loader is reinitialized.
                LifetimeServices.RenewOnCallTime = TimeSpan.FromMinutes(999);
            }
            catch (Exception)
            {
            }
            // If we're maintaining an existing AppDomain, let's unload it first.
            if (moAppDomain != null)
            {
                ((IBBWebServiceExtensionProxy)this).UnloadAssemblies();
            }
            // We need to reload the loader each time we cleanup the AppDomain or else IIS hangs onto the last AppDomain
            moAppListen = AppDomain.CurrentDomain;
            oSetup = new AppDomainSetup();
            // Need to use the \\custom\\ rather than \\WSE\\ for the ApplicationBase.
            if (mbCOMClient)
            {
                // Lowercases the whole path and replaces every folder named "wse" in it. For example,
                // "C:\App\WSE" becomes "c:\app\custom\", and "C:\wsetools\WSE" becomes "c:\wsetools\custom\".
                oSetup.ApplicationBase = Strings.Replace(Strings.LCase(msWSEFolder) + "\\", "\\wse\\", "\\custom\\");
                oSetup.PrivateBinPath = msWSEFolder;
            }
            else
            {
                oSetup.ApplicationBase = msWSEFolder;
            }

            oSetup.ApplicationName = "WSE_REMOTE_LOADER";

            if (mbCOMClient)
            {
                sFriendlyName = "RE7Loader";
            }
            else
            {
                sFriendlyName = "WebServiceLoader";
            }

            moAppDomain = AppDomain.CreateDomain(sFriendlyName, null, oSetup);
            try
            {
                // The new domain must be able to find WSECore from its ApplicationBase or
                // PrivateBinPath.
                moRemoteLoader = (CRemoteLoader)moAppDomain.CreateInstanceAndUnwrap("WSECore", "WSECore.CRemoteLoader");
                // The LeaseTime set above holds in this domain only, so the loader's own lease is renewed to a year
                ((ILease)moRemoteLoader.GetLifetimeService()).Renew(TimeSpan.FromDays(365));
                moRemoteLoader.Init(msWSEFolder);
            }
            catch (Exception ex)
            {
                // Without its loader the new domain is of no use, so it is unloaded first
                AppDomain.Unload(moAppDomain);
                moAppDomain = null;
                throw ex;
            }
            if (moRemoteLoader != null)
            {
                // Upcast him to the proxy copy of him
                moRemoteLoaderProxy = moRemoteLoader;
            }
            mbLoadedState = true;
        }

        /// <summary>
        /// Returns the assembly already loaded here when the runtime cannot find it by name, for
        /// example when the proxy created in the other domain is cast to CRemoteLoader. It only
        /// answers for that exact full name; every other request gets null and keeps failing
        /// normally.
        /// </summary>
        private Assembly moAppListen_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.Name == typeof(CRemoteLoader).Assembly.FullName)
            {
                return typeof(CRemoteLoader).Assembly;
            }
            else
            {
                return null;
            }
        }
    }
}
