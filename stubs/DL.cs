// Replacement for the program's document libraries (Pritatro.CommonTool.DL.Interface and
// Pritatro.CommonTool.DL), which are not in the repository. A document holds the codeplug form of
// the data (Root: one child element per field, its text the value) and the screen form (Values).
using System.Collections.Generic;
using System.Xml;
using Pritatro.CommonTool.DL.Interface;

namespace Pritatro.CommonTool.DL.Interface
{
    public class RadioInfor
    {
        private string model;
        private string version;
        private string firmwareVersion;

        public string Model
        {
            get { return model; }
            set { model = value; }
        }

        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        public string FirmwareVersion
        {
            get { return firmwareVersion; }
            set { firmwareVersion = value; }
        }
    }

    public interface IDLDocument
    {
        string ArchFilePath { get; }
        RadioInfor RadioInfor { get; }
        bool IsSelfConverting { get; set; }
        XmlNode Root { get; }
        void BeginLoad();
        void EndLoad();
        void TransformCP2GUI();
        void TransformGUI2CP();
    }
}

namespace Pritatro.CommonTool.DL
{
    public class DLDocument : IDLDocument
    {
        private string archFilePath;
        private RadioInfor radioInfor = new RadioInfor();
        private bool isSelfConverting;
        private XmlNode root = new XmlDocument().CreateElement("Codeplug");
        private Dictionary<string, string> values = new Dictionary<string, string>();

        public DLDocument(string archFilePath)
        {
            this.archFilePath = archFilePath;
        }

        public string ArchFilePath
        {
            get { return archFilePath; }
        }

        public RadioInfor RadioInfor
        {
            get { return radioInfor; }
        }

        public bool IsSelfConverting
        {
            get { return isSelfConverting; }
            set { isSelfConverting = value; }
        }

        public XmlNode Root
        {
            get { return root; }
        }

        /// <summary>
        /// The screen form: field name to text.
        /// </summary>
        public Dictionary<string, string> Values
        {
            get { return values; }
        }

        /// <summary>
        /// Empties the document.
        /// </summary>
        public void BeginLoad()
        {
            root.RemoveAll();
            values.Clear();
        }

        /// <summary>
        /// Refreshes Values from Root, so the screen shows what was loaded.
        /// </summary>
        public virtual void EndLoad()
        {
            TransformCP2GUI();
        }

        public void TransformCP2GUI()
        {
            values.Clear();
            foreach (XmlNode field in root.ChildNodes)
            {
                values[field.Name] = field.InnerText;
            }
        }

        public void TransformGUI2CP()
        {
            foreach (KeyValuePair<string, string> value in values)
            {
                XmlNode field = root[value.Key];
                if (field == null)
                {
                    field = root.AppendChild(root.OwnerDocument.CreateElement(value.Key));
                }
                field.InnerText = value.Value;
            }
        }
    }
}
