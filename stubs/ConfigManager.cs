// Replacement for the program's plug-in tree library (Pritatro.CommonTool.ConfigManager), which is
// not in the repository. It reads every *.plugin file in the application's folder, registers the
// module types ([ModuleType]) of the assemblies that the files import and its own, and builds the
// entries of a path through their modules. Its own module type is File.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Pritatro.CommonTool.ConfigManager.Attributes;
using Pritatro.CommonTool.ConfigManager.Modules;

namespace Pritatro.CommonTool.ConfigManager
{
    public static class PlugInPath
    {
        public const string ConfigCP = "/CommonTool/CPService/ConfigCP";
        public const string CPServiceExt = "/CommonTool/CPService/CpServiceExt";
    }

    public interface IPlugInTreeNode
    {
        /// <summary>
        /// One built item per entry of the path, in file order.
        /// </summary>
        ArrayList BuildChildItems(object owner);
    }

    public static class PlugInTreeSingleton
    {
        private static PlugInTree plugInTree;

        /// <summary>
        /// The one tree, made on first use from the *.plugin files in the application's folder.
        /// </summary>
        public static PlugInTree PlugInTree
        {
            get
            {
                if (plugInTree == null)
                {
                    plugInTree = new PlugInTree(AppContext.BaseDirectory);
                }
                return plugInTree;
            }
        }
    }

    public class PlugInTree
    {
        private Dictionary<string, PlugInTreeNode> nodes = new Dictionary<string, PlugInTreeNode>();
        private Dictionary<string, Type> moduleTypes = new Dictionary<string, Type>();
        private Dictionary<XmlDocument, PlugIn.PlugIn> plugIns = new Dictionary<XmlDocument, PlugIn.PlugIn>();

        public PlugInTree(string folder)
        {
            RegisterModuleTypes(typeof(PlugInTree).Assembly);
            string[] files = Directory.GetFiles(folder, "*.plugin");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                List<Assembly> assemblies = new List<Assembly>();
                foreach (XmlElement import in doc.SelectNodes("PlugIn/Runtime/Import"))
                {
                    Assembly assembly = Assembly.Load(new AssemblyName(import.GetAttribute("assembly")));
                    RegisterModuleTypes(assembly);
                    assemblies.Add(assembly);
                }
                plugIns.Add(doc, new PlugIn.PlugIn(file, assemblies));
                foreach (XmlElement path in doc.SelectNodes("PlugIn/Path"))
                {
                    string name = path.GetAttribute("name");
                    if (!nodes.ContainsKey(name))
                    {
                        nodes.Add(name, new PlugInTreeNode(this));
                    }
                    foreach (XmlNode entry in path.ChildNodes)
                    {
                        if (entry.NodeType == XmlNodeType.Element)
                        {
                            nodes[name].Entries.Add((XmlElement)entry);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The node of that path, or null where no plug-in file names it.
        /// </summary>
        public IPlugInTreeNode GetTreeNode(string path)
        {
            PlugInTreeNode node;
            if (nodes.TryGetValue(path, out node))
            {
                return node;
            }
            return null;
        }

        private void RegisterModuleTypes(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                ModuleTypeAttribute attribute = (ModuleTypeAttribute)Attribute.GetCustomAttribute(type, typeof(ModuleTypeAttribute));
                if (attribute != null && typeof(AbstractModule).IsAssignableFrom(type) && !moduleTypes.ContainsKey(attribute.Name))
                {
                    moduleTypes.Add(attribute.Name, type);
                }
            }
        }

        /// <summary>
        /// Builds an entry through the module of its element name, its child entries first.
        /// </summary>
        internal object BuildItem(XmlElement entry, object owner)
        {
            ArrayList subItems = new ArrayList();
            foreach (XmlNode child in entry.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    subItems.Add(BuildItem((XmlElement)child, owner));
                }
            }
            Type moduleType;
            if (!moduleTypes.TryGetValue(entry.Name, out moduleType))
            {
                throw new InvalidOperationException(string.Format("No module type {0} is registered", entry.Name));
            }
            AbstractModule module = (AbstractModule)Activator.CreateInstance(moduleType);
            module.Entry = entry;
            module.Class = entry.GetAttribute("class");
            module.PlugIn = plugIns[entry.OwnerDocument];
            return module.BuildItem(owner, subItems);
        }
    }

    class PlugInTreeNode : IPlugInTreeNode
    {
        private PlugInTree tree;
        private List<XmlElement> entries = new List<XmlElement>();

        public PlugInTreeNode(PlugInTree tree)
        {
            this.tree = tree;
        }

        public List<XmlElement> Entries
        {
            get { return entries; }
        }

        public ArrayList BuildChildItems(object owner)
        {
            ArrayList items = new ArrayList();
            foreach (XmlElement entry in entries)
            {
                items.Add(tree.BuildItem(entry, owner));
            }
            return items;
        }
    }
}

namespace Pritatro.CommonTool.ConfigManager.Attributes
{
    /// <summary>
    /// Names the element of a plug-in entry that a module builds.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleTypeAttribute : Attribute
    {
        private string name;

        public ModuleTypeAttribute(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }
    }
}

namespace Pritatro.CommonTool.ConfigManager.Modules
{
    public abstract class AbstractModule
    {
        private string className;
        private PlugIn.PlugIn plugIn;
        private XmlElement entry;

        /// <summary>
        /// The entry's class attribute.
        /// </summary>
        public string Class
        {
            get { return className; }
            set { className = value; }
        }

        /// <summary>
        /// The plug-in that the entry came from.
        /// </summary>
        public PlugIn.PlugIn PlugIn
        {
            get { return plugIn; }
            set { plugIn = value; }
        }

        public XmlElement Entry
        {
            get { return entry; }
            set { entry = value; }
        }

        public abstract object BuildItem(object owner, ArrayList subItem);
    }

    /// <summary>
    /// Its item is the full path of the entry's file attribute, relative to the plug-in file's folder.
    /// </summary>
    [ModuleType("File")]
    public class FileModule : AbstractModule
    {
        public override object BuildItem(object owner, ArrayList subItem)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(PlugIn.FileName), Entry.GetAttribute("file")));
        }
    }
}

namespace Pritatro.CommonTool.ConfigManager.PlugIn
{
    /// <summary>
    /// One plug-in file and the assemblies that it imports.
    /// </summary>
    public class PlugIn
    {
        private string fileName;
        private List<Assembly> assemblies;

        public PlugIn(string fileName, List<Assembly> assemblies)
        {
            this.fileName = fileName;
            this.assemblies = assemblies;
        }

        public string FileName
        {
            get { return fileName; }
        }

        /// <summary>
        /// Creates the class of that full name from the imported assemblies.
        /// </summary>
        public object CreateObject(string className)
        {
            foreach (Assembly assembly in assemblies)
            {
                Type type = assembly.GetType(className);
                if (type != null)
                {
                    return Activator.CreateInstance(type);
                }
            }
            throw new TypeLoadException(string.Format("Class {0} is not in the assemblies that {1} imports", className, fileName));
        }
    }
}
