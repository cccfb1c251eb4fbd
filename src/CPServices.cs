using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using Pritatro.CommonTool.CpCore;
using Pritatro.CommonTool.CPService.Interface;
using Pritatro.CommonTool.DL.Interface;
using CMT.Utility;

namespace Pritatro.CommonTool.CPService
{
    /// <summary>
    /// This class is the CP service, it provided some methods for use.
    /// </summary>
    public class CPServices : Interface.ICPServices, IDisposable
    {
        /// <summary>
        /// This pool is shared by every CPServices instance. It holds one deserialized codeplug per
        /// configured model ID and is filled by Start().
        /// </summary>
        private static Dictionary<string, ICodeplug> CodeplugPool = new Dictionary<string, ICodeplug>();
        private ICodeplug codeplug;
        /// <summary>
        /// Every instance gets the same list object that CpServiceExtFactory caches.
        /// </summary>
        private IList<ICpServiceExt> exts = CpServiceExtFactory.CreateInstance();
        private string version;
        private string model;
        private string id;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="version"></param>
        /// <param name="model"></param>
        public CPServices(string version, string model)
        {
            this.version = version;
            this.model = model;
            // id stays null when no configured model matches this name and version.
            CpModel mod = CPServiceFactory.CpModelInfor.GetCpModel(model, version);
            if( mod != null ) 
                id = mod.ID;
        }

        /// <summary>
        /// This method should be call at program start.
        /// Firstly,read all available model and version from xml file, 
        /// then load all codeplug file, thirdly store the codeplug and codeplug layout index into cache.
        /// </summary>
        public void Start()
        {
            // Each configured model is deserialized once. IDs already in the pool are skipped, so
            // a repeated call only loads what is missing.
            foreach (string availableId in CPServiceFactory.CpModelInfor.AvailableIdList)
            {
                if (!CodeplugPool.ContainsKey(availableId))
                {
                    CpModel mod = CPServiceFactory.CpModelInfor.GetCpModel(availableId);
                    if (mod == null)
                        throw new CCustomException(CPErrorCode.ErrorCPModelVerInfor18004.ToString(),
                           string.Format("Start CPServices error. Version:{0}, Model:{1}",
                                         version, model));
        
                    // mod.SerFile is the configuration file's directory joined with the model's CP
                    // entry.
                    ICodeplug codeplug = DeserializeCodeplug(mod.SerFile, mod.Name);
                    CodeplugPool.Add(availableId, codeplug);
                }
            }
        }

        /// <summary>
        /// This function will unpack datas to document. it invokes the codeplug component.
        /// </summary>
        /// <param name="data">The original codeplug data array.</param>
        /// <param name="doc">The output document object</param>
        public void UnpackData(byte[] data, IDLDocument doc)
        {
            try
            {
                // This sets this.codeplug from the pool, and it must run before the lock, which
                // locks on that instance.
                BuildCodeplugObject(doc);
                // The codeplug comes from the static pool, so this lock serializes work on one
                // model across all CPServices instances.
                lock (this.codeplug)
                {
                    // The shared codeplug is bound to this model and document inside the lock,
                    // because another instance may have bound it to a different document.
                    DefineCodeplugVersion(doc);
                    doc.BeginLoad();
                    Trace.WriteLine("[Unpack] Begin: " + System.DateTime.Now.ToString() + ":" + System.DateTime.Now.Millisecond);
                    codeplug.Unpack(data);
                    Trace.WriteLine("[Unpack] End: " + System.DateTime.Now.ToString() + ":" + System.DateTime.Now.Millisecond);
                    // Extensions run after the raw bytes are unpacked but before the GUI
                    // transform. OnUnpackedData runs only after the transform.
                    foreach (ICpServiceExt ext in exts)
                        ext.OnPreTransformCP2GUI(doc);
                    doc.TransformCP2GUI();
                    Trace.WriteLine("[Transform] End: " + System.DateTime.Now.ToString() + ":" + System.DateTime.Now.Millisecond);

                    foreach (ICpServiceExt ext in exts)
                        ext.OnUnpackedData(doc);
                    doc.EndLoad();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from an extension, is rethrown as error 18001 with
                // the document's archive path. The original is kept as the inner exception.
                throw new CCustomException(CPErrorCode.ErrorCPUnpack18001.ToString(), string.Format("UnPack Document -{0}- error", doc.ArchFilePath), ex);
            }
        }

        /// <summary>
        /// This is the main function for packing document into codeplug.
        /// </summary>
        /// <param name="data">The output data array</param>
        /// <param name="doc">The original document</param>
        public void PackData(out byte[] data, IDLDocument doc)
        {
            try
            {
                BuildCodeplugObject(doc);
                lock (this.codeplug)
                {
                    DefineCodeplugVersion(doc);
                    // Both pre-pack hooks run for one extension before the next extension starts.
                    foreach (ICpServiceExt ext in exts)
                    {
                        ext.OnPrePackData(doc);
                        ext.OnPreTransformGUI2CP(doc);
                    }
                    // Document values must be written into the codeplug before Pack reads it.
                    doc.TransformGUI2CP();
                    foreach (ICpServiceExt ext in exts)
                        ext.OnTransformGUI2CP(doc);
                    codeplug.Pack(out data);
                }
            }
            catch (Exception ex)
            {
                // Failures are rethrown as error 18002, with the original kept as the inner
                // exception.
                throw new CCustomException(CPErrorCode.ErrorCPPack18002.ToString(), string.Format("Pack Document -{0}- error", doc.ArchFilePath), ex);
            }
        }

        /// <summary>
        /// Create a document with default values.
        /// </summary>
        /// <param name="paramters"></param>
        /// <param name="doc"></param>
        public void CreateDefaultData(XmlNode paramters, IDLDocument doc)
        {
            try
            {
                BuildCodeplugObject(doc);
                lock (this.codeplug)
                {
                    DefineCodeplugVersion(doc);
                    doc.BeginLoad();
                    // The model record is looked up by this.model. If it is not found, mod is null
                    // and the next line throws, which is reported as error 18003.
                    Model mod = (codeplug.ModelTable as IKeyIdIndexTable).GetRecord(this.model) as Model;
                    // FirmwareVersion on the document is taken from the record's Codepage.
                    doc.RadioInfor.FirmwareVersion = mod.Codepage;
                    codeplug.CreateDefaultData();
                    foreach (ICpServiceExt ext in exts)
                        ext.OnCreatedDefaultData(doc);
                    doc.EndLoad();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("CP_Logger").Error("CreateDefaultData() error.",ex);
                throw new CCustomException(CPErrorCode.ErrorCPCreateDef18003.ToString(), string.Format("Create Default data error. Version:{0}, Model:{1}",
                     doc.RadioInfor.Version, doc.RadioInfor.Model), ex);
            }
        }

        /// <summary>
        /// This function will create data from document to doc.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="srcDoc"></param>
        public void CreateData(IDLDocument doc, IDLDocument srcDoc)
        {
            try
            {
                BuildCodeplugObject(doc);
                lock (this.codeplug)
                {
                    // The source document is turned into codeplug form before doc is bound, so
                    // codeplug.CreateData reads srcDoc.Root after that transform.
                    srcDoc.TransformGUI2CP();
                    DefineCodeplugVersion(doc);
                    doc.BeginLoad();
                    Model mod = (codeplug.ModelTable as IKeyIdIndexTable).GetRecord(this.id) as Model;
                    // The 18004 code is used as the message so the catch block below can tell this
                    // case apart and keep code 18004.
                    if (mod == null)
                        throw new Exception(CPErrorCode.ErrorCPModelVerInfor18004.ToString());
                    doc.RadioInfor.FirmwareVersion = mod.Codepage;
                    codeplug.CreateData(srcDoc.Root);
                    // Converted data gets the same OnCreatedDefaultData hook as default data.
                    foreach (ICpServiceExt ext in exts)
                        ext.OnCreatedDefaultData(doc);
                    // IsSelfConverting is set only around EndLoad.
                    doc.IsSelfConverting = true;
                    doc.EndLoad();
                    doc.IsSelfConverting = false;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("CP_Logger").Error("CreateData() error.", ex);
                // This matches the message thrown above when no model record was found.
                if (ex.Message == CPErrorCode.ErrorCPModelVerInfor18004.ToString())
                    throw new CCustomException(CPErrorCode.ErrorCPModelVerInfor18004.ToString(), string.Format("Create data error. Version:{0}, Model:{1}",
                        doc.RadioInfor.Version, doc.RadioInfor.Model), ex);


                throw new CCustomException(CPErrorCode.ErrorCPCreateDef18003.ToString(), string.Format("Create data error. Version:{0}, Model:{1}",
                    doc.RadioInfor.Version, doc.RadioInfor.Model), ex);
            }
        }

        /// <summary>
        /// This function bulid codeplug object. if this object is already stored in cache, just reference to it.
        /// if this object is not cached, build it.
        /// </summary>
        /// <param name="doc"></param>
        private void BuildCodeplugObject(IDLDocument doc)
        {
            BuildCodeplug();
        }

        /// <summary>
        /// codeplug is left unchanged when id is not in the pool, so Start() must have loaded this
        /// model first.
        /// </summary>
        private void BuildCodeplug()
        {
            if (CodeplugPool.ContainsKey(id))
            {
                codeplug = CodeplugPool[id];
            }
        }

        /// <summary>
        /// This re-reads the pool on each access. It is null until Start() has loaded this model's
        /// ID.
        /// </summary>
        public ICodeplug Codeplug
        {
            get
            {
                BuildCodeplug();
                return codeplug;
            }
        }

        private void DefineCodeplugVersion(IDLDocument doc)
        {
            // This changes state on a shared codeplug, so callers invoke it only while holding the
            // lock.
            codeplug.ModelId = model;
            codeplug.DataLayerObj = doc;
            doc.RadioInfor.Model = model;
            doc.RadioInfor.Version = this.version ;
        }

        private ICodeplug DeserializeCodeplug(string serFilePath, string modelName)
        {
            ICodeplug codeplug = CodeplugFactorySingleton.Factory.CreateCodeplug();
            try
            {
                // The model table must be read first because the next line queries it from the
                // same file.
                codeplug.DeserializeModelTable(serFilePath);
                RadioTyp radioType = codeplug.ModelTable.GetRadioType(modelName);
                codeplug.Deserialize(serFilePath, radioType);
                codeplug.BuildCpTree();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("CP_Logger").Error("Deserialize error.", ex);
                // The error is logged and rethrown unchanged. Start() then stops at the first bad
                // file, and models before it stay in the pool.
                throw ;
            }
            return codeplug;
        }

        #region Destructor
  
        bool disposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // Only this instance's reference is dropped. The codeplug stays in the static
                    // pool for other instances.
                    codeplug = null;
                    // Dispose managed resources. The extension list is shared, so only this
                    // instance's reference is dropped.
                    exts = null;
                }

                // Note disposing has been done.
                disposed = true;
            }
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        ~CPServices()
        {
            Dispose(false);
        }

        #endregion
    }
}
