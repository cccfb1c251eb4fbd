/*
 * Runs the example end to end. It first reads the model configuration through
 * CPServiceFactory.CpModelInfor: the model for a radio name and version, its block, the templates,
 * a clone table and region support. It then starts a PD500 CP012 service, creates default data,
 * edits one screen value, packs the document into bytes and unpacks them into a fresh document.
 * The unpacked document feeds CreateData of a PD600 CP005 service, and a version that no model
 * covers shows the CCustomException path with its ErrorCode.
 */
using System;
using System.Collections.Generic;
using CMT.Utility;
using Pritatro.CommonTool.CPService.Interface;
using Pritatro.CommonTool.DL;

namespace Pritatro.CommonTool.CPService.Example
{
    /// <summary>
    /// The caller's part: the model configuration of example.plugin, then the codeplug jobs of one
    /// model's service.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Prints the screen form, not Root, with each value in quotes so an empty value shows as
        /// "".
        /// </summary>
        private static void PrintValues(string title, DLDocument doc)
        {
            Console.WriteLine(title);
            foreach (KeyValuePair<string, string> value in doc.Values)
            {
                Console.WriteLine("  {0} = \"{1}\"", value.Key, value.Value);
            }
        }

        public static void Main()
        {
            ICpModelInfor infor = CPServiceFactory.CpModelInfor;
            CpModel model = infor.GetCpModel("PD500", "CP012");
            Console.WriteLine("Model for PD500 CP012: {0} ({1}..{2}), CP file {3}", model.ID, model.VerBegin, model.VerEnd, model.SerFile);
            Console.WriteLine("Its block: {0} at {1}, {2} bytes", model.CpBlock.ID, model.CpBlock.CpLocation, model.CpBlock.CpSize);
            foreach (CpModel temp in infor.AvailableTempFileList)
            {
                Console.WriteLine("Template: {0} {1} ({2})", temp.ID, temp.Name, temp.DefaultF);
            }
            foreach (KeyValuePair<string, string> field in infor.GetCloneTable("A.B"))
            {
                Console.WriteLine("Clone A.B: {0} -> {1}", field.Key, field.Value);
            }
            Console.WriteLine("Region US supported: {0}", CPServiceFactory.IsRegionSupport("US"));
            Console.WriteLine("Region JP supported: {0}", CPServiceFactory.IsRegionSupport("JP"));

            ICPServices service = CPServiceFactory.CreateCPServices("CP012", "PD500");
            service.Start();
            Console.WriteLine("Started: codeplug loaded: {0}", service.Codeplug != null);

            DLDocument doc = new DLDocument("radio.dat");
            // The first argument is passed as null. The default values and RadioInfor come from
            // the started service's codeplug, as the tests check.
            service.CreateDefaultData(null, doc);
            PrintValues(string.Format("Default data of {0} {1}, firmware {2}:", doc.RadioInfor.Model, doc.RadioInfor.Version, doc.RadioInfor.FirmwareVersion), doc);
            // Only Values is edited here. PackData still carries the edit into the bytes, as
            // PackDataLaysTheValuesAtTheirOffsets shows.
            doc.Values["Alias"] = "Car";
            Console.WriteLine("Edited: Alias = \"Car\"");

            byte[] data;
            // The byte count follows the codeplug's layout, not the lengths of the texts; for
            // PD500 CP012 the tests expect 28 bytes.
            service.PackData(out data, doc);
            Console.WriteLine("Packed {0} bytes: {1}", data.Length, BitConverter.ToString(data));

            DLDocument unpacked = new DLDocument("read.dat");
            service.UnpackData(data, unpacked);
            PrintValues("Unpacked:", unpacked);

            DLDocument converted = new DLDocument("pd600.dat");
            // No Start is called on this service. The tests show a service already has a codeplug
            // right after CreateCPServices.
            CPServiceFactory.CreateCPServices("CP005", "PD600").CreateData(converted, unpacked);
            PrintValues(string.Format("Converted to {0}, firmware {1}:", converted.RadioInfor.Model, converted.RadioInfor.FirmwareVersion), converted);

            try
            {
                // No model covers CP099 for PD500, so this throws CCustomException. Only that type
                // is caught, so any other exception ends the run.
                CPServiceFactory.CreateCPServices("CP099", "PD500").CreateDefaultData(null, new DLDocument("none.dat"));
            }
            catch (CCustomException ex)
            {
                Console.WriteLine("PD500 CP099 is covered by no model: {0}", ex.ErrorCode);
            }
            // Disposing this service leaves the pooled codeplug in place for other services, as
            // DisposeLeavesThePoolAndTheExtensionsToOtherServices checks.
            service.Dispose();
        }
    }
}
