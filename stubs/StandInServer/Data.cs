// Stand-in of the back-end server and the sign-in server of the add-in, for local runs and tests:
// the in-memory data (users, cases, folders, parties, documents, types, options, templates, ...)
// and the seed it starts with. Member names of the records are the JSON names on the wire;
// [JsonIgnore] marks what stays inside the server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public sealed class User
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Tenant { get; set; }
        public string Country { get; set; }
        public string Culture { get; set; }
        /// <summary>The office member this user is (activity owner, timesheet owner).</summary>
        public int OfficeMemberId { get; set; }
        public List<string> ModuleGrants { get; set; } = new List<string>();
        /// <summary>Lower-case "object/operation" grants, compared exactly by the add-in.</summary>
        public List<string> ObjectTypeOperationGrants { get; set; } = new List<string>();
        public string Site => Tenant + "." + Country;
        public bool Can(string operation) => ObjectTypeOperationGrants.Contains(operation);
    }

    /// <summary>CaseInfo on the wire.</summary>
    public sealed class CaseRecord
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Reference { get; set; }
        public double CapOnHours { get; set; }
        public double CapOnFees { get; set; }
        public DateTime CreationDate { get; set; }
        public int GroupId { get; set; }
        [JsonIgnore] public List<int> PartyIds { get; set; } = new List<int>();
    }

    /// <summary>FolderInfo on the wire (Children is filled when a tree is answered).</summary>
    public sealed class FolderRecord
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string UnlocalizedName { get; set; }
        public bool IsCaseRelated { get; set; }
        public int Position { get; set; }
        public int ParentID { get; set; }
        /// <summary>0 for the default user folders.</summary>
        [JsonIgnore] public int CaseID { get; set; }
    }

    public sealed class PartyRecord
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Role { get; set; }
    }

    /// <summary>A stored file: a filed mail or a document.</summary>
    public sealed class DocumentRecord
    {
        public int ID { get; set; }
        public int CaseID { get; set; }
        public int FolderID { get; set; }
        public string Name { get; set; }
        /// <summary>Without the dot, lower case ("pdf", "msg", "eml", "txt").</summary>
        public string Extension { get; set; }
        public byte[] Content { get; set; }
        public bool IsMail { get; set; }
        public string Typology { get; set; }
        public DateTime LastModified { get; set; }
        public string StoredBy { get; set; }
        /// <summary>The MetaData part as sent (MailItemInfo or AttachmentsInfo).</summary>
        public JObject MetaData { get; set; }
        /// <summary>Ids a mail is known by (EntryId, unique id, message id) for CheckMailAlreadySaved.</summary>
        public List<string> MailIds { get; set; } = new List<string>();
        public string ThreadID { get; set; }
    }

    /// <summary>ID + Name: appointment types, task types, task states, follow-up actions.</summary>
    public sealed class NamedItem
    {
        public NamedItem() { }
        public NamedItem(int id, string name) { ID = id; Name = name; }
        public int ID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>OfficeMemberInfo on the wire (also the items of ActivityOwnersInfos).</summary>
    public sealed class OfficeMember
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        /// <summary>May book timesheet activities and own follow-ups.</summary>
        [JsonIgnore] public bool CanBook { get; set; }
    }

    /// <summary>TsActivityTypeInfo on the wire.</summary>
    public sealed class TsActivityType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsTimeBased { get; set; }
        public bool IsFlat { get; set; }
        /// <summary>Per hour when IsTimeBased, the fixed fee when IsFlat.</summary>
        public double Rate { get; set; }
    }

    /// <summary>TimesheetInfo on the wire.</summary>
    public sealed class TimesheetRecord
    {
        public int ID { get; set; }
        public int CaseID { get; set; }
        public int DocumentID { get; set; }
        public int ActivityTypeID { get; set; }
        public int OwnerID { get; set; }
        public DateTime Date { get; set; }
        public double Hours { get; set; }
        public double Amount { get; set; }
        public string Description { get; set; }
    }

    /// <summary>AppointmentData on the wire.</summary>
    public sealed class AppointmentRecord
    {
        public int ID { get; set; }
        public int CaseID { get; set; }
        public int DocumentID { get; set; }
        public int AppointmentTypeID { get; set; }
        public int OwnerID { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    /// <summary>TaskData on the wire.</summary>
    public sealed class TaskRecord
    {
        public int ID { get; set; }
        public int CaseID { get; set; }
        public int DocumentID { get; set; }
        public int TaskTypeID { get; set; }
        public int TaskStateID { get; set; }
        public int OwnerID { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public DateTime? DueDate { get; set; }
    }

    /// <summary>FollowUpData on the wire.</summary>
    public sealed class FollowUpRecord
    {
        public int ID { get; set; }
        public int DocumentID { get; set; }
        public int ActionID { get; set; }
        public string ActionName { get; set; }
        public int OwnerID { get; set; }
        public DateTime? DueDate { get; set; }
        public string Note { get; set; }
        public bool Done { get; set; }
        public DateTime CreationDate { get; set; }
    }

    /// <summary>LanguageInfo on the wire.</summary>
    public sealed class LanguageRecord
    {
        public int ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>TemplateInfo on the wire (Subject, Body and Questions stay inside).</summary>
    public sealed class TemplateRecord
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsLocal { get; set; }
        /// <summary>Subject and body with "{{questionId}}", "{{CaseName}}", "{{CaseReference}}", "{{UserName}}" placeholders.</summary>
        [JsonIgnore] public string Subject { get; set; }
        [JsonIgnore] public string Body { get; set; }
        [JsonIgnore] public List<TemplateQuestion> Questions { get; set; } = new List<TemplateQuestion>();
    }

    /// <summary>One question of a template (an element of MailItemWizardInfo.TemplateInfoRequests).</summary>
    public sealed class TemplateQuestion
    {
        public int Id { get; set; }
        public string Question { get; set; }
        public string Help { get; set; }
        /// <summary>"Text", "Amount" or "FILE" (InputType names; Newtonsoft reads enum names).</summary>
        public string InputType { get; set; }
        public bool MultiSelection { get; set; }
        /// <summary>The allowed answers when MultiSelection (several are joined with ';').</summary>
        public List<string> Choices { get; set; }
    }

    /// <summary>All data of the stand-in, kept in memory.</summary>
    public sealed class Store
    {
        private readonly Dictionary<string, int> _next = new Dictionary<string, int>();

        public List<User> Users { get; } = new List<User>();
        public List<CaseRecord> Cases { get; } = new List<CaseRecord>();
        public List<FolderRecord> DefaultFolders { get; } = new List<FolderRecord>();
        public List<FolderRecord> Folders { get; } = new List<FolderRecord>();
        public List<PartyRecord> Parties { get; } = new List<PartyRecord>();
        public List<DocumentRecord> Documents { get; } = new List<DocumentRecord>();
        public List<OfficeMember> OfficeMembers { get; } = new List<OfficeMember>();
        public List<NamedItem> AppointmentTypes { get; } = new List<NamedItem>();
        public List<NamedItem> TaskTypes { get; } = new List<NamedItem>();
        public List<NamedItem> TaskStates { get; } = new List<NamedItem>();
        public List<NamedItem> FollowUpActions { get; } = new List<NamedItem>();
        public List<TsActivityType> TsActivityTypes { get; } = new List<TsActivityType>();
        public List<TimesheetRecord> Timesheets { get; } = new List<TimesheetRecord>();
        public List<AppointmentRecord> Appointments { get; } = new List<AppointmentRecord>();
        public List<TaskRecord> Tasks { get; } = new List<TaskRecord>();
        public List<FollowUpRecord> FollowUps { get; } = new List<FollowUpRecord>();
        public List<LanguageRecord> Languages { get; } = new List<LanguageRecord>();
        public List<TemplateRecord> Templates { get; } = new List<TemplateRecord>();
        /// <summary>Known option keys and values; other keys are answered with OptionDefault.</summary>
        public Dictionary<string, string> Options { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string OptionDefault { get; set; } = "";
        /// <summary>Most recently used case ids per user name, most recent first.</summary>
        public Dictionary<string, List<int>> RecentCases { get; } = new Dictionary<string, List<int>>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, List<int>> RecentTemplates { get; } = new Dictionary<string, List<int>>(StringComparer.OrdinalIgnoreCase);

        public int NextId(string kind, int first)
        {
            _next.TryGetValue(kind, out int last);
            var id = Math.Max(last + 1, first);
            _next[kind] = id;
            return id;
        }

        public CaseRecord Case(int id) => Cases.FirstOrDefault(c => c.ID == id);
        public FolderRecord Folder(int id) => Folders.FirstOrDefault(f => f.ID == id);
        public DocumentRecord Document(int id) => Documents.FirstOrDefault(d => d.ID == id);
        public User FindUser(string userName) => Users.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));
        public OfficeMember Member(int id) => OfficeMembers.FirstOrDefault(m => m.ID == id);

        public void Touch(Dictionary<string, List<int>> recent, string user, int id)
        {
            if (!recent.TryGetValue(user, out var list)) recent[user] = list = new List<int>();
            list.Remove(id);
            list.Insert(0, id);
        }

        public CaseRecord AddCase(string name, string reference, string description, double capOnHours, double capOnFees, DateTime created, int groupId, params int[] partyIds)
        {
            var c = new CaseRecord
            {
                ID = NextId("case", 1001), Name = name, Reference = reference, Description = description,
                CapOnHours = capOnHours, CapOnFees = capOnFees, CreationDate = created, GroupId = groupId,
                PartyIds = partyIds.ToList(),
            };
            Cases.Add(c);
            // Every case gets a copy of the default folder tree (not case related: they cannot be moved).
            var map = new Dictionary<int, int>();
            foreach (var d in DefaultFolders)
            {
                var f = new FolderRecord
                {
                    ID = NextId("folder", 2001), CaseID = c.ID, Name = d.Name, UnlocalizedName = d.UnlocalizedName,
                    IsCaseRelated = false, Position = d.Position, ParentID = d.ParentID == 0 ? 0 : map[d.ParentID],
                };
                map[d.ID] = f.ID;
                Folders.Add(f);
            }
            return c;
        }

        private FolderRecord AddDefaultFolder(string name, int position, int parentId = 0)
        {
            var f = new FolderRecord { ID = NextId("defaultFolder", 1), Name = name, UnlocalizedName = name, Position = position, ParentID = parentId };
            DefaultFolders.Add(f);
            return f;
        }

        private PartyRecord AddParty(string name, string email, string role)
        {
            var p = new PartyRecord { ID = NextId("party", 3001), Name = name, Email = email, Role = role };
            Parties.Add(p);
            return p;
        }

        public static Store CreateSeeded()
        {
            var s = new Store();
            var allModules = new List<string> { "Cases", "Documents", "Calendar", "Task", "Timesheet" };
            var allOperations = new List<string> { "calendar/new", "task/new", "timesheet/new", "document/new", "folder/new", "followup/new" };

            s.OfficeMembers.AddRange(new[]
            {
                new OfficeMember { ID = 1, Name = "Anna Rossi", Email = "anna.rossi@demofirm.it", CanBook = true },
                new OfficeMember { ID = 2, Name = "Marco Bianchi", Email = "marco.bianchi@demofirm.it", CanBook = true },
                new OfficeMember { ID = 3, Name = "Giulia Verdi", Email = "giulia.verdi@demofirm.it", CanBook = false },
                new OfficeMember { ID = 4, Name = "Luca Neri", Email = "luca.neri@demofirm.it", CanBook = true },
                new OfficeMember { ID = 5, Name = "John Smith", Email = "john.smith@otherfirm.uk", CanBook = true },
            });
            s.Users.AddRange(new[]
            {
                new User { Id = 11, UserName = "anna", Password = "anna123", FirstName = "Anna", LastName = "Rossi", Email = "anna.rossi@demofirm.it",
                           Tenant = "demofirm", Country = "it", Culture = "it-IT", OfficeMemberId = 1, ModuleGrants = allModules.ToList(), ObjectTypeOperationGrants = allOperations.ToList() },
                new User { Id = 12, UserName = "marco", Password = "marco123", FirstName = "Marco", LastName = "Bianchi", Email = "marco.bianchi@demofirm.it",
                           Tenant = "demofirm", Country = "it", Culture = "en-GB", OfficeMemberId = 2, ModuleGrants = allModules.ToList(), ObjectTypeOperationGrants = allOperations.ToList() },
                // Restricted: may read cases but not file documents nor create activities (refused on those routes).
                new User { Id = 13, UserName = "giulia", Password = "giulia123", FirstName = "Giulia", LastName = "Verdi", Email = "giulia.verdi@demofirm.it",
                           Tenant = "demofirm", Country = "it", Culture = "it-IT", OfficeMemberId = 3, ModuleGrants = new List<string> { "Cases" } },
                new User { Id = 21, UserName = "john", Password = "john123", FirstName = "John", LastName = "Smith", Email = "john.smith@otherfirm.uk",
                           Tenant = "otherfirm", Country = "uk", Culture = "en-GB", OfficeMemberId = 5, ModuleGrants = allModules.ToList(), ObjectTypeOperationGrants = allOperations.ToList() },
            });

            var corr = s.AddDefaultFolder("Correspondence", 1);
            s.AddDefaultFolder("Incoming", 1, corr.ID);
            s.AddDefaultFolder("Outgoing", 2, corr.ID);
            s.AddDefaultFolder("Documents", 2);
            s.AddDefaultFolder("Invoices", 3);

            var client1 = s.AddParty("Paolo Ferrari", "paolo.ferrari@example.com", "Client");
            var counter1 = s.AddParty("Costruzioni Alfa S.r.l.", "legal@alfa.example.com", "Counterparty");
            var lawyer1 = s.AddParty("Avv. Sara Conti", "sara.conti@example.org", "Opposing lawyer");
            var client2 = s.AddParty("Beta Logistics S.p.A.", "office@beta.example.com", "Client");
            var client3 = s.AddParty("Elena Galli", "elena.galli@example.com", "Client");
            var counter3 = s.AddParty("Roberto Galli", "roberto.galli@example.net", "Counterparty");
            var expert = s.AddParty("Ing. Franco Moretti", "f.moretti@example.org", "Expert");
            var client4 = s.AddParty("Gamma Software Ltd", "legal@gamma.example.co.uk", "Client");

            s.AddCase("Ferrari v. Costruzioni Alfa", "2023/0012", "Construction defects claim", 120, 25000, new DateTime(2023, 2, 14), 1, client1.ID, counter1.ID, lawyer1.ID, expert.ID);
            s.AddCase("Beta Logistics - contract review", "2023/0047", "Review of the supply contracts", 40, 0, new DateTime(2023, 6, 2), 2, client2.ID);
            s.AddCase("Galli divorce", "2024/0003", "Separation and custody", 0, 8000, new DateTime(2024, 1, 9), 1, client3.ID, counter3.ID);
            s.AddCase("Beta Logistics v. Delta Trasporti", "2024/0021", "Unpaid invoices recovery", 60, 15000, new DateTime(2024, 3, 18), 2, client2.ID, expert.ID);
            s.AddCase("Gamma Software - trademark", "2024/0058", "Trademark registration and opposition", 2, 500, new DateTime(2024, 7, 1), 3, client4.ID);
            s.AddCase("Ferrari - property purchase", "2024/0077", "Assistance with a property purchase", 0, 0, new DateTime(2024, 9, 23), 1, client1.ID);

            var firstCase = s.Cases[0];
            var docsFolder = s.Folders.First(f => f.CaseID == firstCase.ID && f.Name == "Documents");
            s.Documents.Add(new DocumentRecord
            {
                ID = s.NextId("document", 5001), CaseID = firstCase.ID, FolderID = docsFolder.ID, Name = "Engagement letter.txt", Extension = "txt",
                Content = Encoding.UTF8.GetBytes("Engagement letter\r\n\r\nDear Mr Ferrari,\r\nwe confirm that we will assist you in the claim against Costruzioni Alfa.\r\n"),
                Typology = "Document", LastModified = new DateTime(2023, 2, 15, 10, 0, 0), StoredBy = "anna",
            });

            s.AppointmentTypes.AddRange(new[] { new NamedItem(1, "Hearing"), new NamedItem(2, "Meeting"), new NamedItem(3, "Call"), new NamedItem(4, "Deadline") });
            s.TaskTypes.AddRange(new[] { new NamedItem(1, "Draft document"), new NamedItem(2, "Call back"), new NamedItem(3, "Review"), new NamedItem(4, "Filing") });
            s.TaskStates.AddRange(new[] { new NamedItem(1, "Open"), new NamedItem(2, "In progress"), new NamedItem(3, "Done"), new NamedItem(4, "Cancelled") });
            s.FollowUpActions.AddRange(new[] { new NamedItem(1, "Reply"), new NamedItem(2, "Call back"), new NamedItem(3, "Review"), new NamedItem(4, "Forward to client") });
            s.TsActivityTypes.AddRange(new[]
            {
                new TsActivityType { ID = 1, Name = "Meeting", Description = "Meeting with the client", IsTimeBased = true, Rate = 200 },
                new TsActivityType { ID = 2, Name = "Drafting", Description = "Drafting of documents", IsTimeBased = true, Rate = 150 },
                new TsActivityType { ID = 3, Name = "Email", Description = "Reading and answering an email", IsTimeBased = true, Rate = 120 },
                new TsActivityType { ID = 4, Name = "Filing fee", Description = "Flat fee for a filing", IsFlat = true, Rate = 250 },
                new TsActivityType { ID = 5, Name = "Internal", Description = "Not billable" },
            });
            s.Languages.AddRange(new[]
            {
                new LanguageRecord { ID = 1, Code = "it-IT", Name = "Italiano" },
                new LanguageRecord { ID = 2, Code = "en-GB", Name = "English" },
                new LanguageRecord { ID = 3, Code = "de-DE", Name = "Deutsch" },
                new LanguageRecord { ID = 4, Code = "fr-FR", Name = "Français" },
                new LanguageRecord { ID = 5, Code = "nl-NL", Name = "Nederlands" },
                new LanguageRecord { ID = 6, Code = "es-ES", Name = "Español" },
            });

            foreach (var kv in new Dictionary<string, string>
            {
                ["KeyCaseFoldersEnabled"] = "true",
                ["KeyEnableClosingDateActivity"] = "False",
                ["KeyDefaultClosingDateActivity"] = "",
                ["KeyDefaultTSEmail"] = "3", ["KeyDefaultEventEmail"] = "2", ["KeyDefaultTaskEmail"] = "2",
                ["KeyDefaultTSEmailImport"] = "3", ["KeyDefaultEventEmailImport"] = "2", ["KeyDefaultTaskEmailImport"] = "2",
            }) s.Options[kv.Key] = kv.Value;

            s.Templates.Add(new TemplateRecord
            {
                Id = 1, Name = "Payment reminder", Description = "Reminds the counterparty of an amount due", IsLocal = false,
                Subject = "{{CaseReference}} - payment reminder",
                Body = "Dear {{1}},\r\nfor the case {{CaseName}} we remind you that EUR {{2}} are due within {{3}}.\r\nKind regards,\r\n{{UserName}}",
                Questions =
                {
                    new TemplateQuestion { Id = 1, Question = "Addressee", Help = "Name of the addressee", InputType = "Text" },
                    new TemplateQuestion { Id = 2, Question = "Amount due", Help = "Amount in euros, e.g. 1250.50", InputType = "Amount" },
                    new TemplateQuestion { Id = 3, Question = "Term", Help = "Choose the term", InputType = "Text", MultiSelection = true,
                                           Choices = new List<string> { "15 days", "30 days", "60 days" } },
                },
            });
            s.Templates.Add(new TemplateRecord
            {
                Id = 2, Name = "Hearing notice", Description = "Tells the client about a hearing", IsLocal = false,
                Subject = "{{CaseReference}} - hearing of {{1}}",
                Body = "Dear client,<br>the hearing in {{CaseName}} is set for {{1}} at the court of {{2}}.<br>{{UserName}}",
                Questions =
                {
                    new TemplateQuestion { Id = 1, Question = "Hearing date", Help = "dd/mm/yyyy", InputType = "Text" },
                    new TemplateQuestion { Id = 2, Question = "Court", Help = "City of the court", InputType = "Text" },
                },
            });
            s.Templates.Add(new TemplateRecord
            {
                Id = 3, Name = "Send a document", Description = "Sends a document to the client", IsLocal = true,
                Subject = "{{CaseReference}} - document",
                Body = "Dear client,\r\nplease find attached {{1}}.\r\n{{UserName}}",
                Questions = { new TemplateQuestion { Id = 1, Question = "Document", Help = "The file to send", InputType = "FILE" } },
            });
            s.Templates.Add(new TemplateRecord
            {
                Id = 4, Name = "Acknowledgement", Description = "Acknowledges receipt", IsLocal = false,
                Subject = "{{CaseReference}} - received", Body = "We acknowledge receipt of your message about {{CaseName}}.\r\n{{UserName}}",
            });

            foreach (var u in s.Users)
                s.RecentCases[u.UserName] = s.Cases.OrderByDescending(c => c.CreationDate).Select(c => c.ID).ToList();
            return s;
        }
    }
}
