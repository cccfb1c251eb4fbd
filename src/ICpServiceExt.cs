/*
 * Declares callbacks that each take a document, named for stages of creating, unpacking, packing
 * and transforming data; the interface itself imposes no call order.
 */
using Pritatro.CommonTool.DL.Interface;

namespace Pritatro.CommonTool.CPService
{
    public interface ICpServiceExt
    {
        void OnCreatedDefaultData(IDLDocument doc);
        void OnUnpackedData(IDLDocument doc);
        void OnPrePackData(IDLDocument doc);
        void OnPreTransformCP2GUI(IDLDocument doc);
        void OnTransformCP2GUI(IDLDocument doc);
        void OnPreTransformGUI2CP(IDLDocument doc);
        void OnTransformGUI2CP(IDLDocument doc);
    }
}
