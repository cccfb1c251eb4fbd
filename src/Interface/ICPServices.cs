/*
 * Declares a disposable service that fills a document from XML parameters or another document,
 * converts it to and from bytes through an out array, and exposes an ICodeplug.
 */
using System;
using System.Xml;

using Pritatro.CommonTool.DL.Interface;
using Pritatro.CommonTool.CpCore;

namespace Pritatro.CommonTool.CPService.Interface
{
    public interface ICPServices : IDisposable
    {
        void CreateDefaultData(XmlNode paramters, IDLDocument doc);
        void CreateData(IDLDocument doc, IDLDocument srcdoc);
        void UnpackData(Byte[] data, IDLDocument doc);
        void PackData(out Byte[] data, IDLDocument doc);
        void Start();
        ICodeplug Codeplug { get; }
    }
}
