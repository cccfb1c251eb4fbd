// Stand-in for the program's codeplug engine (Pritatro.CommonTool.CpCore), which is not in the
// repository and is not rebuilt. It reads a model's CP file (plain XML: a model table and one field
// layout per radio type) and lays text fields out in the codeplug's bytes.
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Pritatro.CommonTool.DL.Interface;

namespace Pritatro.CommonTool.CpCore
{
    /// <summary>
    /// The radio type of a model, which picks the layout of its CP file.
    /// </summary>
    public enum RadioTyp
    {
        Phone,
        Mobile,
    }

    public interface IKeyIdIndexTable
    {
        /// <summary>
        /// The record whose key or ID equals keyId, else null.
        /// </summary>
        object GetRecord(string keyId);
    }

    public class Model
    {
        private string key;
        private string id;
        private string codepage;
        private RadioTyp radioType;

        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        public string Codepage
        {
            get { return codepage; }
            set { codepage = value; }
        }

        public RadioTyp RadioType
        {
            get { return radioType; }
            set { radioType = value; }
        }
    }

    public class ModelTable : IKeyIdIndexTable
    {
        private List<Model> models = new List<Model>();

        public List<Model> Models
        {
            get { return models; }
        }

        public object GetRecord(string keyId)
        {
            foreach (Model model in models)
            {
                if (model.Key == keyId || model.ID == keyId)
                {
                    return model;
                }
            }
            return null;
        }

        /// <summary>
        /// The radio type of the model of that name, Phone where the name is not listed.
        /// </summary>
        public RadioTyp GetRadioType(string name)
        {
            foreach (Model model in models)
            {
                if (model.Key == name)
                {
                    return model.RadioType;
                }
            }
            return RadioTyp.Phone;
        }
    }

    public class Field
    {
        private string name;
        private int offset;
        private int size;
        private string defaultValue;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public int Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        public int Size
        {
            get { return size; }
            set { size = value; }
        }

        public string Default
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }
    }

    public interface ICodeplug
    {
        ModelTable ModelTable { get; }
        string ModelId { get; set; }
        IDLDocument DataLayerObj { get; set; }
        void DeserializeModelTable(string path);
        void Deserialize(string path, RadioTyp radioType);
        void BuildCpTree();
        void Unpack(byte[] data);
        void Pack(out byte[] data);
        void CreateDefaultData();
        void CreateData(XmlNode srcRoot);
    }

    public class CodeplugFactory
    {
        public ICodeplug CreateCodeplug()
        {
            return new Codeplug();
        }
    }

    public static class CodeplugFactorySingleton
    {
        private static CodeplugFactory factory = new CodeplugFactory();

        public static CodeplugFactory Factory
        {
            get { return factory; }
        }
    }

    class Codeplug : ICodeplug
    {
        private ModelTable modelTable;
        private string modelId;
        private IDLDocument dataLayerObj;
        private List<Field> fields = new List<Field>();
        private int size;

        public ModelTable ModelTable
        {
            get { return modelTable; }
        }

        public string ModelId
        {
            get { return modelId; }
            set { modelId = value; }
        }

        public IDLDocument DataLayerObj
        {
            get { return dataLayerObj; }
            set { dataLayerObj = value; }
        }

        public void DeserializeModelTable(string path)
        {
            modelTable = new ModelTable();
            foreach (XmlElement item in Load(path).SelectNodes("Codeplug/Models/Model"))
            {
                Model model = new Model();
                model.Key = item.GetAttribute("Key");
                model.ID = item.GetAttribute("ID");
                model.Codepage = item.GetAttribute("Codepage");
                model.RadioType = (RadioTyp)Enum.Parse(typeof(RadioTyp), item.GetAttribute("RadioType"));
                modelTable.Models.Add(model);
            }
        }

        public void Deserialize(string path, RadioTyp radioType)
        {
            XmlNode layout = Load(path).SelectSingleNode(string.Format("Codeplug/Layout[@RadioType='{0}']", radioType));
            if (layout == null)
            {
                throw new InvalidOperationException(string.Format("{0} has no layout for {1}", path, radioType));
            }
            fields.Clear();
            foreach (XmlElement item in layout.SelectNodes("Field"))
            {
                Field field = new Field();
                field.Name = item.GetAttribute("Name");
                field.Offset = int.Parse(item.GetAttribute("Offset"));
                field.Size = int.Parse(item.GetAttribute("Size"));
                field.Default = item.GetAttribute("Default");
                fields.Add(field);
            }
        }

        /// <summary>
        /// Orders the fields by offset; the codeplug ends where the last field ends.
        /// </summary>
        public void BuildCpTree()
        {
            fields.Sort(delegate(Field a, Field b) { return a.Offset.CompareTo(b.Offset); });
            size = fields.Count == 0 ? 0 : fields[fields.Count - 1].Offset + fields[fields.Count - 1].Size;
        }

        public void Unpack(byte[] data)
        {
            if (data.Length < size)
            {
                throw new ArgumentException(string.Format("The data holds {0} bytes, the codeplug {1}", data.Length, size));
            }
            foreach (Field field in fields)
            {
                int length = Array.IndexOf(data, (byte)0, field.Offset, field.Size) - field.Offset;
                if (length < 0)
                {
                    length = field.Size;
                }
                SetText(field.Name, Encoding.ASCII.GetString(data, field.Offset, length));
            }
        }

        public void Pack(out byte[] data)
        {
            data = new byte[size];
            foreach (Field field in fields)
            {
                XmlNode node = dataLayerObj.Root[field.Name];
                byte[] text = Encoding.ASCII.GetBytes(node == null ? field.Default : node.InnerText);
                if (text.Length > field.Size)
                {
                    throw new ArgumentException(string.Format("The value of {0} is longer than its {1} bytes", field.Name, field.Size));
                }
                Array.Copy(text, 0, data, field.Offset, text.Length);
            }
        }

        public void CreateDefaultData()
        {
            foreach (Field field in fields)
            {
                SetText(field.Name, field.Default);
            }
        }

        public void CreateData(XmlNode srcRoot)
        {
            foreach (Field field in fields)
            {
                XmlNode src = srcRoot[field.Name];
                SetText(field.Name, src == null ? field.Default : src.InnerText);
            }
        }

        private void SetText(string name, string text)
        {
            XmlNode root = dataLayerObj.Root;
            XmlNode node = root[name];
            if (node == null)
            {
                node = root.AppendChild(root.OwnerDocument.CreateElement(name));
            }
            node.InnerText = text;
        }

        private static XmlDocument Load(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            return doc;
        }
    }
}
