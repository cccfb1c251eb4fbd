/*
 * A test extension: every hook adds "number:hook" to a static log shared by all instances,
 * numbered in the order they were created. Two static switches let a test write an alias during
 * pre-pack or make a named hook throw. Because this state is static, tests must clear the log and
 * reset the switches themselves.
 */
using System;
using System.Collections.Generic;
using Pritatro.CommonTool.DL;
using Pritatro.CommonTool.DL.Interface;

namespace Pritatro.CommonTool.CPService.Tests
{
    /// <summary>
    /// The extension that tests.plugin names twice: it records each hook as "number:hook", sets
    /// Alias in OnPrePackData while PrePackAlias is set, and throws in the hook named by FailOn.
    /// </summary>
    public class RecordingExt : ICpServiceExt
    {
        private static List<string> calls = new List<string>();
        private static string prePackAlias;
        private static string failOn;
        private static int created;
        /// <summary>
        /// The static counter gives the first instance 1 and the second 2. It is never reset, so
        /// any later instance keeps counting upward.
        /// </summary>
        private int number = ++created;

        public static List<string> Calls
        {
            get { return calls; }
        }

        public static string PrePackAlias
        {
            get { return prePackAlias; }
            set { prePackAlias = value; }
        }

        public static string FailOn
        {
            get { return failOn; }
            set { failOn = value; }
        }

        /// <summary>
        /// The hook is logged before it throws, so a failing hook still shows in the log.
        /// </summary>
        private void Record(string hook)
        {
            calls.Add(number + ":" + hook);
            if (hook == failOn)
            {
                throw new InvalidOperationException(hook + " failed");
            }
        }

        public void OnCreatedDefaultData(IDLDocument doc)
        {
            Record("OnCreatedDefaultData");
        }

        public void OnUnpackedData(IDLDocument doc)
        {
            Record("OnUnpackedData");
        }

        public void OnPrePackData(IDLDocument doc)
        {
            Record("OnPrePackData");
            // The cast requires the packed document to be a concrete DLDocument.
            if (prePackAlias != null)
            {
                ((DLDocument)doc).Values["Alias"] = prePackAlias;
            }
        }

        public void OnPreTransformCP2GUI(IDLDocument doc)
        {
            Record("OnPreTransformCP2GUI");
        }

        public void OnTransformCP2GUI(IDLDocument doc)
        {
            Record("OnTransformCP2GUI");
        }

        public void OnPreTransformGUI2CP(IDLDocument doc)
        {
            Record("OnPreTransformGUI2CP");
        }

        public void OnTransformGUI2CP(IDLDocument doc)
        {
            Record("OnTransformGUI2CP");
        }
    }
}
