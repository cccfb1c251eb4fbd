using System.Collections.Generic;
using Pritatro.CommonTool.ConfigManager;
using CMT.Utility;
namespace Pritatro.CommonTool.CPService
{
    /// <summary>
    /// This is the factory for building CpService extender.
    /// </summary>
    public static class CpServiceExtFactory
    {
        private static IList<ICpServiceExt> exts = new List<ICpServiceExt>();
        /// <summary>
        /// This function builds some CpSerExt object which reside in IPlugInTreeNode 
        /// which refer to CpServiceExt attribute from Plug-In manager.
        /// </summary>
        /// <returns></returns>
        public static IList<ICpServiceExt> CreateInstance()
        {
            // The list is built once and then shared with every caller. If the plug-in tree gave
            // no extensions, the next call asks the tree again.
            if (exts.Count > 0)
                return exts;

            IPlugInTreeNode treeNode = PlugInTreeSingleton.PlugInTree.GetTreeNode(PlugInPath.CPServiceExt); 
            if(treeNode == null)
                return exts;
            // Each item under the CpServiceExt path must implement ICpServiceExt, or the foreach
            // cast throws InvalidCastException.
            System.Collections.ArrayList extItems = treeNode.BuildChildItems(null);
            foreach (ICpServiceExt ext in extItems)
            {
                exts.Add( ext );                
            }
            return exts; 
        }
    }
}
