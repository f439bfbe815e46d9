// Stand-in for the EWS managed API (Microsoft.Exchange.WebServices.Data), which no NuGet package
// serves. Only the members the program calls, working on a folder-backed mail store: the root
// folder comes from EWS_MAILBOX_ROOT and holds <address>/<well-known folder>/<message id>/, each
// message folder with message.json (headers, body, read flag) and its attachments under files/.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum WellKnownFolderName { Inbox, SentItems }

    public enum ConnectingIdType { SmtpAddress }

    public enum LogicalOperator { And, Or }

    public enum SortDirection { Ascending, Descending }

    public enum BasePropertySet { IdOnly }

    public enum ItemTraversal { Shallow }

    public enum ConflictResolutionMode { AlwaysOverwrite }

    public class OAuthCredentials
    {
        public OAuthCredentials(string token) { Token = token; }

        internal string Token { get; }
    }

    public class ImpersonatedUserId
    {
        /// <summary>
        /// In this stub the id type is ignored and the id is always used as the mailbox address; in
        /// EWS it tells what kind of id is given.
        /// </summary>
        public ImpersonatedUserId(ConnectingIdType idType, string id) { Id = id; }

        internal string Id { get; }
    }

    public class Mailbox
    {
        public Mailbox(string address) { Address = address; }

        internal string Address { get; }
    }

    public class FolderId
    {
        public FolderId(WellKnownFolderName name, Mailbox mailbox) { Name = name; Mailbox = mailbox; }

        internal WellKnownFolderName Name { get; }

        internal Mailbox Mailbox { get; }

        internal string Path => System.IO.Path.Combine(ExchangeService.Root, Mailbox.Address, Name.ToString());
    }

    public class PropertyDefinitionBase
    {
        internal PropertyDefinitionBase(Func<EmailMessage, object> read) { Read = read; }

        internal Func<EmailMessage, object> Read { get; }
    }

    public class PropertyDefinition : PropertyDefinitionBase
    {
        internal PropertyDefinition(Func<EmailMessage, object> read) : base(read) { }
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinition Subject = new PropertyDefinition(m => m.Subject);

        public static readonly PropertyDefinition DateTimeReceived = new PropertyDefinition(m => m.DateTimeReceived);
    }

    public class PropertySet
    {
        /// <summary>
        /// In this stub both arguments are dropped, so found messages hold every stored field; in
        /// EWS the set limits which properties are returned.
        /// </summary>
        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] properties) { }
    }

    public abstract class SearchFilter
    {
        internal abstract bool Matches(EmailMessage message);

        /// <summary>Case-insensitive substring match on a text property.</summary>
        public class ContainsSubstring : SearchFilter
        {
            private readonly PropertyDefinition _property;
            private readonly string _value;

            public ContainsSubstring(PropertyDefinition property, string value) { _property = property; _value = value; }

            internal override bool Matches(EmailMessage message)
            {
                return (_property.Read(message) as string ?? "").Contains(_value, StringComparison.OrdinalIgnoreCase);
            }
        }

        public class SearchFilterCollection : SearchFilter
        {
            private readonly LogicalOperator _operator;
            private readonly SearchFilter[] _filters;

            public SearchFilterCollection(LogicalOperator logicalOperator, params SearchFilter[] filters) { _operator = logicalOperator; _filters = filters; }

            internal override bool Matches(EmailMessage message)
            {
                return _operator == LogicalOperator.Or ? _filters.Any(f => f.Matches(message)) : _filters.All(f => f.Matches(message));
            }
        }
    }

    public class OrderByCollection
    {
        internal List<(PropertyDefinition Property, SortDirection Direction)> Items { get; } = new();

        public void Add(PropertyDefinition property, SortDirection direction) { Items.Add((property, direction)); }
    }

    public class ItemView
    {
        public ItemView(int pageSize) { PageSize = pageSize; }

        internal int PageSize { get; }

        public PropertySet PropertySet { get; set; }

        public OrderByCollection OrderBy { get; } = new OrderByCollection();

        public ItemTraversal Traversal { get; set; }
    }

    public class EmailAddress
    {
        public EmailAddress() { }

        public EmailAddress(string address) { Address = address; }

        public string Address { get; set; }

        public string Name { get; set; }
    }

    public class Attachment
    {
        public string Name { get; internal set; }

        internal string Path { get; set; }

        public virtual void Load() { }
    }

    public class FileAttachment : Attachment
    {
        public byte[] Content { get; private set; }

        public override void Load() { Content = File.ReadAllBytes(Path); }
    }

    public class AttachmentCollection : List<Attachment>
    {
        public FileAttachment AddFileAttachment(string fileName)
        {
            FileAttachment attachment = new FileAttachment { Name = System.IO.Path.GetFileName(fileName), Path = fileName };
            Add(attachment);
            return attachment;
        }
    }

    public class ExchangeService
    {
        internal static string Root => Environment.GetEnvironmentVariable("EWS_MAILBOX_ROOT") ?? throw new InvalidOperationException("EWS_MAILBOX_ROOT is not set");

        /// <summary>
        /// In this stub Url is never read and all work goes to the folder store; in EWS it is the
        /// endpoint each request is sent to.
        /// </summary>
        public Uri Url { get; set; }

        public OAuthCredentials Credentials { get; set; }

        public ImpersonatedUserId ImpersonatedUserId { get; set; }

        /// <summary>Messages of the folder that match the filter, ordered as the view says, one page of them.</summary>
        public List<EmailMessage> FindItems(FolderId folderId, SearchFilter filter, ItemView view)
        {
            if (string.IsNullOrEmpty(Credentials?.Token))
                throw new InvalidOperationException("The request failed: no access token.");
            IEnumerable<EmailMessage> found = Directory.Exists(folderId.Path)
                ? Directory.GetDirectories(folderId.Path).Select(dir => EmailMessage.Read(this, dir)).Where(filter.Matches)
                : Enumerable.Empty<EmailMessage>();
            IOrderedEnumerable<EmailMessage> ordered = found.OrderBy(m => 0);
            foreach (var (property, direction) in view.OrderBy.Items)
                ordered = direction == SortDirection.Ascending ? ordered.ThenBy(property.Read) : ordered.ThenByDescending(property.Read);
            return ordered.Take(view.PageSize).ToList();
        }
    }

    public class EmailMessage
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = true };
        private ExchangeService _service;
        private string _folder;

        public EmailMessage(ExchangeService service) { _service = service; }

        [JsonConstructor]
        internal EmailMessage() { }

        public string Subject { get; set; }

        public string Body { get; set; }

        public EmailAddress Sender { get; set; }

        public List<EmailAddress> ToRecipients { get; set; } = new();

        public List<EmailAddress> CcRecipients { get; set; } = new();

        public DateTime DateTimeReceived { get; set; }

        public bool IsRead { get; set; }

        [JsonIgnore]
        public bool HasAttachments => Attachments.Count > 0;

        [JsonIgnore]
        public AttachmentCollection Attachments { get; } = new AttachmentCollection();

        internal static EmailMessage Read(ExchangeService service, string folder)
        {
            EmailMessage message = JsonSerializer.Deserialize<EmailMessage>(File.ReadAllText(System.IO.Path.Combine(folder, "message.json")));
            message._service = service;
            message._folder = folder;
            string files = System.IO.Path.Combine(folder, "files");
            if (Directory.Exists(files))
                foreach (string file in Directory.GetFiles(files).OrderBy(f => f))
                    message.Attachments.Add(new FileAttachment { Name = System.IO.Path.GetFileName(file), Path = file });
            return message;
        }

        /// <summary>Reads the stored message again, so the whole item is at hand.</summary>
        public void Load()
        {
            // This stub refreshes only the read flag, the sender and the attachments; in EWS, Load
            // fetches the item's first-class properties, such as subject and body.
            EmailMessage stored = Read(_service, _folder);
            IsRead = stored.IsRead;
            Sender = stored.Sender;
            Attachments.Clear();
            Attachments.AddRange(stored.Attachments);
        }

        /// <summary>Writes the changed fields (the read flag among them) back to the store.</summary>
        public void Update(ConflictResolutionMode mode)
        {
            // In this stub the conflict mode is ignored and the whole message is written again;
            // EWS sends only the changed properties.
            File.WriteAllText(System.IO.Path.Combine(_folder, "message.json"), JsonSerializer.Serialize(this, JsonOptions));
        }

        /// <summary>Delivers a copy to each To and Cc address's Inbox and keeps one in the sender's Sent Items.</summary>
        public void SendAndSaveCopy()
        {
            Sender = new EmailAddress(_service.ImpersonatedUserId.Id);
            DateTimeReceived = DateTime.UtcNow;
            Store(new FolderId(WellKnownFolderName.SentItems, new Mailbox(Sender.Address)), true);
            foreach (EmailAddress recipient in ToRecipients.Concat(CcRecipients))
                Store(new FolderId(WellKnownFolderName.Inbox, new Mailbox(recipient.Address)), false);
        }

        private void Store(FolderId folderId, bool isRead)
        {
            _folder = System.IO.Path.Combine(folderId.Path, Guid.NewGuid().ToString("N"));
            string files = System.IO.Path.Combine(_folder, "files");
            Directory.CreateDirectory(files);
            foreach (Attachment attachment in Attachments)
                File.Copy(attachment.Path, System.IO.Path.Combine(files, attachment.Name));
            IsRead = isRead;
            Update(ConflictResolutionMode.AlwaysOverwrite);
        }
    }
}
