using System.Data.SqlClient;
using System.Diagnostics;
using System.Text.Json.Nodes;

namespace cynetec.Tests
{
    /// <summary>
    /// One run of the built program, started the way a scheduled run starts it: in a fresh working
    /// folder holding IntervalData.xml, against a mailbox the test fills. The stand-ins come from
    /// stubs/run.sh, which the test command runs under.
    /// </summary>
    public class ImportRun
    {
        private static int _orders;

        public string WorkDir { get; } = Directory.CreateTempSubdirectory("import-").FullName;

        public string MailboxRoot => Path.Combine(WorkDir, "mailbox");

        public string Output { get; private set; }

        public string Log => File.ReadAllText(Path.Combine(WorkDir, "Log", "log.log"));

        public ImportRun()
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "IntervalData.xml"), Path.Combine(WorkDir, "IntervalData.xml"));
        }

        /// <summary>The two-page sample printout under a work-order number of its own, changed by edit.</summary>
        public static (string Number, string Text) Printout(Func<string, string> edit = null)
        {
            string number = $"WT{Interlocked.Increment(ref _orders):D6}";
            string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "printout.txt")).Replace("WO100001", number);
            return (number, edit == null ? text : edit(text));
        }

        /// <summary>Puts a mail from tech@mail.example with one attachment into the shared inbox; returns its folder.</summary>
        public string Send(string subject, string fileName, string content, bool isRead = false)
        {
            string folder = Path.Combine(MailboxRoot, "imports@mail.example", "Inbox", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "files"));
            File.WriteAllText(Path.Combine(folder, "files", fileName), content);
            JsonObject message = new JsonObject
            {
                ["Subject"] = subject,
                ["Sender"] = new JsonObject { ["Address"] = "tech@mail.example", ["Name"] = "Field Tech" },
                ["DateTimeReceived"] = DateTime.UtcNow,
                ["IsRead"] = isRead,
            };
            File.WriteAllText(Path.Combine(folder, "message.json"), message.ToJsonString());
            return folder;
        }

        public void Start()
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = WorkDir, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "cynetec.dll"));
            start.Environment["EWS_MAILBOX_ROOT"] = MailboxRoot;
            using Process process = Process.Start(start);
            Output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120_000), "the program did not end");
        }

        public static JsonNode Message(string folder) => JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "message.json")));

        /// <summary>The message folders of one mailbox folder, e.g. ("tech@mail.example", "Inbox").</summary>
        public string[] Folder(string address, string name)
        {
            string path = Path.Combine(MailboxRoot, address, name);
            return Directory.Exists(path) ? Directory.GetDirectories(path) : Array.Empty<string>();
        }

        /// <summary>Files the program left in its working folder, Success and Fail, by relative path.</summary>
        public string[] Files() => Directory.GetFiles(WorkDir, "*.txt", SearchOption.AllDirectories)
            .Select(f => Path.GetRelativePath(WorkDir, f)).Where(f => !f.StartsWith("mailbox")).OrderBy(f => f).ToArray();

        public static List<Dictionary<string, object>> Query(string sql, string number)
        {
            using SqlConnection connection = new SqlConnection(Environment.GetEnvironmentVariable("IMPORT_SQL_CONNECTION"));
            using SqlCommand command = new SqlCommand(sql, connection);
            command.Parameters.AddWithValue("@number", number);
            connection.Open();
            using SqlDataReader reader = command.ExecuteReader();
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            while (reader.Read())
                rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, reader.GetValue));
            return rows;
        }
    }
}
