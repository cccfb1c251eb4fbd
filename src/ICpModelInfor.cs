/*
 * Declares lookups for block and model data by id, or for a model by name plus version, along with
 * id, block and model lists and a string-to-string clone table per id.
 */
using System.Collections.Generic;

namespace Pritatro.CommonTool.CPService
{
    public interface ICpModelInfor
    {
        string[] AvailableIdList { get; }
        string[] AvailableBlockList { get; }
        List<CpModel> AvailableTempFileList { get; }
        CpBlock GetCpBlockById(string id);
        CpBlock GetCpBlockByModelId(string id);
        CpModel GetCpModel(string id);
        CpModel GetCpModel(string model, string version);
        IDictionary<string, string> GetCloneTable(string id);
    }
}
