/*
 * Hands out CP service objects and one shared model-information object, and reports whether a
 * region code is in the configured supported-region list. The model information and the region
 * list are each built on first use and then kept for the process. The region list comes from the
 * XML file named by the first child item of the ConfigCP plug-in node, loaded through
 * CryptAndZipUtilty.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Pritatro.CommonTool.ConfigManager;
using CMT.Utility;

namespace Pritatro.CommonTool.CPService
{
    /// <summary>
    /// This factory class is for manager CP model infors
    /// </summary>
    public static class CPServiceFactory
    {
        /// <summary>
        /// Created on the first read of CpModelInfor and then shared by every caller.
        /// </summary>
        private static ICpModelInfor cpModelInfor;

        /// <summary>
        /// This function create CPService Object
        /// </summary>
        /// <param name="version"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public static Interface.ICPServices CreateCPServices(string version ,string model)
        {
            return new CPServices(version, model);
        }

        public static ICpModelInfor CpModelInfor
        {
            get
            {
                try
                {
                    if (cpModelInfor == null)
                    {
                        cpModelInfor = new CpModelInforImp();
                    }
                    return cpModelInfor;
                }
                catch (CCustomException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Other failures are wrapped as error 18004. This includes the
                    // implementation's static constructor failing while it parses the config file.
                    // Custom exceptions pass through unchanged.
                    throw new CCustomException(CPErrorCode.ErrorCPModelVerInfor18004.ToString(), "build Model version infor error", ex);
                }
            }
        }

        //for region code
        private static ArrayList RegionList;

        /// <param name="regCode"></param>
        /// <returns></returns>
        public static bool IsRegionSupport(string regCode)
        {
            string eleConfigFile = "ConfigFile";
            string eleSupRegions = "SupportRegions";
            // Regions are read once into a local list that is published when full. If the config
            // file is absent, the list stays empty and every code is reported unsupported.
            if (RegionList == null)
            {
                ArrayList regions = new ArrayList();
                if (File.Exists(ConfigFilePath))
                {
                    XmlDocument doc = CryptAndZipUtilty.LoadXmlWhenDebugOrDecryptDecompressXml(ConfigFilePath);
                    // ChildNodes[1] takes the document's second top-level node as the root, so one
                    // node, such as an XML declaration, must come before it.
                    XmlNode docCpInforItem = doc.ChildNodes[1][eleConfigFile];
                    XmlNode regionNode = docCpInforItem[eleSupRegions];
                    foreach (XmlNode c in regionNode.ChildNodes)
                    {
                        if (c.NodeType == XmlNodeType.Element)
                        {
                            // Each element child adds the value of its first child node, normally
                            // its text. The Contains check below is exact and case-sensitive.
                            regions.Add(c.ChildNodes[0].Value);
                        }
                    }
                }
                RegionList = regions;
            }
            return RegionList.Contains(regCode);
        }


        private static string configFilePath;
        private static string ConfigFilePath
        {
            get
            {
                if (configFilePath == null)
                {
                    IPlugInTreeNode treeNode = PlugInTreeSingleton.PlugInTree.GetTreeNode(PlugInPath.ConfigCP);
                    if (treeNode == null) { throw new Exception(PlugInPath.ConfigCP + " not exist"); }
                    System.Collections.ArrayList items = treeNode.BuildChildItems(null);
                    // With no child items, an empty path is cached and File.Exists reports it
                    // absent. A missing tree node throws on every access.
                    if (items.Count == 0)
                        configFilePath = string.Empty;
                    else
                        configFilePath = items[0].ToString();
                }
                return configFilePath;
            }
        }

    }
}
