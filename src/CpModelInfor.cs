/*
 * Loads the CP configuration XML once and serves the model, block, template and clone-field data
 * it holds. CpBlock and CpModel are plain holders of the text read from the file. The static
 * constructor of CpModelInforImp runs before the type's first use and reads the Blocks,
 * ModelTemps, Models and Clones sections, in that order, into the nested CpModelLib caches and a
 * clone table. Blocks must be loaded before Models because each model resolves its Block id
 * against the block cache. After loading, the public members only read these static caches, so
 * every instance sees the same data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Pritatro.CommonTool.ConfigManager;
using CMT.Utility;

namespace Pritatro.CommonTool.CPService
{
    /// <summary>
    /// Holds one Block entry from the configuration: an id plus several location and size pairs,
    /// all kept as the raw element text. Nothing in this file parses them as numbers.
    /// </summary>
    public class CpBlock
    {
        /// <summary>
        /// The empty-string defaults mean an unset value reads as "" rather than null. The loader
        /// sets every field from an element it requires.
        /// </summary>
        private string id = string.Empty;
        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        private string cpLocation = string.Empty;
        public string CpLocation
        {
            get { return cpLocation; }
            set { cpLocation = value; }
        }

        private string cpSize = string.Empty;
        public string CpSize
        {
            get { return cpSize; }
            set { cpSize = value; }
        }

        private string passwordLocation = string.Empty;
        public string PasswordLocation
        {
            get { return passwordLocation; }
            set { passwordLocation = value; }
        }

        private string passwordSize = string.Empty;
        public string PasswordSize
        {
            get { return passwordSize; }
            set { passwordSize = value; }
        }

        private string modelLocation = string.Empty;
        public string ModelLocation
        {
            get { return modelLocation; }
            set { modelLocation = value; }
        }

        private string modelSize = string.Empty;
        public string ModelSize
        {
            get { return modelSize; }
            set { modelSize = value; }
        }

        private string snLocation = string.Empty;
        public string SNLocation
        {
            get { return snLocation; }
            set { snLocation = value; }
        }

        private string snSize = string.Empty;
        public string SNSize
        {
            get { return snSize; }
            set { snSize = value; }
        }

        private string fwLocation = string.Empty;
        public string FWLocation
        {
            get { return fwLocation; }
            set { fwLocation = value; }
        }

        private string fwSize = string.Empty;
        public string FWSize
        {
            get { return fwSize; }
            set { fwSize = value; }
        }

        private string versionLocation = string.Empty;
        public string VersionLocation
        {
            get { return versionLocation; }
            set { versionLocation = value; }
        }

        private string versionSize = string.Empty;
        public string VersionSize
        {
            get { return versionSize; }
            set { versionSize = value; }
        }
    }

    /// <summary>
    /// This class contains the model/version set information.
    /// </summary>
    public class CpModel
    {
        /// <summary>
        /// Defaults to true. The loader only changes it when a model has a Display element, parsed
        /// with Convert.ToBoolean, which accepts only "true" or "false" in any letter case.
        /// </summary>
        private bool display = true;
        /// <summary>
        /// Key of the model cache. AddModel ignores a later model with the same ID, so the first
        /// one in the file wins.
        /// </summary>
        private string id = string.Empty;
        private string series = string.Empty;
        private string product = string.Empty;
        private string uv = string.Empty;
        private string region = string.Empty;
        private string clone = string.Empty;

        public string UV
        {
            get { return uv; }
            set { uv = value; }
        }

        public string Series
        {
            get { return series; }
            set { series = value; }
        }

        public string Region
        {
            get { return region; }
            set { region = value; }
        }

        public string Clone
        {
            get { return clone; }
            set { clone = value; }
        }


        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        public string Product
        {
            get { return product; }
            set { product = value; }
        }

        public bool Display
        {
            get { return display; }
            set { display = value; }
        }

        /// <summary>
        /// GetModel(name, version) compares this exactly and case-sensitively with the requested
        /// name. Template entries also set it.
        /// </summary>
        private string name = string.Empty;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Text of the Default element, read for both models and templates.
        /// </summary>
        private string defaultf = string.Empty;
        public string DefaultF
        {
            get { return defaultf; }
            set { defaultf = value; }
        }

        /// <summary>
        /// VerBegin and VerEnd are the inclusive bounds of the versions this model accepts.
        /// GetModel compares them as text after skipping a leading prefix.
        /// </summary>
        private string verBegin = string.Empty;
        public string VerBegin
        {
            get { return verBegin; }
            set { verBegin = value; }
        }

        private string verEnd = string.Empty;
        public string VerEnd
        {
            get { return verEnd; }
            set { verEnd = value; }
        }

        /// <summary>
        /// File name from the CP element. The loader joins it to the config file's directory to
        /// form SerFile.
        /// </summary>
        private string cp = string.Empty;
        public string Cp
        {
            get { return cp; }
            set { cp = value; }
        }

        /// <summary>
        /// Full path: the config file's directory, the platform separator, then Cp.
        /// </summary>
        private string serFile = string.Empty;
        public string SerFile
        {
            get { return serFile; }
            set { serFile = value; }
        }

        /// <summary>
        /// Looked up in the block cache by the model's Block id. It stays null when no block with
        /// that id was loaded.
        /// </summary>
        private CpBlock cpBlock;
        public CpBlock CpBlock
        {
            get { return cpBlock; }
            set { cpBlock = value; }
        }
    }

    /// <summary>
    /// This class provides the model information in CP operations.
    /// </summary>
    class CpModelInforImp : ICpModelInfor
    {
        //const variable to read the configuration xml file.
        private const string EleRoot = "Config";

        /// <summary>
        /// These names describe the expected layout: Config/ConfigFile holds Blocks/Block,
        /// ModelTemps/ModelTemp, Models/Model and Clones/Clone entries, each with the child
        /// elements named below.
        /// </summary>
        private const string EleConfigFile = "ConfigFile";

        private const string EleModels = "Models";

        private const string EleModel = "Model";

        private const string EleModelTemps = "ModelTemps";

        private const string EleModelTemp = "ModelTemp";

        private const string EleName = "Name";

        private const string EleID = "ID";
        private const string EleCP = "CP";

        private const string EleDefault = "Default";

        private const string EleVersion = "Version";
        private const string EleVerBegin = "VerBegin";

        private const string EleVerEnd = "VerEnd";

        private const string EleSeries = "Series";
        private const string EleProduct = "Product";
        private const string EleDisplay = "Display";
        private const string EleUV = "UV";
        private const string EleRegion = "Region";

        /// <summary>
        /// Children of each Block entry. The loader reads InnerText on each without a null check,
        /// so every one must be present.
        /// </summary>
        private const string EleBlocks = "Blocks";
        private const string EleBlock = "Block";
        private const string EleCpLocation = "CpLocation";
        private const string EleCpSize = "CpSize";
        private const string EleModelLocation = "ModelLocation";
        private const string EleModelSize = "ModelSize";
        private const string ElePasswordLocation = "PasswordLocation";
        private const string ElePasswordSize = "PasswordSize";
        private const string EleVersionLocation = "VersionLocation";
        private const string EleVersionSize = "VersionSize";
        private const string EleSNLocation = "SNLocation";
        private const string EleSNSize = "SNSize";
        private const string EleFWLocation = "FWLocation";
        private const string EleFWSize = "FWSize";

        /// <summary>
        /// Each Clone holds a Product with one or two Value elements and a Fields list whose Field
        /// entries each hold one or two Value elements.
        /// </summary>
        private const string EleClones = "Clones";
        private const string EleClone = "Clone";
        private const string EleField = "Field";
        private const string EleFields = "Fields";
        private const string EleValue = "Value";

        //the file contains the model infor.
        private static string configFilePath = null;
        private static object locker = new object();

        //for clone
        private static System.Collections.Hashtable cloneTable = new Hashtable();
        /// <summary>
        /// Resolved once, from the first child item of the ConfigCP plug-in node. An empty string
        /// is cached when the node has no items. A missing node throws, and since the static
        /// constructor reads this first, the type then fails to initialize.
        /// </summary>
        private static string ConfigFilePath
        {
            get
            {
                if (configFilePath == null)
                {
                    IPlugInTreeNode treeNode = PlugInTreeSingleton.PlugInTree.GetTreeNode(PlugInPath.ConfigCP);
                    if (treeNode == null) { throw new Exception(PlugInPath.ConfigCP + " not exist"); }
                    System.Collections.ArrayList items = treeNode.BuildChildItems(null);
                    if (items.Count == 0)
                        configFilePath = string.Empty;
                    else
                        configFilePath = items[0].ToString();
                }
                return configFilePath;
            }
        }

        /// <summary>
        /// static function to initilize and load the configuration xml.
        /// </summary>
        static CpModelInforImp()
        {
            // With no config file, every cache stays empty: model and block lookups return null,
            // the ID and block lists are empty arrays, and GetCloneTable returns null.
            if (File.Exists(ConfigFilePath))
            {
                // Any exception raised while loading or reading the document escapes the static
                // constructor. The first use of the type then fails with a
                // TypeInitializationException, and later uses fail the same way.
                XmlDocument doc = CryptAndZipUtilty.LoadXmlWhenDebugOrDecryptDecompressXml(ConfigFilePath);
                // SelectSingleNode with a plain name matches a child element, so the document
                // element must be named Config. A missing section returns a null node, and the
                // call made on it next throws.
                XmlNode docRoot = doc.SelectSingleNode(EleRoot);
                XmlNode docCpInforItem = docRoot.SelectSingleNode(EleConfigFile);
                XmlNode blocksNode = docCpInforItem.SelectSingleNode(EleBlocks);
                XmlNodeList blockNodeList = blocksNode.SelectNodes(EleBlock);
                foreach (XmlNode item in blockNodeList)
                {
                    // A block whose ID is already cached is skipped whole, so the first Block with
                    // a given ID wins.
                    if (CpModelLib.GetCpBlock(item.SelectSingleNode(EleID).InnerText) == null)
                    {
                        CpBlock block = new CpBlock();
                        block.ID = item.SelectSingleNode(EleID).InnerText;
                        block.CpLocation = item.SelectSingleNode(EleCpLocation).InnerText;
                        block.CpSize = item.SelectSingleNode(EleCpSize).InnerText;
                        block.PasswordLocation = item.SelectSingleNode(ElePasswordLocation).InnerText;
                        block.PasswordSize = item.SelectSingleNode(ElePasswordSize).InnerText;
                        block.ModelLocation = item.SelectSingleNode(EleModelLocation).InnerText;
                        block.ModelSize = item.SelectSingleNode(EleModelSize).InnerText;
                        block.SNLocation = item.SelectSingleNode(EleSNLocation).InnerText;
                        block.SNSize = item.SelectSingleNode(EleSNSize).InnerText;
                        block.FWLocation = item.SelectSingleNode(EleFWLocation).InnerText;
                        block.FWSize = item.SelectSingleNode(EleFWSize).InnerText;
                        block.VersionLocation = item.SelectSingleNode(EleVersionLocation).InnerText;
                        block.VersionSize = item.SelectSingleNode(EleVersionSize).InnerText;
                        CpModelLib.AddCpBlock(block);
                    }
                }
                XmlNode tempsNode = docCpInforItem.SelectSingleNode(EleModelTemps);
                XmlNodeList tempNodeList = tempsNode.SelectNodes(EleModelTemp);
                // Template entries only get ID, Default, Name and Series. They are appended to a
                // plain list with no duplicate check.
                foreach (XmlNode item in tempNodeList)
                {
                    CpModel mod = new CpModel();
                    mod.ID = item.SelectSingleNode(EleID).InnerText;
                    mod.DefaultF = item.SelectSingleNode(EleDefault).InnerText;
                    mod.Name = item.SelectSingleNode(EleName).InnerText;
                    mod.Series = item.SelectSingleNode(EleSeries).InnerText;
                    CpModelLib.AvailableTempFileList.Add(mod);
                }

                XmlNode modelsNode = docCpInforItem.SelectSingleNode(EleModels);
                XmlNodeList models = modelsNode.SelectNodes(EleModel);
                // Models are read after the blocks so that the Block lookup below can find them.
                foreach (XmlNode item in models)
                {
                    CpModel mod = new CpModel();
                    mod.ID = item.SelectSingleNode(EleID).InnerText;
                    mod.Name = item.SelectSingleNode(EleName).InnerText;
                    mod.DefaultF = item.SelectSingleNode(EleDefault).InnerText;
                    mod.VerBegin = item.SelectSingleNode(EleVerBegin).InnerText;
                    mod.VerEnd = item.SelectSingleNode(EleVerEnd).InnerText;
                    mod.Cp = item.SelectSingleNode(EleCP).InnerText;
                    // For example, a config file in directory D with a CP value of F gives D, then
                    // the separator, then F.
                    mod.SerFile = Path.GetDirectoryName(ConfigFilePath) + Path.DirectorySeparatorChar + mod.Cp;
                    mod.Product = item.SelectSingleNode(EleProduct).InnerText;
                    mod.Series = item.SelectSingleNode(EleSeries).InnerText;
                    // An unknown Block id leaves CpBlock null instead of failing.
                    mod.CpBlock = CpModelLib.GetCpBlock(item.SelectSingleNode(EleBlock).InnerText);
                    // Display is the only optional element here; every other element read for a
                    // model must exist.
                    if (item.SelectSingleNode(EleDisplay) != null)
                    {
                        mod.Display = Convert.ToBoolean(item.SelectSingleNode(EleDisplay).InnerText);
                    }
                    mod.UV = item.SelectSingleNode(EleUV).InnerText;
                    mod.Region = item.SelectSingleNode(EleRegion).InnerText;
                    mod.Clone = item.SelectSingleNode(EleClone).InnerText;
                    CpModelLib.AddModel(mod);
                }
                XmlNode clonesNode = docCpInforItem.SelectSingleNode(EleClones);
                XmlNodeList clonesList = clonesNode.SelectNodes(EleClone);

                // Each Clone yields one or two entries in cloneTable, keyed by product pair. Each
                // entry maps a field name to its counterpart name.
                foreach (XmlNode item in clonesList)
                {
                    XmlNode product = item.SelectSingleNode(EleProduct);
                    XmlNodeList productList = product.SelectNodes(EleValue);
                    string key = string.Empty;
                    string otherKey = string.Empty;
                    // One product value P gives the key "P.P". Two values A and B give "A.B" for
                    // the forward map and "B.A" for the reverse one. A Clone with no values or
                    // with more than two is skipped.
                    if (productList.Count == 1)
                    {
                        key = productList.Item(0).InnerText + "." + productList.Item(0).InnerText;
                    }
                    else if (productList.Count == 2)
                    {
                        key = productList.Item(0).InnerText + "." + productList.Item(1).InnerText;
                        otherKey = productList.Item(1).InnerText + "." + productList.Item(0).InnerText;
                    }
                    else
                    {
                        continue;
                    }
                    XmlNode fields = item.SelectSingleNode(EleFields);
                    XmlNodeList fieldList = fields.SelectNodes(EleField);
                    // A key already added by an earlier Clone keeps its first map, and this
                    // Clone's fields are not used for it.
                    if (!cloneTable.ContainsKey(key))
                    {
                        Dictionary<string, string> dic = new Dictionary<string, string>();
                        foreach (XmlNode field in fieldList)
                        {
                            XmlNodeList valueList = field.SelectNodes(EleValue);
                            // Forward map: a Field with values a and b adds a to b, and a single
                            // value a adds a to a. A repeated first value keeps its first mapping.
                            // A Field with more than two values adds nothing.
                            if (!dic.ContainsKey(valueList.Item(0).InnerText))
                            {
                                if (valueList.Count == 1)
                                {
                                    dic.Add(valueList.Item(0).InnerText, valueList.Item(0).InnerText);
                                }
                                else if (valueList.Count == 2)
                                {
                                    dic.Add(valueList.Item(0).InnerText, valueList.Item(1).InnerText);
                                }
                            }
                        }
                        cloneTable.Add(key, dic);
                    }
                    // The reverse map is built only for two-product Clones, from the same fields
                    // with each pair swapped.
                    if (!string.IsNullOrEmpty(otherKey) && !cloneTable.ContainsKey(otherKey))
                    {
                        Dictionary<string, string> dic = new Dictionary<string, string>();
                        foreach (XmlNode field in fieldList)
                        {
                            XmlNodeList valueList = field.SelectNodes(EleValue);
                            // With two values, the duplicate check uses the second value, which is
                            // the key added below. For products X and Y and a field a, b, "X.Y"
                            // maps a to b and "Y.X" maps b to a.
                            if (!dic.ContainsKey(valueList.Item(valueList.Count == 2 ? 1 : 0).InnerText))
                            {
                                if (valueList.Count == 1)
                                {
                                    dic.Add(valueList.Item(0).InnerText, valueList.Item(0).InnerText);
                                }
                                else if (valueList.Count == 2)
                                {
                                    dic.Add(valueList.Item(1).InnerText, valueList.Item(0).InnerText);
                                }
                            }
                        }
                        cloneTable.Add(otherKey, dic);
                    }
                }
            }
        }

        /// <summary>
        /// To implement the interface, get Cp Model object by name and version.
        /// </summary>
        /// <param name="model">The Model name.</param>
        /// <param name="version">The Version.</param>
        /// <returns></returns>
        public CpModel GetCpModel(string model, string version)
        {
            // Delegates to the name-and-version search in CpModelLib. The result is null when no
            // model with that name covers the version.
            return CpModelLib.GetModel(model, version);
        }

        /// <summary>
        /// To implement the interface, get Cp Model object by id .
        /// </summary>
        /// <param name="id">The Id.</param>
        /// <returns></returns>
        public CpModel GetCpModel(string id)
        {
            // Exact lookup by model ID; null for an unknown ID.
            return CpModelLib.GetModel(id);
        }

        /// <summary>
        /// Exact lookup by block ID; null for an unknown ID.
        /// </summary>
        public CpBlock GetCpBlockById(string id)
        {
            return CpModelLib.GetCpBlock(id);
        }

        /// <summary>
        /// Goes through the model. The result is null when the model ID is unknown or the model's
        /// Block id matched no loaded block.
        /// </summary>
        public CpBlock GetCpBlockByModelId(string id)
        {
            CpModel mod = CpModelLib.GetModel(id);
            if (mod != null)
            {
                return mod.CpBlock;
            }
            return null;
        }


        /// <summary>
        /// read-only, the available model IDs.
        /// </summary>
        public string[] AvailableIdList
        {
            get
            {
                // A new array is built on each read, so a caller can change it without touching
                // the cache.
                return CpModelLib.AvailableIdList;
            }
        }

        public string[] AvailableBlockList
        {
            get
            {
                return CpModelLib.AvailableBlockList;
            }
        }

        public List<CpModel> AvailableTempFileList
        {
            get
            {
                // Returns the cached list itself, not a copy, so a caller's additions or removals
                // are seen by every later reader.
                return CpModelLib.AvailableTempFileList;
            }
        }

        /// <param name="id"></param>
        /// <returns></returns>
        public IDictionary<string, string> GetCloneTable(string id)
        {
            // Expects a product-pair key such as "A.B". Returns the shared dictionary, or null
            // when no Clone produced that key.
            if(cloneTable.ContainsKey(id))
                return cloneTable[id] as IDictionary<string, string>;
            return null;
        }

        #region CpModel Lib
        /// <summary>
        /// static class for processing model operation.
        /// </summary>
        static class CpModelLib
        {
            //hashtable to cache model objects, <id,CpModel>
            private static IDictionary<string, CpModel> dicModel = new Dictionary<string, CpModel>();

            //hashtable to cache cp blocks.<block id,CpBlock>
            private static IDictionary<string, CpBlock> dicBlock = new Dictionary<string, CpBlock>();

            /// <summary>
            /// Filled only by the static constructor from the ModelTemps section.
            /// </summary>
            private static List<CpModel> tempFileList = new List<CpModel>();
            /// <summary>
            /// static field for saving available cp files.
            /// </summary>
            public static List<CpModel> AvailableTempFileList
            {
                get
                {
                    return tempFileList;
                }
            }

            /// <summary>
            /// static field for saving available model IDs
            /// </summary>
            public static string[] AvailableIdList
            {
                get
                {
                    // The array is sized from dicModel.Count and filled from its values. AddModel
                    // keys each model by its ID, so each cached ID appears once, in the
                    // dictionary's enumeration order.
                    string[] idList = new string[dicModel.Count];
                    int i = 0;
                    foreach (CpModel item in dicModel.Values)
                    {
                        idList[i++] = item.ID;
                    }
                    return idList;
                }
            }

            public static string[] AvailableBlockList
            {
                get
                {
                    // Same pattern for blocks, which AddCpBlock keys by block ID.
                    string[] blockList = new string[dicBlock.Count];
                    int i = 0;
                    foreach (CpBlock item in dicBlock.Values)
                    {
                        blockList[i++] = item.ID;
                    }
                    return blockList;
                }
            }

            /// <summary>
            /// Guards only the Add calls below; the ContainsKey checks and all reads run outside
            /// it.
            /// </summary>
            private static object locker = new object();
            /// <summary>
            /// Add the model object into cache.
            /// </summary>
            /// <param name="model">The model object</param>
            public static void AddModel(CpModel model)
            {
                if (!dicModel.ContainsKey(model.ID))
                {
                    lock (locker)
                    {
                        dicModel.Add(model.ID, model);
                    }
                }
            }

            /// <summary>
            /// Get model object by id.
            /// </summary>
            /// <param name="id">The id</param>
            /// <returns>The model object.</returns>
            public static CpModel GetModel(string id)
            {
                if (dicModel.ContainsKey(id))
                    return dicModel[id];
                return null;
            }

            /// <summary>
            /// Get model object by version.
            /// </summary>
            /// <param name="name">The model name.</param>
            /// <param name="version">The version string.</param>
            /// <returns>The model object.</returns>
            public static CpModel GetModel(string name, string version)
            {
                // The requested version is upper-cased, then a leading "CP", or else one leading
                // character, is skipped. The same number of characters is skipped from each
                // model's bounds.
                version = version.ToUpper();
                int startIndex = version.StartsWith("CP") ? 2 : 1;
                foreach (CpModel item in dicModel.Values)
                {
                    // Models are scanned in the dictionary's enumeration order. The first one
                    // whose name matches and whose range holds the version is returned.
                    if (item.Name == name)
                    {
                        // Each bound and the version need at least startIndex characters, or
                        // Substring throws ArgumentOutOfRangeException.
                        string vs = item.VerBegin.ToUpper();
                        string ve = item.VerEnd.ToUpper();
                        // Bounds are inclusive and compared as text, ignoring case, not as
                        // numbers. "CP0105" falls within "CP0100" to "CP0199" because "0105" lies
                        // between "0100" and "0199", while "R10" sorts before "R9".
                        if (string.Compare(version.Substring(startIndex), vs.Substring(startIndex), true) >= 0
                            && string.Compare(version.Substring(startIndex), ve.Substring(startIndex), true) <= 0)
                        {
                            return item;
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Add the CP block into cache.
            /// </summary>
            /// <param name="block">The block information.</param>
            public static void AddCpBlock(CpBlock block)
            {
                // A block whose ID is already cached is ignored, as in the loader's own check
                // before calling this.
                if (!dicBlock.ContainsKey(block.ID))
                {
                    lock (locker)
                    {
                        dicBlock.Add(block.ID, block);
                    }
                }

            }

            /// <summary>
            /// Get the CP block information.
            /// </summary>
            /// <param name="id">The CP block id.</param>
            /// <returns>THe CP block object.</returns>
            public static CpBlock GetCpBlock(string id)
            {
                // Returns null for an unknown ID. The loader relies on this to spot new blocks,
                // and models get a null CpBlock for an unknown Block id.
                if (dicBlock.ContainsKey(id))
                    return dicBlock[id];
                return null;
            }
        }
        #endregion
    }
}
