using cynetec.RESTObjects;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Data;
using System.Runtime.InteropServices;

namespace cynetec
{
    internal class Program
    {
        /// <summary>
        /// Chooses the branch in `ReadFile`: true sends each parsed file to `APIPush`, false builds
        /// CSV rows and runs the SQL import.
        /// </summary>
        private static bool _runAPI = true;
        /// <summary>
        /// Gates the summary, exception-row and SQL-message lines written after a SQL-branch
        /// import; errors are logged regardless of this flag.
        /// </summary>
        private static bool _log = true;
        /// <summary>
        /// Used by the SQL branch of `ReadFile` and by `CSVObject.MachineExists` while the
        /// equipment line is parsed, so a SQL connection is opened even when `_runAPI` is true.
        /// </summary>
        private static string _connection = "Data Source=192.168.0.7;Initial Catalog=Connexion_Pelleno;User ID=YOUR_DB_USER;Password=YOUR_DB_PASSWORD;Encrypt=No;TrustServerCertificate=true;Persist Security Info=True;";
        private static JSONSetting _settings;
        /// <summary>
        /// Set from the second header line of each file and kept until the next file overwrites it;
        /// the SQL-branch log lines and validation text read it.
        /// </summary>
        private static string _workOrderNumber = string.Empty;
        /// <summary>
        /// Set in `Main` to "Windows", "Mac" or "Linux"; if no platform check matches it stays null
        /// and `SetupDirectories` falls through its default case, leaving every path unset.
        /// </summary>
        private static string _os;
        private static string _logDir;
        /// <summary>
        /// Path of the run log written through the separate log class; `WriteToLog` writes to a
        /// different file, log.log, in the same folder.
        /// </summary>
        private static string _logFile;
        private static string _successDir;
        private static string _failureDir;
        private static string _downloadDir;
        /// <summary>
        /// Filled by `connection_InfoMessage` during the import procedure; written out and cleared
        /// after each file so messages do not carry over to the next import.
        /// </summary>
        private static List<string> _sqlMessages = new List<string>();
        /// <summary>
        /// Created in `ListsAndDefaults`; every REST call in this class goes through it, so it is
        /// null until that method has run.
        /// </summary>
        private static RESTService _rservice;
        /// <summary>
        /// The reference lists below are fetched once per run; `CreateNewCustomer` and
        /// `CreateNewModel` append new records, so later files in the same run see them without
        /// another fetch.
        /// </summary>
        private static List<User> _users;
        /// <summary>
        /// Priority, reason and status are built in `ListsAndDefaults` and the same three objects
        /// are attached to every posted work order.
        /// </summary>
        private static Priority _priority;
        private static Reason _reason;
        private static Status _status;
        /// <summary>
        /// Overwritten by every `IsNewMachine` call with that search's result, so it holds only the
        /// latest serial-number search, not a full list.
        /// </summary>
        private static List<Equipment> _machines;
        private static List<Customer> _customers;
        private static List<Make> _makes;
        private static List<Product> _products;
        private static List<Model> _models;
        private static List<InspectionType> _inspectionTypes;
        private static List<Template> _templates;
        private static string _exeDir;


        /// <summary>
        /// Set by `ReadFile` when the SQL lookup returns 0, but `APIPush` reassigns it from the
        /// REST search before reading it, so only the REST result decides that path.
        /// </summary>
        private static bool _newMachine = false;
        private static bool _newMake = false;
        private static bool _newModel = false;
        private static bool _newCustomer = false;
        /// <summary>
        /// Read by `frmtString`; when false every value put into a `CSVObject` is copied as is, and
        /// when true it is wrapped in double quotes.
        /// </summary>
        private static bool _quoted = false;


        /// <summary>
        /// Credentials handed to the confidential client in `Main`; only the AppID, SecretV and
        /// TenentID entries are read there.
        /// </summary>
        private static Dictionary<string, string> _keys = new Dictionary<string, string>
        {
            { "SecretV", "YOUR_CLIENT_SECRET" },
            { "SecretID", "YOUR_SECRET_ID" },
            { "ObjectId", "YOUR_OBJECT_ID" } ,
            { "TenentID", "YOUR_TENANT_ID" } ,
            { "AppID", "YOUR_APP_ID" }
        };

        /// <summary>
        /// Holds the working directory captured in `Main` after the reference data loads; before
        /// that it is null.
        /// </summary>
        public static string ExeDir { get { return _exeDir; } }

        /// <summary>
        /// Maps the parsed customer fields onto a new `Customer`, stamps the current time and user
        /// -1 for both create and update, and posts it. The object the service returns replaces the
        /// local one and is appended to `_customers`, so a later file with the same name finds it
        /// through `IsNewCustomer` instead of posting a second customer. The name and address are
        /// posted as parsed, including the padding from the fixed-width columns.
        /// </summary>
        private static Customer CreateNewCustomer(CustomerImport c,  ToDo todo)
        {
            Customer newCust = new Customer();
            newCust.Name = c.Name;
            newCust.Address = c.Addr1;
            newCust.Address2 = c.Addr2;
            newCust.City = c.City;
            newCust.State = c.State;
            newCust.CreateDate = DateTime.Now;
            newCust.CreateUserID = -1;
            newCust.UpdateDate = DateTime.Now;
            newCust.UpdateUserID = -1;
            newCust.IsActive = true;
            newCust.Number = c.Number;
            newCust.ZipCode = c.Zip;
            string jsonNewCustObj = Serialize.ToJson(newCust);
            // The service response replaces `newCust`, so the caller and the cache both get the
            // object the service returned rather than the one built here.
            newCust = _rservice.PostRest<Customer>(jsonNewCustObj, "customers.svc");
            _customers.Add(newCust);

            return newCust;
        }

        /// <summary>
        /// Builds a model from the trimmed model text and the given default product, attaching an
        /// existing make when one with the same trimmed name is cached. Otherwise it first posts a
        /// new make and caches it. Both the make and the model are replaced by the service
        /// responses and appended to their caches, so repeated files in one run reuse them.
        /// </summary>
        private static Model CreateNewModel(Product defaultP, EquipmentImport eq,  ToDo todo)
        {
            Model m = new Model();
            m.Name = eq.Model.Trim();
            m.IsActive = true;
            m.CreateDate = DateTime.Now;
            m.CreateUserID = -1;
            m.UpdateDate = DateTime.Now;
            m.UpdateUserID = -1;
            m.Product = defaultP;
            // Both sides are trimmed so cached names that carry trailing spaces still match; "ABC
            // " in the cache matches "ABC" from the file.
            Make mk = _makes.Where(x => x.Name.Trim() == eq.Make.Trim()).FirstOrDefault();
            if(mk == null)
            {
                mk = new Make();
                mk.Name = eq.Make.Trim();
                mk.CreateDate = DateTime.Now;
                mk.CreateUserID = -1;
                mk.UpdateDate = DateTime.Now;
                mk.UpdateUserID = -1;
                mk.IsActive = true;
                mk.Description = eq.Make.Trim();
                string makeJson = Serialize.ToJson(mk);
                mk = _rservice.PostRest<Make>(makeJson, "makes.svc");
                _makes.Add(mk);
            }
            m.Make = mk;
            string jsonNewModelObj = Serialize.ToJson(m);
            m = _rservice.PostRest<Model>(jsonNewModelObj, "models.svc");
            _models.Add(m);
            return m;
            
        }

        /// <summary>
        /// Builds a machine from the parsed equipment line, copying make and product from the
        /// chosen model, using the serial number as both serial and description, and linking the
        /// customer. The posted result is returned but not added to `_machines`; the next
        /// `IsNewMachine` call reloads that list anyway.
        /// </summary>
        private static Equipment CreateNewMachine(EquipmentImport eq, Model mdl, Customer cust, ToDo todo)
        {
            Equipment equipment = new Equipment();
            equipment.Model = mdl;
            equipment.Make = mdl.Make;
            equipment.Product = mdl.Product;
            equipment.BarcodeID = null;
            equipment.CreateDate = DateTime.Now;
            equipment.UpdateDate = DateTime.Now;
            equipment.UpdateUserID = -1;
            equipment.CreateUserID = -1;
            equipment.Description = eq.SerialNumber;
            equipment.IsActive = true;
            equipment.LastServiceDate = null;
            equipment.Location = null;
            // Every machine created here gets this same year string, whatever the file contains.
            equipment.ManufacturerYear = "2000";
            equipment.MeterReading = eq.MeterReading;
            equipment.Number = eq.EquipmentNumber;
            equipment.Odometer = null;
            equipment.SerialNumber = eq.SerialNumber;
            equipment.Customer = cust;
            string jsonEq = Serialize.ToJson(equipment);
            equipment = _rservice.PostRest<Equipment>(jsonEq, "Equipments.svc");
            return equipment;

        }
        
        public static void APIPush(CustomerImport c, WorkOrderImport wo, List<PartImport> parts,  EquipmentImport eq, ToDo todo )
        {
            Equipment newMachine = new Equipment();
            // Exact match on trimmed names; a null result only triggers the fallback search when
            // the machine is new.
            Model model = _models.Find(x => x.Name.Trim() == eq.Model.Trim());
            // The product with ID 14, if cached, becomes the product of any model created below;
            // if it is not cached, null is passed through.
            Product prod = _products.Find(x => x.ID == 14);

            // Customers are matched by name only, so a parsed customer number that differs from
            // the cached one does not cause a new customer to be created.
            Customer cust = IsNewCustomer(c.Name);
            if(cust == null)
                cust = CreateNewCustomer(c, todo);
            
            // Only results whose serial number equals the file's exactly, case-sensitive, count as
            // existing machines; an empty list means a new machine is created.
            List<Equipment> eq2 = IsNewMachine(eq.SerialNumber).FindAll(x => x.SerialNumber == eq.SerialNumber);
            _newMachine = eq2.Count == 0;
            if(_newMachine)
            {
                if(model == null)
                {
                    //maybe this model is a sub string of an actual one , get the last one.
                    
                    string sModel = eq.Model.Trim().Substring(0, eq.Model.Length -1);
                    // The prefix drops the last character of the model text, e.g. "X123A" becomes
                    // "X123", and any cached model whose name contains it matches, with the
                    // highest ID winning. An empty model text makes the length -1 and `Substring`
                    // throws, which ends this file in `ReadFile`'s catch.
                    model = _models.Where(x => x.Name.Contains(sModel)).OrderBy(x => x.ID).LastOrDefault();
                    // With no exact or prefix match, a model (and, if needed, a make) is posted
                    // before the machine can reference it.
                    if (model == null)
                        model = CreateNewModel(prod, eq,  todo);
                    newMachine = CreateNewMachine(eq, model, cust,  todo);
                }
                else
                {
                    newMachine = CreateNewMachine(eq, model, cust, todo);
                }
            }
            else
            {
                // For an existing machine the last exact-serial match is used, and its customer is
                // replaced in the local object only, so the file's customer travels with the work
                // order; no separate machine update is posted here.
                newMachine = eq2.FindAll(x => x.SerialNumber == eq.SerialNumber).LastOrDefault();
                newMachine.Customer = cust;
            }

            // A template must match the inspection level, inspection type and exact model text. A
            // level or type left null by the parser converts to 0, while an empty string would
            // throw a `FormatException`.
            Template t = _templates.Find(x => x.InspectionLevel.ID == Convert.ToInt32(wo.InspectionLevel)
                                        && x.InspectionType.ID == Convert.ToInt32(wo.InspectionType) 
                                        && x.Name == eq.Model);
            if (t == null)
            {
                // Falls back to the same drop-last-character prefix used for models, keeping level
                // and type, with the highest template ID winning; this runs for existing machines
                // as well.
                string prefix = eq.Model.Trim();
                prefix = prefix.Substring(0, prefix.Length -1);
                t = _templates.Where(x => x.InspectionLevel.ID == Convert.ToInt32(wo.InspectionLevel) 
                                      && x.InspectionType.ID == Convert.ToInt32(wo.InspectionType) 
                                      && x.Name.Contains(prefix)).OrderBy(x => x.ID).LastOrDefault();
                // The missing template is recorded here, but the work order is still posted below,
                // so the sender learns that the order exists without inspections.
                if(t == null || t.ID == 0)
                {
                    todo.Success = false;
                    todo.Validation = todo.Validation + " No template for this model.";
                }
            }

            User technician;
            // The technician is the user whose `Number` equals the trimmed employee ID from the
            // file; with no match the work order is posted with a null technician.
            technician = _users.Find(x => x.Number == wo.TechnicianUserID.Trim());
                WorkOrder workOrder = new WorkOrder();
                workOrder.Number = wo.Number;
                workOrder.Technician = technician;
                workOrder.Reason = _reason;
                workOrder.Priority = _priority;
                workOrder.Status = _status;
                workOrder.CreateDate = DateTime.Now;
                workOrder.CreateUserID = -1;
                workOrder.Equipment = newMachine;
                workOrder.Customer = cust;
                // The meter reading is text from fixed columns; an empty value makes
                // `Convert.ToDecimal` throw, which `ReadFile` catches and reports as a failed
                // import.
                workOrder.MeterReading = Convert.ToDecimal(eq.MeterReading);
                workOrder.ScheduledStartDate = wo.OpnDt;
                // The schedule spans one day from the opened date; the promise date parsed into
                // `wo.ScheduledStartDate` is not used on this path.
                workOrder.ScheduledEndDate = wo.OpnDt.AddDays(1);
                workOrder.UpdateDate = DateTime.Now;
                workOrder.UpdateUserID = -1;
                string workOrderJson = Serialize.ToJson(workOrder);
                RALRETRALog.WriteToLog(_logFile, $"Creating Work Order: {workOrder.Number}");
                // The response replaces `workOrder`, so the ID used in the inspection requests
                // below is the one the service assigned.
                workOrder = _rservice.PostRest<WorkOrder>(workOrderJson, "workorders.svc");

            if (t == null || t.ID == 0)
            {
                // `model` is still null when an existing machine's model text had no exact cached
                // match, so the raw model text from the file is shown instead.
                todo.Validation = todo.Validation + Environment.NewLine + $"Work Order {workOrder.Number} was created but there is no template matching model # {model?.Name ?? eq.Model}";
                todo.Success = false;
            }
            else
            {
                RALRETRALog.WriteToLog(_logFile, $"Creating Inspections for Workorder {workOrder.Number}");
                Dictionary<string, string> restParams = new Dictionary<string, string>();
                // The "create" parameter carries template ID, work order ID and -1 separated by
                // slashes; for example template 52 and work order 900 give "52/900/-1".
                restParams.Add("create", $"{t.ID}/{workOrder.ID}/{-1}");
                var inspection = _rservice.RestGet<Inspection>(true, "inspections.svc", restParams);
                // A second inspection is requested with a fixed template ID, reusing the same
                // parameter dictionary; its result never affects `Success`.
                restParams["create"] = $"{1691}/{workOrder.ID}/{-1}";
                var inspection2 = _rservice.RestGet<Inspection>(true, "inspections.svc", restParams);
                // `Success` is set true only when the first inspection comes back with a non-zero
                // ID; otherwise it keeps whatever value it already had.
                if (inspection != null && inspection.ID != 0)
                {
                    todo.Success = true;
                }
            }
            

          
        }

        /// <summary>
        /// Returns the cached customer whose trimmed name equals the trimmed input; when several
        /// match, the last in cache order wins, which is the most recently appended if one was
        /// created this run. Null means no match.
        /// </summary>
        private static Customer IsNewCustomer(string name)
        {
           List<Customer> customers = _customers.FindAll(x => x.Name.Trim() == name.Trim());
           if (customers.Count > 1) return customers.LastOrDefault();
           else if (customers.Count == 1) return customers[0];
            else return null;
        }

        /// <summary>
        /// Runs a fresh search on every call and stores the result in `_machines`; the caller still
        /// filters for exact serial equality because the search term alone decides what the service
        /// returns.
        /// </summary>
        private static List<Equipment> IsNewMachine(string serial)
        {
            Dictionary<string, string> restParams = new Dictionary<string, string>();
            restParams.Add("search", serial);
            _machines = _rservice.RestGet<Equipment>("equipments.svc", restParams);
            return _machines;
        }

        /// <summary>
        /// Creates the REST client against `ActiveService`, so `IsLocalNetwork` must have run
        /// first, then loads every reference list in full. Status, priority and reason are not
        /// fetched; they are built locally with fixed IDs and names and reused for every work order
        /// in the run.
        /// </summary>
        private static void ListsAndDefaults()
        {
            _rservice = new RESTService();
            _rservice.BaseUrl = _settings.Garvaria.ActiveService;
            _customers = _rservice.RestGet<Customer>("customers.svc", null);
            _makes = _rservice.RestGet<Make>("makes.svc", null);
            _products = _rservice.RestGet<Product>("products.svc", null);
            _models = _rservice.RestGet<Model>("models.svc", null);
            _inspectionTypes = _rservice.RestGet<InspectionType>("inspectionTypes.svc", null);
            _templates = _rservice.RestGet<Template>("templates.svc", null);
            _users = _rservice.RestGet<User>("users.svc", null);

            _status = new Status();
            _status.ID = 1;
            _status.Name = "Open";

            _priority = new Priority();
            _priority.ID = 3;
            _priority.Name = "Medium";

            _reason = new Reason();
            _reason.ID = 9;
            _reason.Name = "Cust. Request";
            _reason.IsActive = true;
            _reason.CreateDate = new DateTime(2013, 10, 1, 9, 23, 7);
            _reason.CreateUserID = -1;
            _reason.UpdateDate = new DateTime(2013, 10, 1, 9, 23, 7);
            _reason.UpdateUserID = -1;
        }

       
        /// <summary>
        /// Any GET that completes selects the local service, because the response status is never
        /// checked. Any exception, such as an unreachable host or `HttpClient`'s default timeout,
        /// selects the remote service.
        /// </summary>
        private static async System.Threading.Tasks.Task IsLocalNetwork()
        {
            HttpClient httpClient = new HttpClient();
            try
            {
                var response = await httpClient.GetAsync(_settings.Garvaria.Check);
                _settings.Garvaria.ActiveService = _settings.Garvaria.LocalService;
            }
            catch
            {
                _settings.Garvaria.ActiveService = _settings.Garvaria.RemoteService;
            }
        }

        static async System.Threading.Tasks.Task Main(string[] args)
        {
            
            // Settings must load before the network probe, and the probe must finish before
            // `ListsAndDefaults`, because the REST base URL comes from `ActiveService`.
            _settings = JSONMethods.GetSettings();
            await IsLocalNetwork();
            if (IsWindows())
                _os = "Windows";
            else if (IsMacOS())
                _os = "Mac";
            else if (IsLinux())
                _os = "Linux";

            // The folders are resolved before the run log is started, since `_logFile` is set
            // here.
            SetupDirectories();


            RALRETRALog.Begin(_logFile);
            ListsAndDefaults();
           
            RALRETRALog.WriteToLog(_logFile, $"Default data loaded..... {DateTime.Now.ToShortDateString()} {DateTime.Now.ToLongTimeString()}");

            // This is the process's current working directory, which may differ from the folder
            // holding the executable.
            _exeDir = Environment.CurrentDirectory;

            List<ToDo> todos = new List<ToDo>();

            // The client-credentials flow obtains an app-only token from the application ID,
            // secret and tenant, with no signed-in user.
            IConfidentialClientApplication cca = ConfidentialClientApplicationBuilder
                .Create(_keys["AppID"])
                .WithClientSecret(_keys["SecretV"])
                .WithTenantId(_keys["TenentID"]).Build();

            // The ".default" scope requests whatever Exchange permissions the application has been
            // granted.
            var ewsScopes = new string[] { "https://outlook.office365.com/.default" };
            try
            {
                RALRETRALog.WriteToLog(_logFile, $"Connectiong to Exchange Server....{DateTime.Now.ToShortDateString()} {DateTime.Now.ToLongTimeString()}");
                var authResult = await cca.AcquireTokenForClient(ewsScopes).ExecuteAsync();
                var ewsClient = new ExchangeService();
                ewsClient.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                ewsClient.Credentials = new Microsoft.Exchange.WebServices.Data.OAuthCredentials(authResult.AccessToken);
                // App-only tokens have no mailbox of their own, so every EWS call is made on
                // behalf of this impersonated address.
                ewsClient.ImpersonatedUserId =
                    new ImpersonatedUserId(ConnectingIdType.SmtpAddress, "importer@mail.example");

                Mailbox mb = new Mailbox("imports@mail.example");
                // The Inbox of a named mailbox is searched, which may differ from the impersonated
                // account.
                FolderId fid = new FolderId(WellKnownFolderName.Inbox, mb);


                List<SearchFilter> searchFilterCollection = new List<SearchFilter>();
                // Each subject variant becomes a substring filter and they are combined with OR,
                // so a message matching any one of them is returned.
                var filters = "Pelleno Import;PELLENO IMPORT;pelleno import;TEST Pelleno".Split(';');
                foreach (var s in filters)
                    searchFilterCollection.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, s));

                SearchFilter searchFilter = new SearchFilter.SearchFilterCollection(
                    LogicalOperator.Or,
                    searchFilterCollection.ToArray());

                // At most 100 matching items are returned, newest first; older matches beyond that
                // are left for a later run. Only ID, subject and received time are loaded, so each
                // item must be loaded again before `IsRead` or its attachments can be read.
                ItemView view = new ItemView(100);
                view.PropertySet = new PropertySet(BasePropertySet.IdOnly,
                    ItemSchema.Subject, ItemSchema.DateTimeReceived);
                

                view.OrderBy.Add(ItemSchema.DateTimeReceived, SortDirection.Descending);
                view.Traversal = ItemTraversal.Shallow;

                FindItemsResults<Item> findResults = ewsClient.FindItems(fid, searchFilter, view);
                List<EmailMessage> messages = new List<EmailMessage>();
                // This first pass only counts unread messages for the log; the loop below walks
                // the same results again and decides on its own what to process.
                foreach (Item item in findResults.Items)
                {
                    EmailMessage message = (EmailMessage) item;
                    message.Load();
                    if(!message.IsRead)
                        messages.Add(message);
                }
                RALRETRALog.WriteToLog(_logFile, $"Found {messages.Count} emails");

                foreach(EmailMessage msg in findResults.Items)
                {
                    msg.Load();
                    if(!msg.IsRead )
                    {
                        if (msg.HasAttachments)
                        {
                            foreach (Attachment attachment in msg.Attachments)
                            {
                                attachment.Load();
                                // Only file attachments are saved; attached mail items are
                                // skipped.
                                if (attachment is FileAttachment)
                                {
                                    //make a todo objec to store the file name that was downloaded from the atachment..
                                    string attachmentFileName = Path.GetFileName(attachment.Name);
                                    ToDo todo = new ToDo();
                                    todo.Sender = msg.Sender.Address;
                                    todo.SenderName = msg.Sender.Name;
                                    todo.FileName = attachmentFileName;
                                    todos.Add(todo);
                                    FileAttachment fAttachment = attachment as FileAttachment;
                                    string fileAttachmentPath = Path.Combine(_downloadDir, attachmentFileName);
                                    File.WriteAllBytes(fileAttachmentPath, fAttachment.Content);
                                    // The message is marked read and saved right after its file is
                                    // stored, so the next run skips it even if the import later
                                    // fails.
                                    msg.IsRead = true;
                                    msg.Update(ConflictResolutionMode.AlwaysOverwrite);
                                
                                }
                            }

                       
                        }
                    }
                }

                RALRETRALog.WriteToLog(_logFile, $"Importing RALRETRA files....{DateTime.Now.ToShortDateString()} {DateTime.Now.ToLongDateString()}");
                // Per file, the interval lookup and the inspection-type dictionary are rebuilt
                // before parsing, because `ReadFile` reads both while handling the interval line.
                foreach(var import in todos)
                {
                    BeginImport(import);
                    GetInspectionTypes();
                    ReadFile(import);
                }

                

                // Replies go out only after every file has been imported; by then `ReadFile` has
                // replaced each `FileName` with the combined download path, so only the name part
                // is shown.
                foreach(var sendMsg in todos)
                {
                    Microsoft.Exchange.WebServices.Data.EmailMessage msgToSend =
                   new Microsoft.Exchange.WebServices.Data.EmailMessage(ewsClient);
                    RALRETRALog.WriteToLog(_logFile, $"Sending Message to: {sendMsg.Sender}\r\nFor Work Order: {sendMsg.WorkOrderNumber}\r\nRALRETRA File: {Path.GetFileName(sendMsg.FileName).Trim()}");
                    string body = "RALRETRA File: {0} Work Order:{1} {2}";
                    if (sendMsg.Success)
                        body = string.Format(body, Path.GetFileName(sendMsg.FileName).Trim(), sendMsg.WorkOrderNumber, "Was Imported Successfully");
                    else
                    {
                        body = string.Format(body, Path.GetFileName(sendMsg.FileName).Trim(), sendMsg.WorkOrderNumber, $"Had Errors while importing: {sendMsg.Validation}");
                        // Failed imports send the original file back with the error text;
                        // successful ones get only the result line.
                        msgToSend.Attachments.AddFileAttachment(Path.Combine(_downloadDir,sendMsg.FileName));
                    }


                    string fileNameOnly = Path.GetFileName(sendMsg.FileName);
                    msgToSend.Subject = fileNameOnly;
                    msgToSend.ToRecipients.Add(new EmailAddress(sendMsg.Sender));
                    // Every reply is also copied to a fixed support address.
                    msgToSend.CcRecipients.Add(new EmailAddress("support@mail.example"));
                    msgToSend.Body = body;
                    // Sends the reply and keeps a copy in the sender mailbox's Sent Items.
                    msgToSend.SendAndSaveCopy();
                    string pathToFile = Path.Combine(_downloadDir, sendMsg.FileName);

                    //move it to where it needs to go, replacing a file of the same name.
                    if (sendMsg.Success)
                        File.Move(pathToFile,Path.Combine(_successDir, fileNameOnly), true);
                    else
                        File.Move(sendMsg.FileName,Path.Combine(_failureDir, fileNameOnly), true);
                  


                   
                }
            }

            catch (MsalException ex)
            {
                // `MsalException` is caught before `Exception` because it is the more specific
                // type; a token failure logs and skips the mailbox work entirely.
                RALRETRALog.WriteToLog(_logFile, $"Error acquiring access token: {ex}");
            }

            catch (Exception ex)
            {
                // Any other failure in the mailbox, import or reply steps stops the remaining work
                // for the run and is only logged here.
                RALRETRALog.WriteToLog(_logFile, $"Error: {ex}");
            }
            // The console wait happens only under a debugger, so scheduled runs exit without
            // blocking.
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
        /// Picks the settings entry for the detected OS by its fixed name and copies its log,
        /// success, failure and temp paths. On Windows, forward slashes are turned into
        /// backslashes. If the entry is missing, `Find` returns null and the property reads throw.
        /// The log, failure and success folders are created when absent. The download folder is not
        /// created, so it must already exist before attachments are saved.
        /// </summary>
        private static void SetupDirectories()
        {
            OS os = new OS();
            switch (_os)
            {
                case "Windows":
                    os = _settings.OSs.Find(x => x.Name == "WINDOWS");
                    _logDir = os.Log.Replace("/", @"\");
                    _logFile = Path.Combine(os.Log.Replace("/", @"\"), "ralretra.log");
                    _successDir = os.Success.Replace("/", @"\");
                    _failureDir = os.Fail.Replace("/", @"\");
                    _downloadDir = os.Temp.Replace("/", @"\");
                    break;
                case "Mac":
                    os = _settings.OSs.Find(x => x.Name == "OSX");
                    _logDir = os.Log;
                    _logFile = Path.Combine(os.Log, "ralretra.log");
                    _successDir = os.Success;
                    _failureDir = os.Fail;
                    _downloadDir = os.Temp;

                    break;
                case "Linux":
                    os = _settings.OSs.Find(x => x.Name == "LINUX");
                    _logDir = os.Log;
                    _logFile = Path.Combine(os.Log, "ralretra.log");
                    _successDir = os.Success;
                    _failureDir = os.Fail;
                    _downloadDir = os.Temp;
                    break;
                default:
                    break;
            }
            if (!Directory.Exists(_logDir))
                Directory.CreateDirectory(_logDir);
            if (!Directory.Exists(_failureDir))
                Directory.CreateDirectory(_failureDir);
            if (!Directory.Exists(_successDir))
                Directory.CreateDirectory(_successDir);
        }

        /// <summary>
        /// Maps inspection type name to ID; `Add` throws on a duplicate name, and `ReadFile` falls
        /// back to the "PM" key, which must therefore be present.
        /// </summary>
        public static Dictionary<string, int> InspectionType;
        public static void GetInspectionTypes()
        {
            List<InspectionType> types = _rservice.RestGet<InspectionType>("inspectiontypes.svc", null);
            InspectionType = new Dictionary<string, int>();
            foreach(InspectionType t in types)
            {
                InspectionType.Add(t.Name, t.ID);
            }
        }
  

        
        /// <summary>
        /// Format string applied to every CSV field; with `_quoted` false it copies the value
        /// unchanged.
        /// </summary>
        private static string frmtString
        {
            get
            {
                if (_quoted)
                    return "\"{0}\"";
                else
                    return "{0}";
            }
        }

        

       

        /// <summary>
        /// Reads the whole file and removes every carriage return, so CRLF endings become LF-only,
        /// then splits on LF. For example "A\r\nB\r\r\nC" becomes lines "A", "B" and "C". Blank
        /// lines remain as empty strings, which `ReadFile` removes. A file that uses bare CR line
        /// endings would end up as a single line.
        /// </summary>
        private static List<string> WriteFileToText(string file)
        {
            List<string> lines = new List<string>();
            string fileText = string.Empty;
            using (StreamReader sr = new StreamReader(file))
            {
                //take out stuff that is wrong with the file here.
                fileText = sr.ReadToEnd().Trim();
                fileText = fileText.Replace("\r\r\r", "");
                fileText = fileText.Replace("\r\r", "");
                fileText = fileText.Replace("\r", "");
                sr.Close();
                
            }

            string[] lineArray = fileText.Trim().Split('\n');
            lines.AddRange(lineArray);
            return lines;
        }

        /// <summary>
        /// Finds a month token, replaces it with "|", takes the text before it as the day and the
        /// four characters after it as the year, and takes the time from two characters before the
        /// first colon. For example "16JAN2022 14:32" becomes "16|2022 14:32", giving day "16",
        /// year "2022" and time "14:32", which parses as 2022-01-16 14:32. Full month names are
        /// tested before their abbreviations so "MARCH" is replaced whole instead of leaving "CH"
        /// in front of the year. A zero-for-O "0CT" is also accepted, and any text with no earlier
        /// match is treated as December. With `hastime` false the time is midnight.
        /// </summary>
        private static DateTime DateFormatter(string d, bool hastime = true)
        {
            //JAN 16 22 2:32 PM
            string m, dt, y, t;
            DateTime dOut = new DateTime();
            if (d.IndexOf("JAN") != -1)
            {
                m = "01";
                d = d.Replace("JAN", "|");
                dt = d.Substring(0, d.IndexOf("|"));
                y = d.Substring(d.IndexOf("|") + 1, 4);
                if (hastime)
                    t = d.Substring(d.IndexOf(":") - 3 + 1);
                else
                    t = "00:00:00.000";
                dOut = DateTime.Parse($"{y}-{m}-{dt} {t}");
            }
            else if (d.IndexOf("FEB") != -1)
            {
                m = "02";
                d = d.Replace("FEB", "|");
                dt = d.Substring(0, d.IndexOf("|"));
                y = d.Substring(d.IndexOf("|") + 1, 4);
                if (hastime)
                    t = d.Substring(d.IndexOf(":") - 3 + 1);
                else
                    t = "00:00:00.000";
                dOut = DateTime.Parse($"{y}-{m}-{dt} {t}");
            }
            else if (d.IndexOf("MARCH") != -1)
            {
                m = "03";
                d = d.Replace("MARCH", "|");
                dt = d.Substring(0, d.IndexOf("|"));
                y = d.Substring(d.IndexOf("|") + 1, 4);
                if (hastime)
                    t = d.Substring(d.IndexOf(":") - 3 + 1);
                else
                    t = "00:00:00.000";
                dOut = DateTime.Parse($"{y}-{m}-{dt} {t}");
            }
            else if (d.IndexOf("MAR") != -1)
            {
                m = "03";
                d = d.Replace("MAR", "|");
                dt = d.Substring(0, d.IndexOf("|"));
                y = d.Substring(d.IndexOf("|") + 1, 4);
                if (hastime)
                    t = d.Substring(d.IndexOf(":") - 3 + 1);
                else
                    t = "00:00:00.000";
                dOut = DateTime.Parse($"{y}-{m}-{dt} {t}");
            }
            else if (d.IndexOf("APRIL") != -1)
            {
                m = "04";
                d = d.Replace("APRIL", "|");
                dt = d.Substring(0, d.IndexOf("|"));
                y = d.Substring(d.IndexOf("|") + 1, 4);
                if (hastime)
                    t = d.Substring(d.IndexOf(":") - 3 + 1);
                else
                    t = "00:00:00.000";
                dOut = DateTime.Parse($"{y}-{m}-{dt} {t}");
            }
            else if (d.IndexOf("APR") != -1)
            {
                m = "04";
                d = d.Replace("APR", "|");
                dt = d.Substring(0, d.IndexOf("|"));
                y = d.Substring(d.IndexOf("|") + 1, 4);
                if (hastime)
                    t = d.Substring(d.IndexOf(":") - 3 + 1);
                else
                    t = "00:00:00.000";
                dOut = DateTime.Parse($"{y}-{m}-{dt} {t}");
            }
            else if (d.IndexOf("MAY") != -1)
            {
                m = "05";
                d = d.Replace("MAY", "|");
                dt = d.Substring(0, d.IndexOf("|"));
                y = d.Substring(d.IndexOf("|") + 1, 4);
                if (hastime)
                    t = d.Substring(d.IndexOf(":") - 3 + 1);
                else
                    t = "00:00:00.000";
                dOut = DateTime.Parse($"{y}-{m}-{dt} {t}");
            }
            else if (d.IndexOf("JUNE") != -1)
            {
                m = "06";
                d = d.Replace("JUNE", "|");
                dt = d.Substring(0, d.IndexOf("|"));
                y = d.Substring(d.IndexOf("|") + 1, 4);
                if (hastime)
                    t = d.Substring(d.IndexOf(":") - 3 + 1);
                else
                    t = "00:00:00.000";
                dOut = DateTime.Parse($"{y}-{m}-{dt} {t}");
            }
            else if (d.IndexOf("JUN") != -1)
            {
                m = "06";
                d = d.Replace("JUN", "|");
                dt = d.Substring(0, d.IndexOf("|"));
                y = d.Substring(d.IndexOf("|") + 1, 4);
                if (hastime)
                    t = d.Substring(d.IndexOf(":") - 3 + 1);
                else
                    t = "00:00:00.000";
                dOut = DateTime.Parse($"{y}-{m}-{dt} {t}");
            }
            else if (d.IndexOf("JULY") != -1)
            {
                m = "07";
                d = d.Replace("JULY", "|");
                dt = d.Substring(0, d.IndexOf("|"));
                y = d.Substring(d.IndexOf("|") + 1, 4);
                if (hastime)
                    t = d.Substring(d.IndexOf(":") - 3 + 1);
                else
                    t = "00:00:00.000";
                dOut = DateTime.Parse($"{y}-{m}-{dt} {t}");
            }
            else if (d.IndexOf("JUL") != -1)
            {
                m = "07";
                d = d.Replace("JUL", "|");
                dt = d.Substring(0, d.IndexOf("|"));
                y = d.Substring(d.IndexOf("|") + 1, 4);
                if (hastime)
                    t = d.Substring(d.IndexOf(":") - 3 + 1);
                else
                    t = "00:00:00.000";
                dOut = DateTime.Parse($"{y}-{m}-{dt} {t}");
            }
            else if (d.IndexOf("AUG") != -1)
            {
                m = "08";
                d = d.Replace("AUG", "|");
                dt = d.Substring(0, d.IndexOf("|"));
                y = d.Substring(d.IndexOf("|") + 1, 4);
                if (hastime)
                    t = d.Substring(d.IndexOf(":") - 3 + 1);
                else
                    t = "00:00:00.000";
                dOut = DateTime.Parse($"{y}-{m}-{dt} {t}");
            }
            else if (d.IndexOf("SEPT") != -1)
            {
                m = "09";
                d = d.Replace("SEPT", "|");
                dt = d.Substring(0, d.IndexOf("|"));
                y = d.Substring(d.IndexOf("|") + 1, 4);
                if (hastime)
                    t = d.Substring(d.IndexOf(":") - 3 + 1);
                else
                    t = "00:00:00.000";
                dOut = DateTime.Parse($"{y}-{m}-{dt} {t}");
            }
            else if (d.IndexOf("SEP") != -1)
            {
                m = "09";
                d = d.Replace("SEP", "|");
                dt = d.Substring(0, d.IndexOf("|"));
                y = d.Substring(d.IndexOf("|") + 1, 4);
                if (hastime)
                    t = d.Substring(d.IndexOf(":") - 3 + 1);
                else
                    t = "00:00:00.000";
                dOut = DateTime.Parse($"{y}-{m}-{dt} {t}");
            }
            else if (d.IndexOf("OCT") != -1)
            {
                m = "10";
                d = d.Replace("OCT", "|");
                dt = d.Substring(0, d.IndexOf("|"));
                y = d.Substring(d.IndexOf("|") + 1, 4);
                if (hastime)
                    t = d.Substring(d.IndexOf(":") - 3 + 1);
                else
                    t = "00:00:00.000";
                dOut = DateTime.Parse($"{y}-{m}-{dt} {t}");
            }
            else if (d.IndexOf("0CT") != -1)
            {
                m = "10";
                d = d.Replace("0CT", "|");
                dt = d.Substring(0, d.IndexOf("|"));
                y = d.Substring(d.IndexOf("|") + 1, 4);
                if (hastime)
                    t = d.Substring(d.IndexOf(":") - 3 + 1);
                else
                    t = "00:00:00.000";
                dOut = DateTime.Parse($"{y}-{m}-{dt} {t}");
            }
            else if (d.IndexOf("NOV") != -1)
            {
                m = "11";
                d = d.Replace("NOV", "|");
                dt = d.Substring(0, d.IndexOf("|"));
                y = d.Substring(d.IndexOf("|") + 1, 4);
                if (hastime)
                    t = d.Substring(d.IndexOf(":") - 3 + 1);
                else
                    t = "00:00:00.000";
                dOut = DateTime.Parse($"{y}-{m}-{dt} {t}");
            }
            else //must be DEC
            {
                m = "12";
                d = d.Replace("DEC", "|");
                dt = d.Substring(0, d.IndexOf("|"));
                y = d.Substring(d.IndexOf("|") + 1, 4);
                if (hastime)
                    t = d.Substring(d.IndexOf(":") - 3 + 1);
                else
                    t = "00:00:00.000";
                dOut = DateTime.Parse($"{y}-{m}-{dt} {t}");

            }
            return dOut;
        }

        private static void ReadFile(ToDo todo)
        {
            string file = Path.Combine(_downloadDir, todo.FileName);
            todo.FileName = file;
            CustomerImport cust = new CustomerImport();
            WorkOrderImport wo = new WorkOrderImport();
            EquipmentImport eqt = new EquipmentImport();
            List<PartImport> parts = new List<PartImport>();
            string Comments = "";
            string destFile =string.Empty;
            bool Cmt = false;
            StringBuilder instructions = new StringBuilder();
            // A counter of non-empty lines within the current page, not the physical line in the
            // file; the switch below maps its values to header fields.
            int LineNumber = 1;
            try
            {
                List<string> fileLines = WriteFileToText(file);
                // Empty lines are removed from the end backwards so the indexes still to be
                // visited do not shift.
                for (int i = fileLines.Count - 1; i >= 0; i--)
                {
                    if (string.IsNullOrEmpty(fileLines[i]))
                        fileLines.RemoveAt(i);
                }

                string[] lines = fileLines.ToArray();
                
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i].Trim();
                    if (line.Contains("Page") && line.Substring(78).Trim() != "1")
                        LineNumber = 18; //reset for extra pages

                    if (line.Contains("Page") && line.Substring(78).Trim() == "1")
                        LineNumber = 1;

                    switch (LineNumber)
                    {
                        case 1:
                            // The date text runs from column 5 to two characters before the first
                            // "*"; each double space is collapsed once before it is parsed with
                            // its time.
                            string s = line.Substring(5, line.IndexOf("*") - 6);
                            s = s.Trim();
                            s = s.Replace("  ", " ");
                            //"DEC 21/21  11:14:51 A.M. "
                            wo.CreateDate = DateFormatter(s);
                            break;
                        case 2:
                            // Fixed-width fields follow their labels: 12 characters after "Work
                            // Order", 25 after "Seg." and the rest of the line after "Opn Dt",
                            // which is parsed without time and later drives the scheduled dates.
                            string s2 = line.Substring(line.IndexOf("Work Order") + 10, 12); //spits out the work order number
                            s2 = s2.Trim();
                            wo.Number = s2;
                            todo.WorkOrderNumber = s2;
                            _workOrderNumber = s2;
                            string s3 = line.Substring(line.IndexOf("Seg.") + 4, 25); //spits out the segment
                            s3 = s3.Trim();
                            wo.Segment = s3;
                            string s4 = line.Substring(line.IndexOf("Opn Dt") + 6); //Opened Date
                            s4 = s4.Trim();
                            wo.OpnDt = DateFormatter(s4, false);

                            break;
                        // Columns 3 to 27 hold the customer name and 38 to 47 the number, kept
                        // with their padding; `APIPush` trims the name only when matching.
                        case 5:
                            //this line containes the customer name and number
                            cust.Name = line.Substring(3, 25);
                            cust.Number = line.Substring(38, 10);
                            break;
                        case 6:
                            //this line contains the customer address 1
                            cust.Addr1 = line.Substring(3, 25);
                            break;
                        case 7:
                            //Customer address line 2
                            cust.Addr2 = line.Substring(3, 25);
                            break;
                        case 8:
                           

                            //line contians the city state and zip
                            int comma = line.IndexOf(",");
                            int length = line.Length-3;
                            cust.City = comma == -1 ? "" : line.Substring(3,comma-3);
                            cust.State = comma == -1 ? "" : line.Substring(line.IndexOf(",") + 2, 2);
                            cust.Zip = comma == -1 ? "" : line.Substring(comma + 5, 7);

                            break;
                        // The make, model, serial, equipment number and meter reading come from
                        // fixed columns 0, 8, 22, 42 and 60. The serial is also checked against
                        // SQL, where 0 means it was not found.
                        case 11:
                            //line containes the make and model, serial#, equipment#, and meter reading.
                            eqt.Make = line.Substring(0, 8).Trim();
                            eqt.Model = line.Substring(8, 14).Trim();
                            eqt.SerialNumber = line.Substring(22, 22).Trim();
                            eqt.EquipmentNumber = line.Substring(42, 16).Trim();
                            eqt.MeterReading = line.Substring(60, 7).Trim();
                            eqt.MID = CSVObject.MachineExists(eqt.SerialNumber, _connection);
                            if (eqt.MID == 0)
                                _newMachine = true;

                            break;
                        default:
                            break;
                    }

                    // Detail lines ending in " T" carry tagged notes such as interval, employee,
                    // promise date and instructions; other lines may be part rows.
                    if (LineNumber > 14)
                    {
                        if (line.EndsWith(" T"))
                        {
                            //SPECIAL INSTRUCTIONS T
                            if (line.Contains("PM LEVEL"))
                            {
                                Cmt = false;
                            }
                            else if (line.Contains("PM INTERVAL"))
                            {
                                Cmt = false;
                                // The interval is the token after ": " up to the next space and is
                                // mapped to an inspection level; the interval is stored only when
                                // a level was found. For "250 ABC  DEF  T" after the colon, the
                                // interval is "250" and the type key becomes "ABC", since the text
                                // runs to the first double space. An unknown key falls back to the
                                // "PM" type.
                                string interval = line.Substring(line.IndexOf(":") + 2);
                                interval = interval.Substring(0, interval.IndexOf(" ")).Trim();
                                if(XMLData.IntervalLookup.ContainsKey(interval))
                                    wo.InspectionLevel = XMLData.IntervalLookup[interval].ToString();
                                if (!string.IsNullOrEmpty(wo.InspectionLevel))
                                    wo.InspectionInterval = interval;
                                string InspectionLevelGarvoRo = line.Substring(line.IndexOf(":") + 2);
                                InspectionLevelGarvoRo = InspectionLevelGarvoRo.Substring(InspectionLevelGarvoRo.IndexOf(" ") + 1).Trim();
                                InspectionLevelGarvoRo = InspectionLevelGarvoRo.Substring(0, InspectionLevelGarvoRo.IndexOf("  ") + 1).Trim();
                                if (InspectionLevelGarvoRo.IndexOf(" ") > 0)
                                    InspectionLevelGarvoRo = InspectionLevelGarvoRo.Substring(0, InspectionLevelGarvoRo.IndexOf(" ")).Trim();
                                if (InspectionType.ContainsKey(InspectionLevelGarvoRo))
                                    wo.InspectionType = InspectionType[InspectionLevelGarvoRo].ToString();
                                else
                                    wo.InspectionType = InspectionType["PM"].ToString();
                                string codeAndDesc = line.Substring(line.IndexOf(":") + 2);
                                // The code-and-description text runs from after ": " to three
                                // characters before the "  T" marker, then is trimmed.
                                codeAndDesc = codeAndDesc.Substring(0, codeAndDesc.IndexOf("  T") - 3).Trim();
                                wo.CodeAndDescriptionOriginal = codeAndDesc;
                            }
                            else if (line.Contains("EMPID"))
                            {
                                Cmt = false;
                                // The employee ID is the token after ": " up to the next space;
                                // `APIPush` matches it against user numbers.
                                string id = line.Substring(line.IndexOf(":") + 2);
                                id = id.Substring(0, id.IndexOf(" ")).Trim();
                                wo.TechnicianUserID = id;
                            }
                            else if (line.Contains("PROMISE DATE"))
                            {
                                Cmt = false;
                                // Only the token up to the first space is parsed, without time, so
                                // the promise date must be written as day, month and four-digit
                                // year with no spaces between them.
                                string date = line.Substring(line.IndexOf(":") + 2);
                                date = date.Substring(0, date.IndexOf(" ")).Trim();
                                wo.ScheduledStartDate = DateFormatter(date, false);
                            }
                            else if (line.Contains("SPECIAL INSTRUCTIONS"))
                            {
                                // Starts collecting instructions: the text here runs to one
                                // character before "  T", and later " T" lines with no keyword are
                                // appended with a leading space until any keyword line or part
                                // line resets `Cmt`.
                                Cmt = true;
                                string comment = line.Substring(line.IndexOf(":") + 2);
                                comment = comment.Substring(0, comment.IndexOf("  T") - 1).Trim();
                                instructions.Append(comment);
                            }
                            else
                            {
                                if (Cmt)
                                {
                                    string comment = line.Substring(0, line.IndexOf("  T") - 1).Trim();
                                    instructions.Append($" {comment}");
                                }
                            }

                        }
                        else //It's a part number
                        {
                            // A part line must start with an integer below 100 and must not
                            // contain "HR". The part number is the first token after column 19,
                            // the description runs to the next double space, and the quantity
                            // keeps the raw leading token. A line with no space tests only its
                            // first character.
                            Cmt = false;
                            int qty = 0;
                            if (line.Length > 0)
                            {
                                string s = line.Substring(0, line.IndexOf(" ") == -1 ? 1 : line.IndexOf(" ")).Trim();
                                if (int.TryParse(s, out qty))
                                {
                                    if (qty < 100 &&
                                        !line.Contains("HR")
                                       )
                                    {
                                        //This quantity is what the tech scanned at time 
                                        //of service
                                        PartImport p = new PartImport();
                                        string sPart = line.Substring(19).Trim();
                                        p.Number = sPart.Substring(0, sPart.IndexOf(" "));
                                        sPart = sPart.Substring(sPart.IndexOf(" ")).Trim();
                                        p.Description = sPart.Substring(0, sPart.IndexOf("  ")).Trim();
                                        p.Qty = line.Substring(0, line.IndexOf(" ")).Trim();
                                        parts.Add(p);


                                    }
                                }
                            }
                        }

                    }
                    LineNumber++;
   
                }

                // Without a promise date the start defaults to the moment of import.
                if (wo.ScheduledStartDate == DateTime.MinValue)
                    wo.ScheduledStartDate = DateTime.Now;

                List<CSVObject> cObjs = new List<CSVObject>();
                List<CSVObject> exceptions = new List<CSVObject>();
                // A blank part is added so the SQL branch still writes one row carrying the header
                // fields; the API branch ignores the parts list.
                if (parts.Count == 0)
                {
                    PartImport p = new PartImport();
                    p.Description = string.Empty;
                    p.Qty = string.Empty;
                    p.Number = string.Empty;
                    parts.Add(p);
                }
                if (_runAPI)
                {
                    APIPush(cust, wo, parts, eqt,  todo);
                }

                else
                {
                    // One `CSVObject` per part repeats all header fields, so a file with three
                    // parts yields three rows that differ only in part number, description and
                    // quantity.
                    foreach (PartImport part in parts)
                    {
                        CSVObject co = new CSVObject();
                        co.Address = string.Format(frmtString, cust.Addr1.Trim());
                        co.Address2 = string.Format(frmtString, cust.Addr2.Trim());
                        co.City = string.Format(frmtString, cust.City.Trim());
                        co.State = string.Format(frmtString, cust.State.Trim());
                        co.CustomerName = string.Format(frmtString, cust.Name.Trim());
                        co.CustomerNumber = string.Format(frmtString, cust.Number.Trim());
                        co.DBSWorkOrderNumber = string.Format(frmtString, wo.Number.Trim());
                        co.EquipmentNumber = string.Format(frmtString, eqt.EquipmentNumber.Trim());
                        co.Make = string.Format(frmtString, eqt.Make.Trim());
                        co.MeterReading = string.Format(frmtString, eqt.MeterReading.Trim());
                        co.Model = string.Format(frmtString, eqt.Model.Trim());
                        co.PartNumber = string.Format(frmtString, part.Number.Trim());
                        co.PartNumberDescription = string.Format(frmtString, part.Description.Trim());
                        co.Quantity = string.Format(frmtString, part.Qty.Trim());
                        co.SegmentNumber = string.Format(frmtString, wo.Segment.Trim());
                        co.SerialNumber = string.Format(frmtString, eqt.SerialNumber.Trim());
                        co.ZipCode = string.Format(frmtString, cust.Zip.Trim());
                        co.CodeAndDescription = string.Format(frmtString, wo.InspectionLevel.Trim());
                        co.SpecialInstructions = instructions.ToString();
                        co.CodeAndDescriptionOriginal = string.Format(frmtString, wo.CodeAndDescriptionOriginal);
                        co.ContractTypeCode = string.Format(frmtString, "");
                        co.DateActualStart = string.Format(frmtString, wo.CreateDate);
                        co.FamilyCode = string.Format(frmtString, "");
                        co.FamilyDescription = string.Format(frmtString, "");
                        co.JobSiteContactName = string.Format(frmtString, "");
                        co.JobSiteContactPhone = string.Format(frmtString, "");
                        co.LastServiceDate = string.Format(frmtString, "");
                        co.PriorityCode = string.Format(frmtString, "");
                        co.ReferenceDocNumber = string.Format(frmtString, "");
                        co.ServiceTech = string.Format(frmtString, wo.TechnicianUserID);
                        co.StoreDescription = string.Format(frmtString, "");
                        co.Store = string.Format(frmtString, "");
                        co.TechName = string.Format(frmtString, "");
                        co.Year = string.Format(frmtString, "");
                        co.ScheduledStartDate = string.Format(frmtString, wo.ScheduledStartDate.ToString("yyyy-MM-dd HH:mm:ss"));
                        co.InspectionType = string.Format(frmtString, wo.InspectionType);
                        co.Validate();
                        // The check runs on the formatted value, so with `_quoted` true an empty
                        // serial becomes two quote characters and is not treated as empty.
                        if (string.IsNullOrEmpty(co.SerialNumber))
                        {
                            exceptions.Add(co);

                        }
                       
                        else
                            cObjs.Add(co);
                        // This is checked inside the loop, so the throw happens as soon as a row
                        // lands in `exceptions` while no valid row exists yet; since every row
                        // shares one serial, the first row decides.
                        if (cObjs.Count == 0)
                        {
                            StringBuilder sbException = new StringBuilder();
                            foreach (CSVObject co2 in exceptions)
                            {
                                foreach (PropertyInfo p in co2.GetType().GetProperties())
                                {
                                    sbException.AppendLine($"{p.Name}: {p.GetValue(co2, null)}");
                                }
                            }
                            // Every property of each rejected row is listed in the message, which
                            // the outer catch logs and adds to the reply.
                            throw new ApplicationException($"Object Validation Error\r\n{sbException.ToString()}");
                        }
                    }

                    // This path is used only for the existence check and deletion below; the
                    // actual move to the success folder happens in `Main`.
                    destFile = Path.Combine("Success", file);
                    try
                    {
                        using SqlConnection c = new SqlConnection(_connection);

                        c.Open();
                        // A non-empty result from the row write means failure and is rethrown, so
                        // the stored procedure never runs on a partial write.
                        string writeResult = CSVObject.WriteToDB(cObjs, c);
                        c.Close();
                
                        c.Dispose();
                        if (!string.IsNullOrEmpty(writeResult))
                
                        throw new ApplicationException(writeResult);
                        using SqlConnection importConnection = new SqlConnection(_connection);
                        using SqlCommand cmd = new SqlCommand("usp_DoImport", importConnection);
                        // A timeout of 0 lets the import run without a time limit; the procedure's
                        // return value is read through `@b`, and anything other than 0 is treated
                        // as failure.
                        cmd.CommandTimeout = 0;
                        SqlParameter retval =
                        cmd.Parameters.Add("@b", SqlDbType.Int);
                        retval.Direction = ParameterDirection.ReturnValue;


                        cmd.Connection.Open();
                        // The handler is attached before execution, and with
                        // `FireInfoMessageEventOnUserErrors` set, low-severity errors raised by
                        // the procedure arrive as info messages collected in `_sqlMessages`
                        // instead of throwing.
                        cmd.Connection.InfoMessage += new SqlInfoMessageEventHandler(connection_InfoMessage);
                        cmd.Connection.FireInfoMessageEventOnUserErrors = true;

                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.ExecuteNonQuery();
                        if (Convert.ToInt32(cmd.Parameters["@b"].Value) != 0)
                            throw new Exception("Error happend in the do import");
                        cmd.Connection.Close();
                        cmd.Dispose();
                        c.Dispose();

                        using SqlConnection deleteConnection = new SqlConnection(_connection);
                        using SqlCommand cmd2 = new SqlCommand("Delete Results_Pelleno", deleteConnection);
                        cmd2.CommandTimeout = 0;
                        cmd2.Connection.Open();
                        
                        cmd2.CommandType = CommandType.Text;

                        try
                        {
                            cmd2.ExecuteNonQuery();
                        }
                        catch (Exception ex2)
                        {
                            throw new Exception(ex2.Message);
                        }
                        cmd2.Connection.Close();
                        cmd2.Dispose();
                        
                    }
                    catch (Exception ex)
                    {
                        string err = ex.Message;
                        string msg = $"Date: {DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt")} Error: {ex.Message}";
                        WriteToLog(msg);
                        todo.Validation = ex.Message + " " + _workOrderNumber;
                        destFile = Path.Combine("Fail", todo.FileName);
                    }
                    Console.WriteLine("Line 584: " + destFile);
                    if (File.Exists(destFile))
                        File.Delete(destFile);
                
                    

                    // The success line is written only when no validation text was recorded;
                    // rejected rows and SQL messages are written after it, and the message list is
                    // cleared for the next file.
                    if(_log)
                    {
                        string smsg = $"Success Date: {DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt")} File Name: {file} Work Order #: {_workOrderNumber}{"********************************"}";
                        if (string.IsNullOrEmpty(todo.Validation))
                            WriteToLog(smsg);
                        if (exceptions.Count > 0)
                        {
                            foreach (CSVObject c in exceptions)
                            {
                                string msg = $"Null Serial# Exception Date: {DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt")} File Name: {file} Work Order #: {_workOrderNumber}{"********************************"}";
                                WriteToLog(msg);

                            }
                        }
                        if (_sqlMessages.Count > 0)
                        {
                            WriteToLog("***********************SQL Messages************************");
                            foreach (string s in _sqlMessages)
                                WriteToLog(s);
                            WriteToLog("*********************End SQL Messages**********************");
                            _sqlMessages.Clear();
                        }
                    }
                    // Success is decided from the database rather than from the earlier steps: the
                    // highest work order ID with this number must exist, and an inspection must
                    // reference it.
                    using (SqlConnection c = new SqlConnection(_connection))
                    {
                        SqlCommand cmd = c.CreateCommand();
                        cmd.Connection.Open();
                        cmd.CommandTimeout = 0;
                        cmd.CommandText = "Select MAX(ID) from WorkOrder where Number = @number";
                        cmd.Parameters.AddWithValue("@number", wo.Number ?? string.Empty);
                        cmd.CommandType = CommandType.Text;
                        // MAX over no matching rows returns one NULL, which comes back as `DBNull`
                        // and is mapped to 0.
                        int ID = cmd.ExecuteScalar() == DBNull.Value ? 0 : (int)cmd.ExecuteScalar();
                        cmd.Dispose();

                        if(ID > 0)
                        {
                            cmd.CommandText = $"Select ID from Inspection where workorderid = {ID}";
                            // The pattern match turns a missing row or a non-int value into 0,
                            // which marks the file as having no template.
                            ID = cmd.ExecuteScalar() is int inspectionId ? inspectionId : 0;
                            if (ID > 0)
                                todo.Success = true;
                            else
                            {
                                todo.Validation = todo.Validation + "\r\n" + $"Work Order was created successfully.  However, it appears there is no template for this model: {eqt.Model}";
                                todo.Success = false;
                            }
                        }
                        else
                        {
                            todo.Validation = todo.Validation + "\r\n" + $"Failed to import work order {wo.Number}";
                        }
                    }
                }//end else
            }
            catch (Exception ex)
            {
                string msg = string.Empty;
                try
                {
                    msg = $"Date: {DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt")} Error: {ex.Message}\r\nError occured in line # {LineNumber}";
                }
                catch (Exception ex2)
                {
                    Console.Write(ex2.Message);
                }
                
                WriteToLog(msg);
                destFile = Path.Combine("Fail", file);
                try 
                {
                    {
                        Console.WriteLine("Line 634: " + file);
                        Console.WriteLine("Line 635: " + destFile);
                    }
                }
                catch (Exception e2)
                {
                    Console.WriteLine(e2.Message);
                }
                todo.Success = false;
                todo.Validation = todo.Validation + "\r\n" + $"Failed to import work order {wo.Number}.  Error: {msg}";
            }


        }


        /// <summary>
        /// Creates or overwrites the given file with a three-line banner; `WriteToLog` calls it
        /// only when the file does not yet exist.
        /// </summary>
        private static void CreateLogFile(string logfile)
        {
            using (StreamWriter sw = File.CreateText(logfile))
            {
                sw.WriteLine("******************************************");
                sw.WriteLine("****************IMPORT LOG****************");
                sw.WriteLine("******************************************");
            }
        }

        /// <summary>
        /// Appends to log.log in `_logDir`, creating it with the banner on first use, and writes
        /// the optional SQL message on its own line after the main one.
        /// </summary>
        public static void WriteToLog(string message, string sqlmessage = "")
        {
            
            string logfile = Path.Combine(_logDir, "log.log");
            if (!File.Exists(logfile))
            {
                CreateLogFile(logfile);
            }
            using (StreamWriter sw = File.AppendText(logfile))
            {
                sw.WriteLine(message);
                if (!string.IsNullOrEmpty(sqlmessage))
                    sw.WriteLine(sqlmessage);
            }


        }

        //This is the event handler for the purpose of getting sql warnings
        internal static void connection_InfoMessage(object sender, SqlInfoMessageEventArgs e)
        {
            _sqlMessages.Add(e.Message);
        }

        /// <summary>
        /// These checks decide `_os` in `Main` in the order Windows, macOS, Linux.
        /// </summary>
        public static bool IsWindows() => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        public static bool IsMacOS() => RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
        public static bool IsLinux() => RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
    }
}
