/*
 * Implements each hook of ICpServiceExt by writing one console line with the hook's name and the
 * document's ArchFilePath, so a run shows which hooks the service calls and in what order. None of
 * the hooks changes the document.
 */
using System;
using Pritatro.CommonTool.DL.Interface;

namespace Pritatro.CommonTool.CPService.Example
{
    /// <summary>
    /// The extension that example.plugin names: it prints each hook that it gets.
    /// </summary>
    public class PrintingExt : ICpServiceExt
    {
        private static void Print(string hook, IDLDocument doc)
        {
            // The two leading spaces indent these lines under the caller's own output. doc must
            // not be null, because ArchFilePath is read from it.
            Console.WriteLine("  [extension] {0} ({1})", hook, doc.ArchFilePath);
        }

        public void OnCreatedDefaultData(IDLDocument doc)
        {
            Print("OnCreatedDefaultData", doc);
        }

        public void OnUnpackedData(IDLDocument doc)
        {
            Print("OnUnpackedData", doc);
        }

        public void OnPrePackData(IDLDocument doc)
        {
            Print("OnPrePackData", doc);
        }

        public void OnPreTransformCP2GUI(IDLDocument doc)
        {
            Print("OnPreTransformCP2GUI", doc);
        }

        public void OnTransformCP2GUI(IDLDocument doc)
        {
            Print("OnTransformCP2GUI", doc);
        }

        public void OnPreTransformGUI2CP(IDLDocument doc)
        {
            Print("OnPreTransformGUI2CP", doc);
        }

        public void OnTransformGUI2CP(IDLDocument doc)
        {
            Print("OnTransformGUI2CP", doc);
        }
    }
}
