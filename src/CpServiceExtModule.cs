/*
 * Plug-in module of type CpServiceExt. Each item it builds is a new instance of the item's
 * configured class; the owner and sub-items are ignored.
 */
using System.Collections;
using Pritatro.CommonTool.ConfigManager;
using Pritatro.CommonTool.ConfigManager.Attributes;
using Pritatro.CommonTool.ConfigManager.Modules;
using Pritatro.CommonTool.ConfigManager.PlugIn;
namespace Pritatro.CommonTool.CPService
{
    /// <summary>
    /// This module is for ext build factory.
    /// </summary>
    [ModuleType("CpServiceExt")]
    public class CpServiceExtModule : AbstractModule
    {
        public override object BuildItem(object owner, ArrayList subItem)
        {
            return PlugIn.CreateObject(Class);
        }
 
    }
}
