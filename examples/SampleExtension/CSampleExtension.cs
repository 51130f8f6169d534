/*
 * A minimal menu-type extension with two menu items, whose texts and tags are kept in parallel
 * arrays, and fixed answers for the other details. Its InvokeAssembly prints what it received and
 * reports whether the tag is one of its own.
 */
using System;
using WSECore;

namespace SampleExtension
{
    /// <summary>
    /// A sample extension that the host offers through two menu items.
    /// </summary>
    public class CSampleExtension : IBBWebServiceExtension
    {
        /// <summary>
        /// Index i of masMenuText is the label for the tag at index i of masMenuTag. The two arrays
        /// must keep the same length because MenuItemCount reads only the tag array.
        /// </summary>
        private static readonly string[] masMenuText = { "Say hello", "Say goodbye" };
        private static readonly string[] masMenuTag = { "HELLO", "GOODBYE" };

        public string Name() { return "Sample extension"; }
        public string Verbiage() { return "Greets whoever runs it from the menu."; }
        public string MoreInfoURL() { return ""; }
        public WSEExtensionTypes ExtensionType() { return WSEExtensionTypes.Menu; }
        public int MenuItemCount() { return masMenuTag.Length; }
        /// <summary>
        /// Indexes outside 0 to 1 throw IndexOutOfRangeException from the array.
        /// </summary>
        public string MenuText(int iMenuIndex) { return masMenuText[iMenuIndex]; }
        public string MenuTag(int iMenuIndex) { return masMenuTag[iMenuIndex]; }
        public int AdditionalFileCount() { return 1; }
        public string AdditionalFileName(int iFileIndex) { return "SampleExtension.txt"; }
        public int ProductIsRequirementCount() { return 1; }
        public int ProductIsRequirement(int i) { return 1; }
        /// <summary>
        /// Returns null because the type is Menu, so the host offers this extension through its
        /// menu items instead.
        /// </summary>
        public object ShellDocument() { return null; }
        public bool SupportsConfiguration() { return true; }
        public bool SupportsUsageStatistics() { return false; }

        public bool InvokeAssembly(int iHwnd, object oSC, object oDataObject, string sMenuTag, object oDoc)
        {
            Console.WriteLine("Sample extension: " + sMenuTag + " " + oDataObject);
            // Array.IndexOf gives -1 for an unknown tag. So "NOT_A_TAG" returns false, while
            // "HELLO" (index 0) returns true.
            return Array.IndexOf(masMenuTag, sMenuTag) >= 0;
        }

        public bool InvokeConfiguration(int iHwnd, object oSC)
        {
            Console.WriteLine("Sample extension: nothing to configure");
            return true;
        }

        /// <summary>
        /// Returns false, matching SupportsUsageStatistics.
        /// </summary>
        public bool InvokeUsageStatistics(int iHwnd, object oSC) { return false; }
    }
}
