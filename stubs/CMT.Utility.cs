// Replacement for the program's CMT.Utility library, which is not in the repository: the exception
// with an error code, loading of the plain model configuration and a logger, written from the CP
// service's calls. The encrypted and compressed form of a configuration is not decoded.
using System;
using System.Diagnostics;
using System.Xml;

namespace CMT.Utility
{
    /// <summary>
    /// An exception that carries the error code which a caller reads.
    /// </summary>
    public class CCustomException : Exception
    {
        private string errorCode;

        public CCustomException(string errorCode, string message)
            : base(message)
        {
            this.errorCode = errorCode;
        }

        public CCustomException(string errorCode, string message, Exception inner)
            : base(message, inner)
        {
            this.errorCode = errorCode;
        }

        public string ErrorCode
        {
            get { return errorCode; }
        }
    }

    public static class CryptAndZipUtilty
    {
        /// <summary>
        /// Loads the plain XML file, the debug form of a configuration.
        /// </summary>
        public static XmlDocument LoadXmlWhenDebugOrDecryptDecompressXml(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            return doc;
        }
    }

    public static class LogManager
    {
        public static Logger GetLogger(string name)
        {
            return new Logger(name);
        }
    }

    /// <summary>
    /// Writes its name, the message and the exception through Trace.
    /// </summary>
    public class Logger
    {
        private string name;

        public Logger(string name)
        {
            this.name = name;
        }

        public void Error(string message, Exception ex)
        {
            Trace.WriteLine(string.Format("[{0}] ERROR {1} {2}", name, message, ex));
        }
    }
}
