/*
 * End-to-end checks of the mail import, each test building a fresh ImportRun, filling its folder
 * mailbox, starting the built program and then reading the mailbox, the working folder, the log
 * and the SQL tables. A good printout must end with rows in Imported_Pelleno, a filed copy under
 * Success/, and replies without attachments. Failing printouts must end with their file under
 * Fail/ and a reply that names the errors and returns the file. The last two tests call the REST
 * client, the JSON reader and CSVObject.MachineExists directly, without running the program.
 */
using cynetec.RESTObjects;
using Exchange_ToDo;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace cynetec.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// The log must open with this three-line header; the log's line endings are turned into \n
        /// before the compare, so either ending style passes.
        /// </summary>
        private const string Banner = "******************************************\n****************IMPORT LOG****************\n******************************************\n";

        [Fact]
        public void GoodPrintoutIsImportedRepliedToAndFiledUnderSuccess()
        {
            ImportRun run = new ImportRun();
            var (number, text) = ImportRun.Printout();
            // The attachment is named after the work order, and both the file filed under Success/
            // and the reply body must use that same name.
            string mail = run.Send("Pelleno Import", number + ".txt", text);

            run.Start();

            Assert.Contains("Web APIs have loaded.", run.Output);
            // Handling the mail sets its read flag, and that flag is written back into its
            // message.json.
            Assert.True(ImportRun.Message(mail)["IsRead"].GetValue<bool>());
            Assert.Equal(new[] { Path.Combine("Success", number + ".txt") }, run.Files());
            string reply = Assert.Single(run.Folder("tech@mail.example", "Inbox"));
            Assert.Equal($"RALRETRA File: {number}.txt Work Order:{number} Was Imported Successfully", ImportRun.Message(reply)["Body"].GetValue<string>());
            // The success reply carries no file: either it has no files folder or that folder is
            // empty.
            Assert.False(Directory.Exists(Path.Combine(reply, "files")) && Directory.EnumerateFiles(Path.Combine(reply, "files")).Any());
            // The supervisor's inbox and the importing mailbox's Sent Items each get exactly one
            // copy.
            Assert.Single(run.Folder("supervisor@mail.example", "Inbox"));
            Assert.Single(run.Folder("importer@mail.example", "SentItems"));
            Assert.StartsWith(Banner, run.Log.ReplaceLineEndings("\n"));
            Assert.Contains($"File Name: {Path.Combine(run.WorkDir, number + ".txt")} Work Order #: {number}", run.Log);

            var lines = ImportRun.Query("Select * From Imported_Pelleno Where DBSWorkOrderNumber = @number", number);
            Assert.Equal(new[] { "PN-4410 DRIVE BELT 2", "PN-5520 GREASE CARTRIDGE 1", "PN-6630 OIL FILTER 3" },
                lines.Select(l => $"{l["PartNumber"]} {l["PartNumberDescription"]} {l["Quantity"]}"));
            // These header fields are checked on the first part row only.
            var expected = new Dictionary<string, string>
            {
                ["CustomerName"] = "ORCHARD'S FARMS LLC", ["CustomerNumber"] = "C100", ["Address"] = "1 FIELD ROAD",
                ["Address2"] = "BUILDING 2", ["City"] = "FRESNO", ["State"] = "CA", ["ZipCode"] = "93650",
                ["SegmentNumber"] = "01", ["Make"] = "HARVEX", ["Model"] = "PX100", ["SerialNumber"] = "KNOWN-SERIAL-1",
                ["EquipmentNumber"] = "EQ-0042", ["MeterReading"] = "1234", ["CodeAndDescription"] = "2",
                ["InspectionType"] = "1", ["ServiceTech"] = "1234", ["ScheduledStartDate"] = "2023-01-20 00:00:00",
                ["SpecialInstructions"] = "CHECK DRIVE BELTS AND GREASE ALL HEADS",
            };
            Assert.All(expected, e => Assert.Equal(e.Value, lines[0][e.Key]));
            // The start time is parsed rather than compared as text, so only the instant is fixed,
            // not the way it is stored.
            Assert.Equal(new DateTime(2023, 1, 5, 11, 14, 51), DateTime.Parse((string)lines[0]["DateActualStart"]));
            // The import must create exactly one inspection under the new work order and no row in
            // Results_Pelleno.
            Assert.Single(ImportRun.Query("Select i.ID From WorkOrder w Join Inspection i On i.WorkOrderID = w.ID Where w.Number = @number", number));
            Assert.Empty(ImportRun.Query("Select * From Results_Pelleno Where WorkOrderNumber = @number", number));
        }

        [Fact]
        public void ReadMailsAndOtherSubjectsAreLeftAlone()
        {
            ImportRun run = new ImportRun();
            var (number, text) = ImportRun.Printout();
            // The subject differs in case and has a prefix, yet this mail must still be imported.
            run.Send("FW: PELLENO IMPORT", number + ".txt", text);
            string read = run.Send("Pelleno Import", "read.txt", text, isRead: true);
            string other = run.Send("Invoice", "other.txt", text);
            // Both files are kept as text, so the later compare fails on any rewrite, even one
            // that only sets the read flag.
            string[] before = { File.ReadAllText(Path.Combine(read, "message.json")), File.ReadAllText(Path.Combine(other, "message.json")) };

            run.Start();

            // Only the first mail is filed, and only one reply goes out.
            Assert.Equal(new[] { Path.Combine("Success", number + ".txt") }, run.Files());
            Assert.Equal(before, new[] { File.ReadAllText(Path.Combine(read, "message.json")), File.ReadAllText(Path.Combine(other, "message.json")) });
            Assert.Single(run.Folder("tech@mail.example", "Inbox"));
        }

        /// <summary>Printouts that fail: the reply names the errors and carries the file, which lands in Fail/.</summary>
        [Theory]
        [InlineData("PX100 ", "PX200 ", "it appears there is no template for this model: PX200", "Success Date:")]
        [InlineData("***", "   ", "Failed to import work order", "Error occured in line # 1")]
        [InlineData("KNOWN-SERIAL-1", "              ", "Object Validation Error", "Error: Object Validation Error")]
        public void FailedPrintoutIsRepliedWithErrorsAndFiledUnderFail(string find, string replace, string replyText, string logText)
        {
            ImportRun run = new ImportRun();
            var (number, text) = ImportRun.Printout(t => t.Replace(find, replace));
            run.Send("Pelleno Import", number + ".txt", text);
            Directory.CreateDirectory(Path.Combine(run.WorkDir, "Fail"));
            // A file of the same name already sits in Fail/, yet the run must still end with
            // exactly one text file, Fail/<number>.txt.
            File.WriteAllText(Path.Combine(run.WorkDir, "Fail", number + ".txt"), "an earlier file of the same name");

            run.Start();

            Assert.Equal(new[] { Path.Combine("Fail", number + ".txt") }, run.Files());
            string reply = Assert.Single(run.Folder("tech@mail.example", "Inbox"));
            string body = ImportRun.Message(reply)["Body"].GetValue<string>();
            Assert.StartsWith($"RALRETRA File: {number}.txt Work Order:", body);
            Assert.Contains("Had Errors while importing: ", body);
            Assert.Contains(replyText, body);
            // The reply must carry the printout exactly as it was sent.
            Assert.Equal(text, File.ReadAllText(Path.Combine(reply, "files", number + ".txt")));
            Assert.Contains(logText, run.Log);
            // A failed printout leaves no inspection under that work-order number.
            Assert.Empty(ImportRun.Query("Select i.ID From WorkOrder w Join Inspection i On i.WorkOrderID = w.ID Where w.Number = @number", number));
        }

        [Fact]
        public void ServiceListsLoadRawAndWithNeverUpdatedRecords()
        {
            // RestGet returns the raw response text of the service.
            Assert.Contains("ORCHARD FARMS", new RESTService().RestGet("customers.svc"));
            // A record that was never updated comes back with null UpdateDate and UpdateUserID,
            // and it must still deserialize.
            var reply = Deserialize.FromJson<RESTResponse<List<Customer>>>("{\"meta\":{\"success\":true,\"numResults\":1},\"data\":[{\"ID\":2,\"Name\":\"NEW FARM\",\"UpdateDate\":null,\"UpdateUserID\":null}]}");
            Assert.Equal("NEW FARM", Assert.Single(reply.data).Name);
        }

        [Fact]
        public void MachineExistsGivesTheMachineIdOrZero()
        {
            string connection = Environment.GetEnvironmentVariable("IMPORT_SQL_CONNECTION");
            // KNOWN-SERIAL-1 is the serial in the sample printout and must be stored as machine 7;
            // a serial that is not there gives 0, because the scalar query returns no int.
            Assert.Equal(7, CSVObject.MachineExists("KNOWN-SERIAL-1", connection));
            Assert.Equal(0, CSVObject.MachineExists("UNKNOWN-SERIAL", connection));
        }
    }
}
