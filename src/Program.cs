using System.Data;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Diagnostics;
using RestSharp;
using cynetec.RESTObjects;
using Exchange_ToDo;
using System.Net.Http.Json;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Net.Http.Headers;
using Microsoft.Identity.Client;
using Microsoft.Exchange.WebServices.Data;
using System.Data.SqlClient;

namespace cynetec
{
    class Program
    {
        /// <summary>
        /// Reference lists fetched once at startup, each from its own REST endpoint, before any
        /// mail is read.
        /// </summary>
        private static List<Customer> _customers;
        private static List<Make> _makes;
        private static List<Product> _products;
        private static List<Model> _models;
        private static List<InspectionType> _inspectionTypes;
        private static List<Template> _templates;
        /// <summary>
        /// Gates the success, null-serial and SQL-message entries that ReadFile writes to the log;
        /// its error entries and Main's console output are written whatever this flag holds.
        /// </summary>
        private static bool _log = true;
        /// <summary>
        /// Used for the staging write, the import procedure, the cleanup delete and the final
        /// work-order lookup. GetInspectionTypes opens its own connection with the same string. It is
        /// read from the IMPORT_SQL_CONNECTION environment variable.
        /// </summary>
        private static string _connection = Environment.GetEnvironmentVariable("IMPORT_SQL_CONNECTION");
        private static string _workOrderNumber = string.Empty;
        /// <summary>
        /// SQL info messages of the current file; they are cleared once written to the log, so each
        /// file's log holds only its own.
        /// </summary>
        private static List<string> _sqlMessages = new List<string>();
        /// <summary>
        /// Set to true when an equipment line's serial number gets a machine ID of 0 back from
        /// CSVObject.MachineExists; nothing in this class sets it back to false.
        /// </summary>
        private static bool _newMachine = false;
        /// <summary>
        /// Selects the pattern that frmtString returns: false leaves each value bare, and true
        /// wraps it in double quotes.
        /// </summary>
        private static bool _quoted = false;
        /// <summary>
        /// Taken from the process's current directory, not from the executable's location;
        /// attachments are saved here, and the Success, Fail and Log folders are created under it.
        /// </summary>
        private static string _exeDir;
        public static string ExeDir
        {
            get { return _exeDir; }
        }
        /// <summary>
        /// Named settings for the MSAL confidential client; Main reads AppID, SecretV and TenentID,
        /// and a missing key would throw KeyNotFoundException before any mail is read.
        /// </summary>
        private static Dictionary<string, string> _keys = new Dictionary<string, string>()
        {
            {"SecretV", "YOUR_CLIENT_SECRET" },
            {"SecretID", "YOUR_SECRET_ID" },
            {"ObjectId", "YOUR_OBJECT_ID" },
            { "TenentID", "YOUR_TENANT_ID" },
            { "AppID", "YOUR_APP_ID" }
        };
        /// <summary>
        /// Maps inspection type names to database IDs and is rebuilt from the InspectionType table
        /// by GetInspectionTypes before each file. When a parsed type is not found, ReadFile falls
        /// back to the entry named PM, so that row must exist or the lookup throws.
        /// </summary>
        public static Dictionary<string, int> InspectionType;

        /// <summary>
        /// Runs the whole job once: load reference data, create the output folders, collect
        /// attachments, import each one, then reply and file them. Everything after the client is
        /// built sits in one try, so an exception raised outside ReadFile stops the remaining
        /// replies and moves.
        /// </summary>
        static async System.Threading.Tasks.Task Main(string[] args)
        {
            // RestGet is called once per endpoint with its service path; these calls sit outside
            // the try block, so a failure here ends Main before Exchange is contacted.
            RESTService rs = new RESTService();
            _customers = rs.RestGet<Customer>("customers.svc");
            _makes = rs.RestGet<Make>("makes.svc");
            _products = rs.RestGet<Product>("products.svc");
            _models = rs.RestGet<Model>("models.svc");
            _inspectionTypes = rs.RestGet<InspectionType>("inspectionTypes.svc");
            _templates = rs.RestGet<Template>("templates.svc");

            Console.WriteLine("Web APIs have loaded.");

            // Must run before SetupDirectories and before any attachment is saved, since both
            // build their paths from _exeDir.
            _exeDir = Environment.CurrentDirectory;
            SetupDirectories();

            List<ToDo> todos = new List<ToDo>();

            // Client-credentials flow: the app authenticates with its own secret and no user
            // sign-in, and the resulting token is then used for EWS.
            IConfidentialClientApplication client = ConfidentialClientApplicationBuilder
                .Create(_keys["AppID"])
                .WithClientSecret(_keys["SecretV"])
                .WithTenantId(_keys["TenentID"])
                .Build();
            // The .default scope requests whatever application permissions have already been
            // granted to the app for Exchange Online.
            string[] ewsScopes = new string[] {"https://outlook.office365.com/.default"};

            try
            {
                Console.WriteLine("Connecting To Exchange.");
                // One token is acquired per run and reused for every EWS call, including the
                // replies sent at the end.
                AuthenticationResult authToken = await client.AcquireTokenForClient(ewsScopes).ExecuteAsync();
                ExchangeService service = new ExchangeService();
                service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                service.Credentials = new OAuthCredentials(authToken.AccessToken);
                // Calls run as the impersonated user, while the folder searched below belongs to
                // the separate mailbox named in memail.
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, "importer@mail.example");

                Mailbox memail = new Mailbox("imports@mail.example");

                FolderId fid = new FolderId(WellKnownFolderName.Inbox, memail);

                // Builds one substring filter per subject variant; the collection below joins them
                // with OR, so a message matches if its subject contains any of them.
                List<SearchFilter> searchFilterCollection = new List<SearchFilter>();
                foreach (string substring in "Pelleno Import;PELLENO IMPORT;pelleno import;TEST Pelleno".Split(';'))
                {
                    searchFilterCollection.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, substring));
                }

                SearchFilter sf = new SearchFilter.SearchFilterCollection(LogicalOperator.Or, searchFilterCollection.ToArray());
                // At most 100 matching items, newest first, are fetched in a single call with no
                // paging, so when there are more matches the older ones are not looked at on this
                // run.
                ItemView iv = new ItemView(100);
                // The view loads only the ID, subject and received time; message.Load below
                // fetches the rest, including IsRead, Sender and Attachments.
                iv.PropertySet = new PropertySet(BasePropertySet.IdOnly, new PropertyDefinitionBase[] { ItemSchema.Subject, ItemSchema.DateTimeReceived });
                iv.OrderBy.Add(ItemSchema.DateTimeReceived, SortDirection.Descending);
                iv.Traversal = ItemTraversal.Shallow;
                Console.WriteLine("Line 90: Finding emails.");
                foreach (EmailMessage message in service.FindItems(fid, sf, iv))
                {
                    message.Load();

                    // Read messages are skipped, and a message is marked read once a file from it
                    // is saved, so the same message is not imported again on a later run.
                    if (!message.IsRead && message.HasAttachments)
                    {
                        foreach (Attachment attachment in message.Attachments)
                        {
                            // Loading the attachment fills its Content, which is written to disk
                            // below.
                            attachment.Load();
                            // Path.GetFileName drops any directory part of the sent name, and
                            // IsPlainFileName then rejects what is left if it could still point
                            // outside _exeDir.
                            string attachmentName = Path.GetFileName(attachment.Name);
                            if (attachment is FileAttachment && IsPlainFileName(attachmentName))
                            {
                                // Sender address and name come from the message, so the reply at
                                // the end goes back to whoever sent the file.
                                ToDo todo = new ToDo();
                                todo.Sender = message.Sender.Address;
                                todo.SenderName = message.Sender.Name;
                                todo.FileName = attachmentName;
                                todos.Add(todo);

                                FileAttachment fileAttachment = attachment as FileAttachment;
                                // WriteAllBytes replaces any file of the same name already in
                                // _exeDir. The message is marked read and saved after each kept
                                // file, so a message whose attachments all fail the name test
                                // stays unread and is searched again on the next run.
                                File.WriteAllBytes(Path.Combine(_exeDir, attachmentName), fileAttachment.Content);
                                message.IsRead = true;
                                message.Update(ConflictResolutionMode.AlwaysOverwrite);
                            }
                        }
                    }
                }
                Console.WriteLine("Beginning Import.");
                foreach (ToDo todo in todos)
                {
                    BeginImport(todo);
                    GetInspectionTypes();
                    ReadFile(todo);
                }

                foreach(ToDo todo in todos)
                {
                    EmailMessage replyMessage = new EmailMessage(service);
                    // The placeholders are the file name, the work order number and the outcome
                    // text.
                    string emailMessage = "RALRETRA File: {0} Work Order:{1} {2}";
                    if(todo.Success)
                    {
                        // By this point ReadFile has replaced FileName with the full path, so the
                        // reply names the file alone.
                        emailMessage = string.Format(emailMessage, Path.GetFileName(todo.FileName).Trim(), todo.WorkOrder, "Was Imported Successfully");
                    }
                    else
                    {
                        emailMessage = string.Format(emailMessage, Path.GetFileName(todo.FileName).Trim(), todo.WorkOrder, string.Format("Had Errors while importing: {0}", todo.Validation));
                        // Path.Combine returns its second argument unchanged when that argument is
                        // rooted, and FileName is already an absolute path here, so this attaches
                        // the file from where it was saved.
                        replyMessage.Attachments.AddFileAttachment(Path.Combine(_exeDir, todo.FileName));
                    }
                    replyMessage.Subject = Path.GetFileName(todo.FileName);
                    replyMessage.ToRecipients.Add(new EmailAddress(todo.Sender));
                    replyMessage.CcRecipients.Add(new EmailAddress("supervisor@mail.example"));
                    replyMessage.Body = emailMessage;
                    // SendAndSaveCopy sends the reply and keeps a copy in the impersonated user's
                    // Sent Items.
                    replyMessage.SendAndSaveCopy();

                    string filename = Path.Combine(_exeDir, todo.FileName);

                    // A file of the same name already in Success or Fail is replaced.
                    if (todo.Success)
                    {
                        File.Move(filename, Path.Combine(_exeDir,"Success", Path.GetFileName(todo.FileName)), true);
                    }
                    else
                    {
                        File.Move(todo.FileName, Path.Combine(_exeDir, "Fail", Path.GetFileName(todo.FileName)), true);
                    }
                }
            }
            catch (MsalException ex)
            {
                Console.WriteLine($"Error acquiring access token: {ex}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex}");
            }

            // Keeps the console open only when a debugger is attached.
            if (Debugger.IsAttached)
            {
                Console.WriteLine("Hit any key to exit...");
                Console.ReadKey();
            }


        }

        public static void BeginImport(ToDo todo)
        {
            XMLData.BuildIntervalLookup();
        }

        /// <summary>
        /// Accepts a name only if it is non-blank, is not . or .., has none of the platform's
        /// invalid file-name characters (which include its directory separator), and is not rooted,
        /// so that combining it with _exeDir stays inside that folder.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrWhiteSpace(name)
                && name != "."
                && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && !Path.IsPathRooted(name);
        }


        /// <summary>
        /// Creates the three folders that Main and WriteToLog write into; Directory.CreateDirectory
        /// has no effect on a folder that already exists, so the checks only skip a call that would
        /// change nothing.
        /// </summary>
        private static void SetupDirectories()
        {
            string successPath = Path.Combine(_exeDir, "Success");
            if(!Directory.Exists(successPath))
                Directory.CreateDirectory(successPath);

            string failPath = Path.Combine(_exeDir, "Fail");
            if (!Directory.Exists(failPath))
                Directory.CreateDirectory(failPath);

            string logPath = Path.Combine(_exeDir, "Log");
            if (!Directory.Exists(logPath))
                Directory.CreateDirectory(logPath);
            

        }

        /// <summary>
        /// Reloads the name-to-ID map from the InspectionType table on each call. Dictionary.Add
        /// throws on a duplicate name and Convert.ToInt32 throws on a NULL ID; either exception
        /// reaches Main's catch and ends the run.
        /// </summary>
        public static void GetInspectionTypes()
        {
            InspectionType = new Dictionary<string, int>();

            using SqlConnection conn = new SqlConnection(_connection);
            conn.Open();
            SqlCommand cmd = conn.CreateCommand();
            // A timeout of 0 lets the query wait without limit.
            cmd.CommandTimeout = 0;
            cmd.Connection = conn;
            cmd.CommandText = "Select ID, [Name] From InspectionType";
            cmd.CommandType = System.Data.CommandType.Text;

            DataSet ds = new DataSet();
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(ds);

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                InspectionType.Add(dr["Name"].ToString(), Convert.ToInt32(dr["ID"]));
            }

            ds.Dispose();
            cmd.Dispose();
            conn.Close();
            conn.Dispose();
        }
        /// <summary>
        /// This function is to determine if we trim out the quotes.  We are changing dates so we need to make sure that
        /// they don't have quotes around them.  However the C# library we are using for csvhelper doesn't like the dates
        /// without the quotes.  Go figure....so we need to trick the object.
        /// </summary>
        private static string frmtString
        {
            get
            {
                // string.Format with {0} turns a DateTime argument into text through its default
                // ToString, so DateActualStart follows the current culture's date format, while
                // ScheduledStartDate is already formatted explicitly before it gets here.
                return _quoted ? "\"{0}\"" : "{0}";
            }
        }

        /// <summary>
        /// Returns the file as lines. The whole text is trimmed, the three Replace calls together
        /// remove every carriage return, and the rest is split on newline. Inner blank lines come
        /// back as empty strings, and each line keeps its own leading spaces, which ReadFile then
        /// trims.
        /// </summary>
        private static List<string> WriteFileToText(string file)
        {
            List<string> ret = new List<string>();
            string strFile = string.Empty;
            using (StreamReader sr = new StreamReader(file))
            {
                strFile = sr.ReadToEnd().Trim();
                strFile = strFile.Replace("\r\r\r", "");
                strFile = strFile.Replace("\r\r", "");
                strFile = strFile.Replace("\r", "");

                sr.Close();
            }
            string[] lines = strFile.Trim().Split('\n');
            ret.AddRange(lines);
            return ret;
        }

        /// <summary>
        /// Turns a day-month-year string with the month in capital letters, such as 12JAN2024
        /// 08:15:30, into a DateTime. Each branch replaces the month with a pipe, takes the day
        /// before it and four year characters after it, and rebuilds the text as year-month-day
        /// with either the parsed time or midnight.
        /// </summary>
        private static DateTime DateFormatter(string dateString, bool hastime = true)
        {
            string month, day, year;
            DateTime dtInternal = new DateTime();

            // Month names are matched case-sensitively as substrings anywhere in the text, and the
            // first branch that matches wins, so lowercase month names fall through to the final
            // branch.
            if (dateString.IndexOf("JAN") != -1)
            {
                month = "01";
                dateString = dateString.Replace("JAN", "|");
                // Example: 12JAN2024 08:15:30 becomes 12|2024 08:15:30, which gives day 12 and
                // year 2024. The first colon sits at index 10, so the time starts at index 8 and
                // reads 08:15:30, and 2024-01-12 08:15:30 is parsed.
                day = dateString.Substring(0, dateString.IndexOf('|'));
                year = dateString.Substring(dateString.IndexOf('|') + 1, 4);
                string time = string.Empty;
                if (hastime)
                {
                    // The time is taken from two characters before the first colon to the end, so a
                    // two-digit hour is kept whole. When hastime is true, the string must contain a
                    // colon.
                    time = dateString.Substring((dateString.IndexOf(":") - 3) + 1);
                }
                else
                {
                    time = "00:00:00.000";
                }
                // The rebuilt text is read by DateTime.Parse under the current culture; with no
                // time part it reads, for example, 2024-01-12 00:00:00.000.
                dtInternal = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", year, month, day, time));
            }
            else if (dateString.IndexOf("FEB") != -1)
            {
                month = "02";
                dateString = dateString.Replace("FEB", "|");
                day = dateString.Substring(0, dateString.IndexOf('|'));
                year = dateString.Substring(dateString.IndexOf('|') + 1, 4);
                string time = string.Empty;
                if (hastime)
                {
                    time = dateString.Substring((dateString.IndexOf(":") - 3) + 1);
                }
                else
                {
                    time = "00:00:00.000";
                }
                dtInternal = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", year, month, day, time));
            }
            else if (dateString.IndexOf("MARCH") != -1)
            {
                // The full name MARCH is tested before MAR so the whole word is replaced; testing
                // MAR first on 03MARCH2024 would give 03|CH2024, and the year would read CH20.
                month = "03";
                dateString = dateString.Replace("MARCH", "|");
                day = dateString.Substring(0, dateString.IndexOf('|'));
                year = dateString.Substring(dateString.IndexOf('|') + 1, 4);
                string time = string.Empty;
                if (hastime)
                {
                    time = dateString.Substring((dateString.IndexOf(":") - 3) + 1);
                }
                else
                {
                    time = "00:00:00.000";
                }
                dtInternal = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", year, month, day, time));
            }
            else if (dateString.IndexOf("MAR") != -1)
            {
                month = "03";
                dateString = dateString.Replace("MAR", "|");
                day = dateString.Substring(0, dateString.IndexOf('|'));
                year = dateString.Substring(dateString.IndexOf('|') + 1, 4);
                string time = string.Empty;
                if (hastime)
                {
                    time = dateString.Substring((dateString.IndexOf(":") - 3) + 1);
                }
                else
                {
                    time = "00:00:00.000";
                }
                dtInternal = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", year, month, day, time));
            }
            else if (dateString.IndexOf("APRIL") != -1)
            {
                // APRIL, JUNE and JULY precede their short forms for the same reason as MARCH.
                month = "04";
                dateString = dateString.Replace("APRIL", "|");
                day = dateString.Substring(0, dateString.IndexOf('|'));
                year = dateString.Substring(dateString.IndexOf('|') + 1, 4);
                string time = string.Empty;
                if (hastime)
                {
                    time = dateString.Substring((dateString.IndexOf(":") - 3) + 1);
                }
                else
                {
                    time = "00:00:00.000";
                }
                dtInternal = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", year, month, day, time));
            }
            else if (dateString.IndexOf("APR") != -1)
            {
                month = "04";
                dateString = dateString.Replace("APR", "|");
                day = dateString.Substring(0, dateString.IndexOf('|'));
                year = dateString.Substring(dateString.IndexOf('|') + 1, 4);
                string time = string.Empty;
                if (hastime)
                {
                    time = dateString.Substring((dateString.IndexOf(":") - 3) + 1);
                }
                else
                {
                    time = "00:00:00.000";
                }
                dtInternal = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", year, month, day, time));
            }
            else if (dateString.IndexOf("MAY") != -1)
            {
                month = "05";
                dateString = dateString.Replace("MAY", "|");
                day = dateString.Substring(0, dateString.IndexOf('|'));
                year = dateString.Substring(dateString.IndexOf('|') + 1, 4);
                string time = string.Empty;
                if (hastime)
                {
                    time = dateString.Substring((dateString.IndexOf(":") - 3) + 1);
                }
                else
                {
                    time = "00:00:00.000";
                }
                dtInternal = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", year, month, day, time));
            }
            else if (dateString.IndexOf("JUNE") != -1)
            {
                month = "06";
                dateString = dateString.Replace("JUNE", "|");
                day = dateString.Substring(0, dateString.IndexOf('|'));
                year = dateString.Substring(dateString.IndexOf('|') + 1, 4);
                string time = string.Empty;
                if (hastime)
                {
                    time = dateString.Substring((dateString.IndexOf(":") - 3) + 1);
                }
                else
                {
                    time = "00:00:00.000";
                }
                dtInternal = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", year, month, day, time));
            }
            else if (dateString.IndexOf("JUN") != -1)
            {
                month = "06";
                dateString = dateString.Replace("JUN", "|");
                day = dateString.Substring(0, dateString.IndexOf('|'));
                year = dateString.Substring(dateString.IndexOf('|') + 1, 4);
                string time = string.Empty;
                if (hastime)
                {
                    time = dateString.Substring((dateString.IndexOf(":") - 3) + 1);
                }
                else
                {
                    time = "00:00:00.000";
                }
                dtInternal = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", year, month, day, time));
            }
            else if (dateString.IndexOf("JULY") != -1)
            {
                month = "07";
                dateString = dateString.Replace("JULY", "|");
                day = dateString.Substring(0, dateString.IndexOf('|'));
                year = dateString.Substring(dateString.IndexOf('|') + 1, 4);
                string time = string.Empty;
                if (hastime)
                {
                    time = dateString.Substring((dateString.IndexOf(":") - 3) + 1);
                }
                else
                {
                    time = "00:00:00.000";
                }
                dtInternal = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", year, month, day, time));
            }
            else if (dateString.IndexOf("JUL") != -1)
            {
                month = "07";
                dateString = dateString.Replace("JUL", "|");
                day = dateString.Substring(0, dateString.IndexOf('|'));
                year = dateString.Substring(dateString.IndexOf('|') + 1, 4);
                string time = string.Empty;
                if (hastime)
                {
                    time = dateString.Substring((dateString.IndexOf(":") - 3) + 1);
                }
                else
                {
                    time = "00:00:00.000";
                }
                dtInternal = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", year, month, day, time));
            }
            else if (dateString.IndexOf("AUG") != -1)
            {
                month = "08";
                dateString = dateString.Replace("AUG", "|");
                day = dateString.Substring(0, dateString.IndexOf('|'));
                year = dateString.Substring(dateString.IndexOf('|') + 1, 4);
                string time = string.Empty;
                if (hastime)
                {
                    time = dateString.Substring((dateString.IndexOf(":") - 3) + 1);
                }
                else
                {
                    time = "00:00:00.000";
                }
                dtInternal = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", year, month, day, time));
            }
            else if (dateString.IndexOf("SEPT") != -1)
            {
                // SEPT is checked before SEP so that no leftover T ends up in front of the year.
                month = "09";
                dateString = dateString.Replace("SEPT", "|");
                day = dateString.Substring(0, dateString.IndexOf('|'));
                year = dateString.Substring(dateString.IndexOf('|') + 1, 4);
                string time = string.Empty;
                if (hastime)
                {
                    time = dateString.Substring((dateString.IndexOf(":") - 3) + 1);
                }
                else
                {
                    time = "00:00:00.000";
                }
                dtInternal = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", year, month, day, time));
            }
            else if (dateString.IndexOf("SEP") != -1)
            {
                month = "09";
                dateString = dateString.Replace("SEP", "|");
                day = dateString.Substring(0, dateString.IndexOf('|'));
                year = dateString.Substring(dateString.IndexOf('|') + 1, 4);
                string time = string.Empty;
                if (hastime)
                {
                    time = dateString.Substring((dateString.IndexOf(":") - 3) + 1);
                }
                else
                {
                    time = "00:00:00.000";
                }
                dtInternal = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", year, month, day, time));
            }
            else if (dateString.IndexOf("OCT") != -1)
            {
                month = "10";
                dateString = dateString.Replace("OCT", "|");
                day = dateString.Substring(0, dateString.IndexOf('|'));
                year = dateString.Substring(dateString.IndexOf('|') + 1, 4);
                string time = string.Empty;
                if (hastime)
                {
                    time = dateString.Substring((dateString.IndexOf(":") - 3) + 1);
                }
                else
                {
                    time = "00:00:00.000";
                }
                dtInternal = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", year, month, day, time));
            }
            else if (dateString.IndexOf("0CT") != -1)
            {
                // This branch matches the month written with a zero in place of the letter O.
                month = "10";
                dateString = dateString.Replace("0CT", "|");
                day = dateString.Substring(0, dateString.IndexOf('|'));
                year = dateString.Substring(dateString.IndexOf('|') + 1, 4);
                string time = string.Empty;
                if (hastime)
                {
                    time = dateString.Substring((dateString.IndexOf(":") - 3) + 1);
                }
                else
                {
                    time = "00:00:00.000";
                }
                dtInternal = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", year, month, day, time));
            }
            else if (dateString.IndexOf("NOV") != -1)
            {
                month = "11";
                dateString = dateString.Replace("NOV", "|");
                day = dateString.Substring(0, dateString.IndexOf('|'));
                year = dateString.Substring(dateString.IndexOf('|') + 1, 4);
                string time = string.Empty;
                if (hastime)
                {
                    time = dateString.Substring((dateString.IndexOf(":") - 3) + 1);
                }
                else
                {
                    time = "00:00:00.000";
                }
                dtInternal = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", year, month, day, time));
            }
            else
            {
                // Any text with no earlier match is treated as December. If DEC is missing too, no
                // pipe exists, IndexOf returns -1, and Substring throws
                // ArgumentOutOfRangeException, which ReadFile's catch records.
                month = "12";
                dateString = dateString.Replace("DEC", "|");
                day = dateString.Substring(0, dateString.IndexOf('|'));
                year = dateString.Substring(dateString.IndexOf('|') + 1, 4);
                string time = string.Empty;
                if (hastime)
                {
                    time = dateString.Substring((dateString.IndexOf(":") - 3) + 1);
                }
                else
                {
                    time = "00:00:00.000";
                }
                dtInternal = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", year, month, day, time));
            }

            return dtInternal;
        }

        private static void ReadFile(ToDo todo)
        {
            // Collects SQL Server info messages for the log. Because
            // FireInfoMessageEventOnUserErrors is set below, errors of severity 16 or lower also
            // arrive here instead of being raised as exceptions.
            void conn_InfoMsg(object sender, SqlInfoMessageEventArgs args)
            {
                _sqlMessages.Add(args.Message);
            }

            string fm = Path.Combine(_exeDir, todo.FileName);
            // Main's reply and move code depends on FileName holding this full path once the call
            // returns.
            todo.FileName = fm;

            CustomerImport customerImport = new CustomerImport();
            WorkOrderImport workOrderImport = new WorkOrderImport();
            EquipmentImport equipmentImport = new EquipmentImport();
            List<PartImport> listImportedParts = new List<PartImport>();

            Console.WriteLine("Line 306: " + fm);
            Console.WriteLine("Line 307: " + fm);

            string fileName = string.Empty;

            // The flag and the builder carry special-instruction text across note lines; the note
            // handling below decides when a run starts and ends.
            bool isSpecialInstruction = false;
            StringBuilder sbSpecialInstructions = new StringBuilder();

            // Position of the current line within its page, starting at 1. It is advanced once per
            // non-blank line and reset when a page marker is seen.
            int lineId = 1;

            try
            {
                List<string> rawLines = WriteFileToText(fm);

                // Blank entries are removed back to front, so RemoveAt does not shift entries that
                // have not been checked yet.
                for (int i = rawLines.Count - 1; i >= 0; i--)
                {
                    if (string.IsNullOrEmpty(rawLines[i]))
                    {
                        rawLines.RemoveAt(i);
                    }
                }

                foreach (string line in rawLines.ToArray())
                {
                    // Single quotes are kept as they are: the staging write passes every value as a
                    // parameter, and the fixed columns stay in place.
                    string cleanLine = line.Trim();

                    
                    // Any line containing Page is taken as a marker, with the page number from
                    // column 78 on. Page 1 restarts the header count, so the marker line itself is
                    // read by case 1; any later page jumps to 18, past every header case, so its
                    // lines are read as detail. A marker with fewer than 78 characters throws
                    // here.
                    if (cleanLine.Contains("Page"))
                    {
                        if(cleanLine.Substring(78).Trim() != "1")
                        {
                            lineId = 18;
                        }

                        if(cleanLine.Substring(78).Trim() == "1")
                        {
                            lineId = 1;
                        }
                    }

                    switch (lineId)
                    {
                        case 1:

                            // The create date runs from column 5 to two places before the first
                            // asterisk: with the asterisk at index 30, the length is 24, covering
                            // indexes 5 to 28. Runs of two spaces are halved once, and the date is
                            // parsed with a time part. With no asterisk the length is negative and
                            // Substring throws.
                            string createDate = cleanLine.Substring(5, cleanLine.IndexOf("*") - 6);
                            createDate = createDate.Trim();
                            createDate = createDate.Replace("  ", " ");

                            workOrderImport.CreateDate = DateFormatter(createDate);
                            break;

                        case 2:
                            // The work order number is the 12 characters after the label and the
                            // segment is the 25 after Seg., each trimmed; the open date is the
                            // rest of the line after Opn Dt, read without a time part. Substring
                            // throws if the line ends before either window.
                            string workOrderNumber = cleanLine.Substring(cleanLine.IndexOf("Work Order") + 10, 12);
                            workOrderNumber = workOrderNumber.Trim();

                            workOrderImport.Number = workOrderNumber;
                            todo.WorkOrder = workOrderNumber;
                            _workOrderNumber = workOrderNumber; //needed for writing to a text file

                            string segment = cleanLine.Substring(cleanLine.IndexOf("Seg.") + 4, 25);
                            segment = segment.Trim();
                            workOrderImport.Segment = segment;

                            string opndate = cleanLine.Substring(cleanLine.IndexOf("Opn Dt")+6);
                            opndate = opndate.Trim();

                            workOrderImport.OpnDt = DateFormatter(opndate, false);

                            break;

                        case 5:
                            // Customer name and number come from fixed windows, columns 3 to 27
                            // and 38 to 47, and are trimmed only when the records are built; a
                            // line shorter than 48 characters throws.
                            customerImport.Name = cleanLine.Substring(3, 25);
                            customerImport.Number = cleanLine.Substring(38, 10);
                            break;

                        case 6:
                            // Both address lines use the same 25-character window as the name.
                            customerImport.Addr1 = cleanLine.Substring(3, 25);
                            break;

                        case 7:
                            customerImport.Addr2 = cleanLine.Substring(3, 25);
                            break;

                        case 8:
                            int commaLoc = cleanLine.IndexOf(",");
                            // The city is everything before the comma. The state is the 2
                            // characters two places after it, and the ZIP is 7 characters starting
                            // five places after it. With no comma, all three are left empty.
                            customerImport.City = commaLoc == -1 ? "" : cleanLine.Substring(3, commaLoc - 3);
                            customerImport.State = commaLoc == -1 ? "" : cleanLine.Substring(cleanLine.IndexOf(",") + 2, 2);
                            customerImport.Zip = commaLoc == -1 ? "" : cleanLine.Substring(commaLoc + 5, 7);
                            break;

                        case 11:


                            // Equipment fields are fixed windows on the trimmed line, and the
                            // meter reading needs at least 67 characters. The serial number is
                            // then looked up with the connection string, and a machine ID of 0
                            // marks the machine as new.
                            equipmentImport.Make = cleanLine.Substring(0, 8).Trim();
                            equipmentImport.Model = cleanLine.Substring(8, 14).Trim();
                            equipmentImport.SerialNumber = cleanLine.Substring(22, 22).Trim();
                            equipmentImport.EquipmentNumber = cleanLine.Substring(42, 16).Trim();
                            equipmentImport.MeterReading = cleanLine.Substring(60, 7).Trim();
                            equipmentImport.MID = CSVObject.MachineExists(equipmentImport.SerialNumber, _connection);
                            if (equipmentImport.MID == 0)
                            {
                                _newMachine = true;
                            }

                            break;

                    }


                    // From position 15 on, lines ending in a space and T are notes read by
                    // keyword, and other lines may be part rows. isSpecialInstruction carries over
                    // between lines, so note lines after SPECIAL INSTRUCTIONS are appended to it
                    // until a keyword line or a non-note line ends the run.
                    if (lineId > 14)
                    {
                        if (cleanLine.EndsWith(" T"))
                        {
                            if (cleanLine.Contains("PM LEVEL"))
                            {
                                isSpecialInstruction = false;
                            }
                            else if (cleanLine.Contains("PM INTERVAL"))
                            {
                                isSpecialInstruction = false;
                                // The interval is the first word after the colon and its space.
                                // Example: a note reading PM INTERVAL: 500 HR PM SERVICE gives
                                // interval 500, and the type skips two words to PM SERVICE and
                                // keeps PM.
                                string interval = cleanLine.Substring(cleanLine.IndexOf(":") + 2);
                                interval = interval.Substring(0, interval.IndexOf(" ")).Trim();

                                // InspectionInterval is set only when the lookup produced a level,
                                // so an interval missing from the lookup leaves both fields as
                                // they were.
                                if(XMLData.IntervalLookup.ContainsKey(interval))
                                    workOrderImport.InspectionLevel = XMLData.IntervalLookup[interval].ToString();

                                if (!string.IsNullOrEmpty(workOrderImport.InspectionLevel))
                                {
                                    workOrderImport.InspectionInterval = interval;
                                }

                                string inspectionType = cleanLine.Substring(cleanLine.IndexOf(":") + 2);
                                inspectionType = inspectionType.Substring(inspectionType.IndexOf(" ") + 1).Trim();
                                inspectionType = inspectionType.Substring(inspectionType.IndexOf(" ") + 1).Trim();
                                if(inspectionType.IndexOf(" ") > 0)
                                {
                                    inspectionType = inspectionType.Substring(0, inspectionType.IndexOf(" ")).Trim();
                                }

                                if(InspectionType.ContainsKey(inspectionType))
                                    workOrderImport.InspectionType = InspectionType[inspectionType].ToString();
                                else
                                    workOrderImport.InspectionType = InspectionType["PM"].ToString();

                                string desc_orig = cleanLine.Substring(cleanLine.IndexOf(":") + 2);
                                // CodeAndDescriptionOriginal stops three characters before the
                                // first run of two spaces and T, then is trimmed: for 500 HR PM
                                // SERVICE followed by six spaces and T, the run is found at index
                                // 21, the cut is at 18, and trimming gives 500 HR PM SERVICE.
                                desc_orig = desc_orig.Substring(0, desc_orig.IndexOf("  T") - 3).Trim();
                                workOrderImport.CodeAndDescriptionOriginal = desc_orig;

                            }
                            else if (cleanLine.Contains("EMPID"))
                            {
                                isSpecialInstruction = false;
                                // The technician ID, like the promise date below, is the first
                                // word after the colon and its space.
                                string tech = cleanLine.Substring(cleanLine.IndexOf(":") + 2);
                                tech = tech.Substring(0, tech.IndexOf(" ")).Trim();
                                workOrderImport.TechnicianUserID = tech;
                            }
                            else if (cleanLine.Contains("PROMISE DATE"))
                            {
                                isSpecialInstruction = false;
                                string promise = cleanLine.Substring(cleanLine.IndexOf(":") + 2);
                                promise = promise.Substring(0, promise.IndexOf(" ")).Trim();
                                // The promise date is read without a time; if no such note
                                // appears, ScheduledStartDate stays unset and is replaced after
                                // the loop.
                                workOrderImport.ScheduledStartDate = DateFormatter(promise, false);
                            }
                            else if (cleanLine.Contains("SPECIAL INSTRUCTIONS"))
                            {
                                isSpecialInstruction = true;
                                string si = cleanLine.Substring(cleanLine.IndexOf(":") + 2);
                                // The first piece of special instructions ends one character
                                // before the double space and T, so any character in that spot is
                                // dropped; continuation lines are cut the same way and joined with
                                // a single space.
                                si = si.Substring(0, si.IndexOf("  T") - 1).Trim();
                                sbSpecialInstructions.Append(si);

                            }
                            else if (isSpecialInstruction)
                            {
                                string si = cleanLine.Substring(0, cleanLine.IndexOf("  T") - 1).Trim();
                                sbSpecialInstructions.Append(string.Format(" {0}", si));
                            }
                        }
                        else
                        {
                            // Any line that does not end in a space and T closes a run of special
                            // instructions.
                            isSpecialInstruction = false;

                            int val = 0;
                            if (cleanLine.Length > 0)
                            {
                                // A non-note line is a part row when its first word is an integer
                                // below 100 and the line contains no HR; with no space at all,
                                // only the first character is tested. Example: a row starting with
                                // 2 gives quantity 2, the part number is the first word from
                                // column 19 on, and the description is the text after it up to the
                                // next double space.
                                if (int.TryParse(cleanLine.Substring(0, cleanLine.IndexOf(" ") == -1 ? 1 : cleanLine.IndexOf(" ")).Trim(), out val))
                                {
                                    if (val < 100 && !cleanLine.Contains("HR"))
                                    {
                                        PartImport part = new PartImport();
                                        string tLine = cleanLine.Substring(19).Trim();
                                        part.Number = tLine.Substring(0, tLine.IndexOf(" "));
                                        tLine = tLine.Substring(tLine.IndexOf(" ")).Trim();
                                        part.Description = tLine.Substring(0, tLine.IndexOf("  ")).Trim();
                                        part.Qty = cleanLine.Substring(0, cleanLine.IndexOf(" ")).Trim();
                                        listImportedParts.Add(part);
                                    }
                                }
                            }
                        }
                    }
                    lineId++;
                }

                // A file with no PROMISE DATE note is scheduled at the time of the import.
                if(workOrderImport.ScheduledStartDate == DateTime.MinValue)
                {
                    workOrderImport.ScheduledStartDate = DateTime.Now;
                }

                // Only records is written to the database; nullRecords feeds the error message and
                // the log.
                List<CSVObject> records = new List<CSVObject>();
                List<CSVObject> nullRecords = new List<CSVObject>();

                // With no part rows, one empty part is added so the work order still produces one
                // staged record.
                if(listImportedParts.Count == 0)
                {
                    listImportedParts.Add(new PartImport() { Description = string.Empty, Qty = string.Empty, Number = string.Empty });
                }

                // One CSVObject is built per part. Each one repeats the same customer, work order
                // and equipment values, and only the part number, description and quantity differ.
                foreach (PartImport part in listImportedParts)
                {
                    CSVObject obj = new CSVObject();
                    obj.Address = string.Format(frmtString, customerImport.Addr1.Trim());
                    obj.Address2 = string.Format(frmtString, customerImport.Addr2.Trim());
                    obj.City = string.Format(frmtString, customerImport.City.Trim());
                    obj.State = string.Format(frmtString, customerImport.State.Trim());
                    obj.CustomerName = string.Format(frmtString, customerImport.Name.Trim());
                    obj.CustomerNumber = string.Format(frmtString, customerImport.Number.Trim());
                    obj.DBSWorkOrderNumber = string.Format(frmtString, workOrderImport.Number.Trim());
                    obj.EquipmentNumber = string.Format(frmtString, equipmentImport.EquipmentNumber.Trim());
                    obj.Make = string.Format(frmtString, equipmentImport.Make.Trim());
                    obj.MeterReading = string.Format(frmtString, equipmentImport.MeterReading.Trim());
                    obj.Model = string.Format(frmtString, equipmentImport.Model.Trim());
                    obj.PartNumber = string.Format(frmtString, part.Number.Trim());
                    obj.PartNumberDescription = string.Format(frmtString, part.Description.Trim());
                    obj.Quantity = string.Format(frmtString, part.Qty.Trim());
                    obj.SegmentNumber = string.Format(frmtString, workOrderImport.Segment.Trim());
                    obj.SerialNumber = string.Format(frmtString, equipmentImport.SerialNumber.Trim());
                    obj.ZipCode = string.Format(frmtString, customerImport.Zip.Trim());
                    obj.CodeAndDescription = string.Format(frmtString, workOrderImport.InspectionLevel.Trim());
                    // Special instructions are the only text value not passed through frmtString,
                    // so quoting never applies to them.
                    obj.SpecialInstructions = sbSpecialInstructions.ToString();
                    obj.CodeAndDescriptionOriginal = string.Format(frmtString, workOrderImport.CodeAndDescriptionOriginal);
                    obj.ContractTypeCode = string.Format(frmtString, "");
                    obj.DateActualStart = string.Format(frmtString, workOrderImport.CreateDate);
                    obj.FamilyCode = string.Format(frmtString, "");
                    obj.FamilyDescription = string.Format(frmtString, "");
                    obj.JobSiteContactName = string.Format(frmtString, "");
                    obj.JobSiteContactPhone = string.Format(frmtString, "");
                    obj.LastServiceDate = string.Format(frmtString, "");
                    obj.PriorityCode = string.Format(frmtString, "");
                    obj.ReferenceDocNumber = string.Format(frmtString, "");
                    obj.ServiceTech = string.Format(frmtString, workOrderImport.TechnicianUserID);
                    obj.StoreDescription = string.Format(frmtString, "");
                    obj.Store = string.Format(frmtString, "");
                    obj.TechName = string.Format(frmtString, "");
                    obj.Year = string.Format(frmtString, "");
                    // "HH" is the 24-hour clock, so 14:00 and 02:00 are told apart without an AM/PM
                    // marker.
                    obj.ScheduledStartDate = string.Format(frmtString, workOrderImport.ScheduledStartDate.ToString("yyyy-MM-dd HH:mm:ss"));
                    obj.InspectionType = string.Format(frmtString, workOrderImport.InspectionType);

                    // Records without a serial number go to nullRecords. The check below runs
                    // inside the loop, so it throws only when the first record lacks a serial
                    // number, and the message lists every property of the null records; the outer
                    // catch then records it.
                    obj.Validate();
                    if (string.IsNullOrEmpty(obj.SerialNumber))
                    {
                        nullRecords.Add(obj);
                    }
                    else
                    {
                        records.Add(obj);
                    }

                    if (records.Count == 0)
                    {
                        StringBuilder sbExceptionMsg = new StringBuilder();
                        foreach (CSVObject nullRecord in nullRecords)
                        {
                            foreach (System.Reflection.PropertyInfo info in nullRecord.GetType().GetProperties())
                            {
                                sbExceptionMsg.AppendLine(string.Format("{0}: {1}", info.Name, info.GetValue(nullRecord, null)));
                            }
                        }

                        throw new ApplicationException(string.Format("Object Validation Error\r\n{0}", sbExceptionMsg.ToString()));
                    }
                }

                // Default destination for a file of this name; the catch below switches it to
                // Fail, and any file of that name already there is deleted before Main moves the
                // new one in.
                fileName = Path.Combine(_exeDir, "Success", Path.GetFileName(fm));

                try
                {
                    using SqlConnection connection = new SqlConnection(_connection);
                    connection.Open();

                    // WriteToDB stages the records over this connection, and a non-empty result is
                    // treated as an error; it is thrown into the catch below, which skips the
                    // import procedure.
                    string response = CSVObject.WriteToDB(records, connection);

                    connection.Close();
                    connection.Dispose();

                    if (!string.IsNullOrEmpty(response))
                    {
                        throw new ApplicationException(response);
                    }

                    

                    using SqlConnection importConnection = new SqlConnection(_connection);
                    using SqlCommand cmd = new SqlCommand("usp_DoImport", importConnection);
                    cmd.CommandTimeout = 0;
                    // The procedure's return value is read through @b, and anything but 0 counts
                    // as failure. Info messages and low-severity errors raised while it runs reach
                    // conn_InfoMsg, which is attached after Open on the same connection.
                    cmd.Parameters.Add("@b", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    cmd.Connection.Open();
                    cmd.Connection.InfoMessage += new SqlInfoMessageEventHandler(conn_InfoMsg);
                    cmd.Connection.FireInfoMessageEventOnUserErrors = true;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.ExecuteNonQuery();
                    if (Convert.ToInt32(cmd.Parameters["@b"].Value) != 0)
                    {
                        throw new Exception("Error happend in the do import");
                    }
                    cmd.Connection.Close();
                    cmd.Dispose();
                    connection.Dispose();

                    //Delete the results so they don't cache and weird stuff happens
                    using SqlConnection deleteConnection = new SqlConnection(_connection);
                    using SqlCommand cmd2 = new SqlCommand("Delete Results_Pelleno", deleteConnection);
                    // Runs only when the procedure returned 0; any earlier throw skips this
                    // delete.
                    cmd2.CommandTimeout = 0;
                    cmd2.Connection.Open();

                    cmd2.CommandType = CommandType.Text;
                    try
                    {
                        cmd2.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    cmd2.Connection.Close();
                    cmd2.Dispose();
                }
                catch (Exception ex)
                {
                    WriteToLog(String.Format("Date: {0} Error: {1}", DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt"), ex.Message));
                    todo.Validation = ex.Message + " " + _workOrderNumber;
                    fileName = Path.Combine(_exeDir, "Fail", Path.GetFileName(todo.FileName));
                }

                Console.WriteLine("Line 584: " + fileName);

                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                if (_log)
                {
                    // This line is written only when the database steps above went through.
                    if (string.IsNullOrEmpty(todo.Validation))
                        WriteToLog(String.Format("Success Date: {0} File Name: {1} Work Order #: {2}{3}",
                            DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt"), fm, _workOrderNumber, "********************************"));

                    // Writes one entry per null record, each with the same file and work order.
                    if (nullRecords.Count > 0)
                    {
                        foreach (CSVObject sn in nullRecords)
                        {
                            WriteToLog(String.Format("Null Serial# Exception Date: {0} File Name: {1} Work Order #: {2}{3}",
                            DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt"), fm, _workOrderNumber, "********************************"));
                        }
                    }

                    if (_sqlMessages.Count > 0)
                    {
                        WriteToLog("***********************SQL Messages************************");
                        foreach (string message in _sqlMessages)
                        {
                            WriteToLog(message);
                        }

                        WriteToLog("*********************End SQL Messages**********************");
                        _sqlMessages.Clear();

                    }
                }

                // Success is decided by the database: the newest WorkOrder row with this number
                // must exist and must have an Inspection row. MAX returns NULL when no row
                // matches, which is read as 0.
                using (SqlConnection conn = new SqlConnection(_connection))
                {
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.Connection.Open();
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = "Select MAX(ID) from WorkOrder where Number = @number";
                    cmd.Parameters.AddWithValue("@number", workOrderImport.Number);
                    cmd.CommandType = CommandType.Text;
                    // ExecuteScalar runs twice when the result is not NULL, and the cast needs the
                    // ID column to come back as an int.
                    int orderId = cmd.ExecuteScalar() == DBNull.Value ? 0 : (int)cmd.ExecuteScalar();
                    cmd.Dispose();
                    if (orderId > 0)
                    {
                        cmd.CommandText = string.Format("Select ID from Inspection where workorderid = {0}", orderId);
                        // When the inspection query returns no row, ExecuteScalar gives null, the
                        // pattern fails and the ID becomes 0, which reports a missing template.
                        orderId = cmd.ExecuteScalar() is int inspectionId ? inspectionId : 0;
                        if (orderId > 0)
                        {
                            todo.Success = true;
                        }
                        else
                        {
                            todo.Validation += "\r\n" + string.Format("Work Order was created successfully.  However, it appears there is no template for this model: {0}", equipmentImport.Model);
                            todo.Success = false;
                        }
                    }
                    else
                    {
                        todo.Validation += "\r\n" + string.Format("Failed to import work order {0}", workOrderImport.Number);
                    }
                }
            }
            catch (Exception ex)
            {
                string message = string.Empty;
                try
                {
                    message = string.Format("Date: {0} Error: {1}\r\nError occured in line # {2}",
                        DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt"),
                        ex.Message,
                        lineId);
                }
                catch (Exception exq)
                {
                    Console.Write(exq.Message);
                }
                WriteToLog(message);

                fileName = Path.Combine("Fail", fm);
                try
                {
                    Console.WriteLine("Line 634: " + fm);
                    Console.WriteLine("Line 635: " + fileName);
                }
                catch (Exception exq)
                {
                    Console.WriteLine(exq.Message);
                }

                todo.Success = false;
                // Validation gains the failure text on a new line after anything already there.
                todo.Validation += "\r\n" + string.Format("Failed to import work order {0}.  Error: {1}", workOrderImport.Number, message);
            }
        }

        /// <summary>
        /// Creates or overwrites the file and writes a three-line banner; WriteToLog calls it only
        /// when the file does not exist yet.
        /// </summary>
        private static void CreateLogFile(string logfile)
        {
            // Create a file to write to.

            using (StreamWriter sw = System.IO.File.CreateText(logfile))
            {
                sw.WriteLine("******************************************");
                sw.WriteLine("****************IMPORT LOG****************");
                sw.WriteLine("******************************************");
            }
        }

        public static void WriteToLog(string message, string sqlmessage = "")
        {
            // The path is relative, so it resolves against the current directory, the same one
            // Main stored in _exeDir, as long as that directory does not change during the run.
            string logfile = Path.Combine("Log","log.log");
            if (File.Exists(logfile) == false)
                CreateLogFile(logfile);

            // Each call opens, appends to and closes the file; the optional second argument is
            // written as its own line only when it is non-empty.
            using (StreamWriter sw = File.AppendText(logfile))
            {
                sw.WriteLine(message);
                if (!string.IsNullOrEmpty(sqlmessage))
                    sw.WriteLine(sqlmessage);
            }
        }
    }
}
