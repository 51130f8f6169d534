/*
 * Checks CWSELoader from the outside, as a host sees it. Each test copies WSECore.dll, and
 * SampleExtension.dll where needed, from the test output into a new temp folder, starts a loader
 * on it and asserts what the proxy returns. The private fields moRemoteLoader and moAppDomain are
 * read by reflection: the first to check the remote loader's lease, the second to check that a
 * failed Init leaves no domain behind. Other tests cover reloading after a dll is added, unloading
 * twice, and InitCom given a path written with backslashes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Lifetime;
using Xunit;

namespace WSECore.Tests
{
    // Each test goes through a new CWSELoader as a host does, on a new folder of its own.
    public class CWSELoaderTests
    {
        /// <summary>
        /// The sample's full class name, which the loader uses as its ID.
        /// </summary>
        private const string SAMPLE_ID = "SampleExtension.CSampleExtension";

        // A new folder name under the temp folder
        private static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens. The folder itself is not created
            // here.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }

        // Creates the folder if needed and copies the named dlls of the test output into it
        private static string CopyDlls(string sFolder, params string[] asDll)
        {
            Directory.CreateDirectory(sFolder);
            foreach (string sDll in asDll)
            {
                // File.Copy without overwrite throws if the dll is already in the folder, so each
                // name can be copied only once per folder.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sDll), Path.Combine(sFolder, sDll));
            }
            return sFolder;
        }

        // A private field of the loader, for what its members don't show
        private static object Field(object oLoader, string sName)
        {
            // Looks the field up by name on CWSELoader, so renaming that field breaks these
            // lookups.
            return typeof(CWSELoader).GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oLoader);
        }

        private static IBBWebServiceExtensionProxy InitLoader(string sFolder)
        {
            CWSELoader oLoader = new CWSELoader();
            oLoader.Init(sFolder);
            return oLoader;
        }

        [Fact]
        public void Init_LoadsTheExtensionInItsOwnDomain()
        {
            IBBWebServiceExtensionProxy oProxy = InitLoader(CopyDlls(NewFolder(), "WSECore.dll", "SampleExtension.dll"));

            Assert.Equal(1, oProxy.Count());
            Assert.Equal(SAMPLE_ID, oProxy.ID(0));
            Assert.Equal("Sample extension", oProxy.Name(SAMPLE_ID));
            Assert.Equal("SampleExtension.dll", oProxy.FileName(SAMPLE_ID));
            Assert.Equal("1.0.0.0", oProxy.Version(SAMPLE_ID));
            Assert.Equal(WSEExtensionTypes.Menu, oProxy.ExtensionType(SAMPLE_ID));
            Assert.Equal("", oProxy.ID(1));
            // The sample assembly must not appear in the test's own domain, which shows it was
            // loaded only in the loader's domain.
            Assert.DoesNotContain(AppDomain.CurrentDomain.GetAssemblies(), oAssembly => oAssembly.GetName().Name == "SampleExtension");
            // The loader outlives the five-minute lease that its domain gives by default
            Assert.True(((ILease)((MarshalByRefObject)Field(oProxy, "moRemoteLoader")).GetLifetimeService()).CurrentLeaseTime > TimeSpan.FromDays(1));

            // Without WSECore.dll the loader can't start, and its new domain is unloaded, not kept
            CWSELoader oFailed = new CWSELoader();
            // A folder created empty has no WSECore.dll, and Init is expected to throw
            // FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => oFailed.Init(CopyDlls(NewFolder())));
            Assert.Null(Field(oFailed, "moAppDomain"));
        }

        [Fact]
        public void MenuItemsAdditionalFilesAndRequirements_ReadBack()
        {
            IBBWebServiceExtensionProxy oProxy = InitLoader(CopyDlls(NewFolder(), "WSECore.dll", "SampleExtension.dll"));

            Assert.Equal(2, oProxy.MenuItemCount(SAMPLE_ID));
            Assert.Equal("Say goodbye", oProxy.MenuText(SAMPLE_ID, 1));
            Assert.Equal("GOODBYE", oProxy.MenuTag(SAMPLE_ID, 1));
            Assert.Equal(1, oProxy.AdditionalFileCount(SAMPLE_ID));
            Assert.Equal("SampleExtension.txt", oProxy.AdditionalFileName(SAMPLE_ID, 0));
            Assert.Equal(1, oProxy.ProductIsRequirementCount(SAMPLE_ID));
            Assert.Equal(1, oProxy.ProductIsRequirement(SAMPLE_ID, 0));
        }

        [Fact]
        public void InvokeAssemblyAndConfiguration_RunTheExtension()
        {
            IBBWebServiceExtensionProxy oProxy = InitLoader(CopyDlls(NewFolder(), "WSECore.dll", "SampleExtension.dll"));

            Assert.True(oProxy.InvokeAssembly(0, SAMPLE_ID, null, "data", oProxy.MenuTag(SAMPLE_ID, 0)));
            // "data" is oDataObject and the fifth argument is the menu tag. An unknown tag makes
            // the sample return false.
            Assert.False(oProxy.InvokeAssembly(0, SAMPLE_ID, null, "data", "NOT_A_TAG"));
            Assert.True(oProxy.SupportsConfiguration(SAMPLE_ID));
            Assert.True(oProxy.InvokeConfiguration(0, SAMPLE_ID, null));
        }

        [Fact]
        public void LoadAssemblies_FindsExtensionsAddedToTheFolder()
        {
            string sFolder = CopyDlls(NewFolder(), "WSECore.dll");
            IBBWebServiceExtensionProxy oProxy = InitLoader(sFolder);
            // WSECore.dll alone gives no extensions, since none of its types implements
            // IBBWebServiceExtension.
            Assert.Equal(0, oProxy.Count());

            CopyDlls(sFolder, "SampleExtension.dll");
            // Calling LoadAssemblies again rereads the folder and picks up the newly copied dll.
            oProxy.LoadAssemblies();
            Assert.Equal(1, oProxy.Count());
        }

        [Fact]
        public void UnloadAssemblies_DropsTheDomainOnce()
        {
            IBBWebServiceExtensionProxy oProxy = InitLoader(CopyDlls(NewFolder(), "WSECore.dll", "SampleExtension.dll"));

            oProxy.UnloadAssemblies();
            // After unloading, further calls are expected to throw NullReferenceException, and a
            // second UnloadAssemblies must not throw.
            Assert.Throws<NullReferenceException>(() => oProxy.Count());
            oProxy.UnloadAssemblies();
        }

        [Fact]
        public void InitCom_FindsTheWSEFolderWrittenInWindowsStyle()
        {
            string sParent = NewFolder();
            CopyDlls(Path.Combine(sParent, "WSE"), "WSECore.dll", "SampleExtension.dll");
            IBBWebServiceExtensionProxy oProxy = new CWSELoader();

            // The path is joined with a backslash, as a Windows client would write it, not with
            // Path.Combine.
            oProxy.InitCom(sParent + "\\WSE");
            Assert.Equal(1, oProxy.Count());

            // Only the folder named WSE becomes custom, where WSECore.dll is found here
            sParent = NewFolder();
            CopyDlls(Path.Combine(sParent, "wsetools", "custom"), "WSECore.dll");
            CopyDlls(Path.Combine(sParent, "wsetools", "WSE"), "SampleExtension.dll");
            oProxy = new CWSELoader();
            // WSECore.dll sits only in custom and the extension only in WSE, yet the loader is
            // expected to find one extension.
            oProxy.InitCom(sParent + "\\wsetools\\WSE");
            Assert.Equal(1, oProxy.Count());
        }
    }
}
