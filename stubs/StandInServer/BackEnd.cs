// Stand-in of the back-end server and the sign-in server of the add-in, for local runs and tests:
// the back end. Every route the add-in's REST services call ("API/..." with the WKResponse envelope,
// the file upload, the two stream routes and the two BFF searches), working on the in-memory Store.
// Each route needs a bearer token issued by Auth.cs; the WKContext header, when sent, must name the
// token's user.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public sealed class BackEnd
    {
        // ErrorCode values of envelopes with IsSuccess=false (HTTP 200), and the upload's 92.
        public const int HtmlNotSupported = 92;
        public const int UnknownCase = 100;
        public const int UnknownFolder = 101;
        public const int UnknownDocument = 102;
        public const int UnknownTemplate = 103;
        public const int UnknownActivityType = 104;
        public const int InvalidData = 105;
        public const int UnknownFollowUpAction = 106;
        public const int UnknownAppointmentType = 107;
        public const int UnknownTaskTypeOrState = 108;
        public const int UnknownOwner = 109;
        public const int MissingGrant = 110;

        private readonly Server _server;
        /// <summary>The template wizard in progress per user: template, case and the answers accepted so far.</summary>
        private readonly Dictionary<string, (int TemplateId, int CaseId, Dictionary<int, string> Answers)> _wizards =
            new Dictionary<string, (int, int, Dictionary<int, string>)>(StringComparer.OrdinalIgnoreCase);

        public BackEnd(Server server) { _server = server; }

        private Store D => _server.Data;

        public void Register(Router r)
        {
            void Api(string method, string route, Func<Request, Response> h) => r.Add(method, "/API/" + route, req => Authed(req, h));
            void Bff(string method, string route, Func<Request, Response> h) => r.Add(method, "/bff/" + route, req => Authed(req, h));

            Api("GET", "LoginManager/GetSessionInfo", GetSessionInfo);
            Api("POST", "LoginManager/Logoff", req => { _server.Auth.EndSession(req.Session); return Ok(null); });
            Api("GET", "LanguageManager/GetLanguageID", req => Ok(D.Languages));

            Api("GET", "CaseManager/GetLRUCases", GetRecentCases);
            Api("GET", "CaseManager/SearchCases", SearchCases);
            Api("POST", "CaseManager/GetCaseDetection", CaseDetection);
            Api("GET", "CaseManager/GetFolderForCase", GetFolderForCase);
            Api("GET", "CaseManager/GetCase", req => { var c = CaseOf(req.QInt("caseId")); Touch(req, c); return Ok(c); });

            Api("GET", "FolderManager/GetDefaultUserFolders", req => Ok(Tree(D.DefaultFolders, 0)));
            Api("GET", "FolderManager/GetFoldersByCaseID", req =>
            {
                var c = CaseOf(req.QInt("caseID"));
                Touch(req, c);
                return Ok(Tree(D.Folders.Where(f => f.CaseID == c.ID).ToList(), 0));
            });
            Api("POST", "FolderManager/SaveFolder/{caseID}", SaveFolder);

            Api("POST", "FileManager/StoreMailMessage", StoreMailMessage);
            Api("POST", "FileManager/StoreDocument", StoreDocument);
            Api("POST", "FileManager/CheckMailAlreadySaved", CheckMailAlreadySaved);

            Api("GET", "DocumentManager/DocumentAuthorization", req => Ok(req.Session.User.Can("document/new")));
            Api("GET", "DocumentManager/GetAttachmentDocument", GetAttachmentDocument);
            Api("GET", "DocumentManager/ConverFiletoPDF", ConvertToPdf);
            Api("GET", "DocumentManager/GetFollowUpActions", req => Ok(D.FollowUpActions));
            Api("POST", "DocumentManager/CreateFollowUp", CreateFollowUp);
            Api("GET", "DocumentManager/GetDocumentTreatingStatuses", req =>
            {
                var doc = DocumentOf(req.QInt("docID"));
                return Ok(D.FollowUps.Where(f => f.DocumentID == doc.ID).ToList());
            });

            Api("POST", "TemplateManager/CompileDocument", CompileDocument);
            Api("GET", "TemplateManager/GetLRUTemplates", GetRecentTemplates);
            Api("GET", "TemplateManager/GetTemplates", req =>
            {
                var key = req.Q("searchKey") ?? "";
                return Ok(D.Templates.Where(t => Contains(t.Name, key) || Contains(t.Description, key)).ToList());
            });

            Api("GET", "OptionManager/GetOptionValueByKey", req => Ok(Option(req.Q("optionKey"))));
            Api("POST", "OptionManager/GetOptionsValueByKeys", GetOptions);

            Api("GET", "CasePartiesManager/GetCaseParties", req =>
            {
                var c = CaseOf(req.QInt("caseID"));
                return Ok(c.PartyIds.Select(id => D.Parties.First(p => p.ID == id)).Select(Recipient).ToList());
            });
            Api("GET", "CasePartiesManager/SearchParties", req =>
            {
                var text = req.Q("textToSearch") ?? "";
                var found = D.Parties.Where(p => Contains(p.Name, text) || Contains(p.Email, text)).OrderBy(p => p.Name);
                return Ok(Page(found, req, "pageNumber", "itemsPerPage", 25).Select(Recipient).ToList());
            });

            Api("GET", "TimesheetManager/GetTSActivityType", req => Ok(D.TsActivityTypes));
            Api("GET", "TimesheetManager/ContainsTSActivityTypeTimeBasedOrFlat", req => Ok(D.TsActivityTypes.Any(t => t.IsTimeBased || t.IsFlat)));
            Api("POST", "TimesheetManager/SaveTimesheetActivity", SaveTimesheet);
            Api("POST", "TimesheetManager/IsCapExceeded", IsCapExceeded);

            Api("GET", "ActivitiesManager/GetAppointmentTypes", req => Ok(ListWithDefault(D.AppointmentTypes, D.AppointmentTypes.FirstOrDefault()?.ID ?? 0)));
            Api("GET", "ActivitiesManager/GetTaskTypes", req => Ok(ListWithDefault(D.TaskTypes, D.TaskTypes.FirstOrDefault()?.ID ?? 0)));
            Api("GET", "ActivitiesManager/GetTaskStates", req => Ok(D.TaskStates));
            Api("GET", "ActivitiesManager/GetOfficeMembers", req => Ok(D.OfficeMembers));
            Api("GET", "ActivitiesManager/GetActivityOwners", req => Ok(ListWithDefault(D.OfficeMembers, req.Session.User.OfficeMemberId)));
            Api("GET", "ActivitiesManager/GetActivityOwnersforBookActivityandFollowUp", req =>
            {
                var owners = D.OfficeMembers.Where(m => m.CanBook).ToList();
                var me = req.Session.User.OfficeMemberId;
                return Ok(ListWithDefault(owners, owners.Any(m => m.ID == me) ? me : 0));
            });
            Api("POST", "ActivitiesManager/CreateAppointment", CreateAppointment);
            Api("POST", "ActivitiesManager/CreateTask", CreateTask);

            Bff("POST", "api/v1/documents/search-documents", SearchDocuments);
            Bff("POST", "api/v1/cases/search", BffSearchCases);
        }

        // ---------------------------------------------------------------- plumbing

        private Response Authed(Request req, Func<Request, Response> handler)
        {
            var session = _server.Auth.Authenticate(req.Headers["Authorization"]);
            if (session == null)
            {
                var unauthorized = Response.Envelope(false, 401, "Missing, unknown or expired bearer token", null, 401);
                unauthorized.Headers["WWW-Authenticate"] = "Bearer";
                return unauthorized;
            }
            var header = req.Headers["WKContext"];
            if (!string.IsNullOrEmpty(header))
            {
                JToken ctx;
                try { ctx = JToken.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(header))); }
                catch (Exception) { throw HttpError.BadRequest("The WKContext header is not base64 of JSON"); }
                if (ctx is JObject context)
                {
                    var user = session.User;
                    var name = J.Str(context, "UserName");
                    var site = J.Str(context, "Site");
                    if ((name != null && !name.Trim().Equals(user.UserName, StringComparison.OrdinalIgnoreCase)) ||
                        (site != null && !site.Trim().Equals(user.Site, StringComparison.OrdinalIgnoreCase)))
                        throw new HttpError(403, 403, "The WKContext header does not match the signed-in user");
                    req.Context = context;
                }
            }
            req.Session = session;
            return handler(req);
        }

        private static Response Ok(object content) => Response.Envelope(true, 0, null, content);

        private static void Require(Request req, string operation)
        {
            if (!req.Session.User.Can(operation))
                throw HttpError.Domain(MissingGrant, "The user has no '" + operation + "' grant");
        }

        private CaseRecord CaseOf(int id) => D.Case(id) ?? throw HttpError.Domain(UnknownCase, "Unknown case " + id);
        private DocumentRecord DocumentOf(int id) => D.Document(id) ?? throw HttpError.Domain(UnknownDocument, "Unknown document " + id);

        private void Touch(Request req, CaseRecord c) => D.Touch(D.RecentCases, req.Session.User.UserName, c.ID);

        private static bool Contains(string value, string text) =>
            string.IsNullOrEmpty(text) || (value ?? "").IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;

        private static IEnumerable<T> Page<T>(IEnumerable<T> items, Request req, string pageKey, string sizeKey, int defaultSize)
        {
            int.TryParse(req.Q(pageKey), out int page);
            if (!int.TryParse(req.Q(sizeKey), out int size) || size <= 0) size = defaultSize;
            return items.Skip(Math.Max(0, page) * size).Take(size);
        }

        private static JObject ListWithDefault<T>(IEnumerable<T> items, int defaultId) =>
            new JObject { ["Items"] = JArray.FromObject(items), ["DefaultID"] = defaultId };

        private int OwnerOf(Request req, JObject body, bool mustBook)
        {
            int owner = J.Int(body, "OwnerID", "OwnerId");
            if (owner == 0) return req.Session.User.OfficeMemberId;
            var m = D.Member(owner);
            if (m == null || (mustBook && !m.CanBook)) throw HttpError.Domain(UnknownOwner, "Unknown owner " + owner);
            return owner;
        }

        private static JObject Recipient(PartyRecord p) =>
            new JObject { ["Name"] = p.Name, ["Email"] = p.Email, ["Type"] = "TO", ["Role"] = p.Role };

        // ---------------------------------------------------------------- session, options

        private Response GetSessionInfo(Request req)
        {
            var u = req.Session.User;
            return Ok(new JObject
            {
                ["SessionID"] = req.Session.SessionId,
                ["ContextId"] = J.Get(req.Context, "ContextId") ?? Guid.Empty.ToString(),
                ["Site"] = u.Site,
                ["UserName"] = u.UserName,
                ["ClientType"] = J.Get(req.Context, "ClientType") ?? "OutlookPlugin",
                ["Permissions"] = new JObject
                {
                    ["ModuleGrants"] = new JArray(u.ModuleGrants),
                    ["ObjectTypeOperationGrants"] = new JArray(u.ObjectTypeOperationGrants),
                },
                ["ProfileProperties"] = new JArray(
                    new JObject { ["Name"] = "MaxStreamLength", ["Value"] = _server.MaxStreamLength.ToString(CultureInfo.InvariantCulture) },
                    new JObject { ["Name"] = "Culture", ["Value"] = u.Culture },
                    new JObject { ["Name"] = "FullName", ["Value"] = u.FirstName + " " + u.LastName }),
            });
        }

        private string Option(string key) => key != null && D.Options.TryGetValue(key, out var v) ? v : D.OptionDefault;

        private Response GetOptions(Request req)
        {
            if (!(req.Json() is JArray keys)) throw HttpError.BadRequest("A JSON array of option keys was expected");
            var result = new JObject();
            foreach (var key in keys.Select(k => k.ToString()))
                result[key] = Option(key); // every key asked for is answered, with the key as sent
            return Ok(result);
        }

        // ---------------------------------------------------------------- cases and folders

        private Response GetRecentCases(Request req)
        {
            D.RecentCases.TryGetValue(req.Session.User.UserName, out var ids);
            return Ok((ids ?? new List<int>()).Select(D.Case).Where(c => c != null).ToList());
        }

        private Response SearchCases(Request req)
        {
            var text = req.Q("textToSearch") ?? "";
            var found = D.Cases.Where(c => Contains(c.Name, text) || Contains(c.Reference, text) || Contains(c.Description, text))
                               .OrderByDescending(c => c.CreationDate);
            return Ok(Page(found, req, "pageNumber", "itemsPerPage", 101).ToList());
        }

        /// <summary>CaseDetectionParameterInfo: cases holding a mail of the same ThreadID, or whose Reference is in the Subject.</summary>
        private Response CaseDetection(Request req)
        {
            var body = req.JsonObject() ?? new JObject();
            var thread = (J.Str(body, "ThreadID") ?? "").Replace("[#", "").Replace("#]", "").Trim();
            var subject = J.Str(body, "Subject") ?? "";
            var ids = new List<int>();
            if (thread.Length > 0)
                ids.AddRange(D.Documents.Where(d => string.Equals(d.ThreadID, thread, StringComparison.OrdinalIgnoreCase)).Select(d => d.CaseID));
            if (subject.Length > 0)
                ids.AddRange(D.Cases.Where(c => !string.IsNullOrEmpty(c.Reference) && subject.IndexOf(c.Reference, StringComparison.OrdinalIgnoreCase) >= 0).Select(c => c.ID));
            return Ok(ids.Distinct().Select(D.Case).Where(c => c != null).ToList());
        }

        /// <summary>folderTipology: 0 = the default (not case related) folders, 1 = folders created in the case, -1 = all; a flat list.</summary>
        private Response GetFolderForCase(Request req)
        {
            var c = CaseOf(req.QInt("caseID"));
            int.TryParse(req.Q("folderTipology"), out int tipology);
            var folders = D.Folders.Where(f => f.CaseID == c.ID && (tipology < 0 || f.IsCaseRelated == (tipology == 1)))
                                   .OrderBy(f => f.ParentID).ThenBy(f => f.Position).ThenBy(f => f.ID);
            return Ok(folders.Select(f => { var o = JObject.FromObject(f); o["Children"] = new JArray(); return o; }).ToList());
        }

        private static JArray Tree(IList<FolderRecord> all, int parentId) =>
            new JArray(all.Where(f => f.ParentID == parentId).OrderBy(f => f.Position).ThenBy(f => f.ID).Select(f =>
            {
                var o = JObject.FromObject(f);
                o["Children"] = Tree(all, f.ID);
                return o;
            }));

        /// <summary>FolderInfo with ID 0 creates a folder; with an ID it renames (Name) and/or moves (ParentID, Position). Answers the folder ID.</summary>
        private Response SaveFolder(Request req)
        {
            Require(req, "folder/new");
            if (!int.TryParse(req.RouteValues["caseID"], out int caseId)) throw HttpError.BadRequest("caseID must be an integer");
            var c = CaseOf(caseId);
            var body = req.JsonObject() ?? throw HttpError.BadRequest("A FolderInfo body was expected");
            int id = J.Int(body, "ID", "Id");
            string name = J.Str(body, "Name")?.Trim();
            int parentId = J.Int(body, "ParentID", "ParentId");
            int position = J.Int(body, "Position");
            if (parentId != 0 && D.Folder(parentId)?.CaseID != c.ID)
                throw HttpError.Domain(UnknownFolder, "Unknown parent folder " + parentId + " in case " + c.ID);
            int Siblings(int parent) => D.Folders.Count(f => f.CaseID == c.ID && f.ParentID == parent);

            if (id == 0)
            {
                if (string.IsNullOrEmpty(name)) throw HttpError.Domain(InvalidData, "The folder name is empty");
                var folder = new FolderRecord
                {
                    ID = D.NextId("folder", 2001), CaseID = c.ID, Name = name, UnlocalizedName = J.Str(body, "UnlocalizedName") ?? name,
                    IsCaseRelated = true, ParentID = parentId, Position = position > 0 ? position : Siblings(parentId) + 1,
                };
                D.Folders.Add(folder);
                return Ok(folder.ID);
            }

            var existing = D.Folder(id);
            if (existing == null || existing.CaseID != c.ID) throw HttpError.Domain(UnknownFolder, "Unknown folder " + id + " in case " + c.ID);
            if (parentId != existing.ParentID)
            {
                if (!existing.IsCaseRelated) throw HttpError.Domain(InvalidData, "A default folder cannot be moved");
                for (var p = D.Folder(parentId); p != null; p = D.Folder(p.ParentID))
                    if (p.ID == existing.ID) throw HttpError.Domain(InvalidData, "A folder cannot be moved into itself or a subfolder");
                existing.ParentID = parentId;
                existing.Position = position > 0 ? position : Siblings(parentId);
            }
            else if (position > 0) existing.Position = position;
            if (!string.IsNullOrEmpty(name)) existing.Name = name;
            var unlocalized = J.Str(body, "UnlocalizedName");
            if (!string.IsNullOrEmpty(unlocalized)) existing.UnlocalizedName = unlocalized;
            return Ok(existing.ID);
        }

        // ---------------------------------------------------------------- files

        private (FormPart File, JObject Meta) ReadUpload(Request req)
        {
            var parts = Multipart.Parse(req.Body, req.ContentType);
            var file = parts.FirstOrDefault(p => p.Name == "param") ?? parts.FirstOrDefault(p => p.FileName != null)
                       ?? throw HttpError.BadRequest("The file part 'param' is missing");
            var metaPart = parts.FirstOrDefault(p => string.Equals(p.Name, "MetaData", StringComparison.OrdinalIgnoreCase))
                           ?? throw HttpError.BadRequest("The 'MetaData' part is missing");
            JObject meta;
            try { meta = JToken.Parse(metaPart.Text) as JObject; }
            catch (Exception) { throw HttpError.BadRequest("The 'MetaData' part is not JSON"); }
            if (meta == null) throw HttpError.BadRequest("The 'MetaData' part must be a JSON object");
            if (_server.MaxStreamLength > 0 && file.Data.Length >= _server.MaxStreamLength)
                throw new HttpError(413, 413, "The file exceeds MaxStreamLength (" + _server.MaxStreamLength + " bytes)");
            return (file, meta);
        }

        /// <summary>Finds the case and folder an upload goes to: FolderID wins, else the case root (FolderID 0).</summary>
        private (CaseRecord Case, int FolderId) Target(int caseId, int folderId)
        {
            if (folderId > 0)
            {
                var folder = D.Folder(folderId) ?? throw HttpError.Domain(UnknownFolder, "Unknown folder " + folderId);
                if (caseId > 0 && folder.CaseID != caseId) throw HttpError.Domain(UnknownFolder, "Folder " + folderId + " is not in case " + caseId);
                return (CaseOf(folder.CaseID), folderId);
            }
            if (caseId <= 0) throw HttpError.Domain(InvalidData, "A case or a folder is required");
            return (CaseOf(caseId), 0);
        }

        private DocumentRecord Save(Request req, CaseRecord c, int folderId, string name, string ext, byte[] content, bool isMail, JObject meta)
        {
            if (D.Documents.Any(d => d.CaseID == c.ID && d.FolderID == folderId && string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new HttpError(409, 409, "A file named '" + name + "' is already stored in this folder");
            var doc = new DocumentRecord
            {
                ID = D.NextId("document", 5001), CaseID = c.ID, FolderID = folderId, Name = name, Extension = ext, Content = content,
                IsMail = isMail, Typology = isMail ? "Email" : (J.Str(meta, "Tipology") ?? "Document"), LastModified = DateTime.Now,
                StoredBy = req.Session.User.UserName, MetaData = meta,
            };
            D.Documents.Add(doc);
            Touch(req, c);
            return doc;
        }

        /// <summary>MailItemInfo + the mail file; answers the new document id.</summary>
        private Response StoreMailMessage(Request req)
        {
            Require(req, "document/new");
            var (file, meta) = ReadUpload(req);
            var additional = J.Obj(meta, "AdditionalInfo");
            int caseId = J.Int(meta, "CaseID", "CaseId");
            if (caseId == 0) caseId = J.Int(J.Obj(additional, "CaseDTO"), "ID", "Id");
            int folderId = J.Int(J.Obj(additional, "FolderDTO"), "ID", "Id");
            if (folderId == 0) folderId = J.Int(meta, "FolderID", "FolderId");
            var (c, folder) = Target(caseId, folderId);

            bool isOle = file.Data.Length >= 4 && file.Data[0] == 0xD0 && file.Data[1] == 0xCF && file.Data[2] == 0x11 && file.Data[3] == 0xE0;
            // MailFormat is the enum MSG (0) / EML (1), sent as a number; an OLE file is an .msg whatever it says.
            var format = J.Str(meta, "MailFormat");
            string ext = isOle || format == "0" || string.Equals(format, "MSG", StringComparison.OrdinalIgnoreCase) ? "msg" : "eml";
            var subject = J.Str(meta, "Subject");
            var name = SafeName(string.IsNullOrWhiteSpace(subject) ? "(no subject)" : subject) + "." + ext;

            var doc = Save(req, c, folder, name, ext, file.Data, true, meta);
            foreach (var key in new[] { "EntryId", "EntryID", "UniqueId", "UniqueID", "MessageId", "InternetMessageId", "MailUniqueId" })
            {
                var v = J.Str(meta, key);
                if (!string.IsNullOrEmpty(v) && !doc.MailIds.Contains(v)) doc.MailIds.Add(v);
            }
            doc.ThreadID = J.Str(meta, "ThreadID")?.Replace("[#", "").Replace("#]", "").Trim();
            return Ok(doc.ID);
        }

        /// <summary>AttachmentsInfo + the file; answers true.</summary>
        private Response StoreDocument(Request req)
        {
            Require(req, "document/new");
            var (file, meta) = ReadUpload(req);
            var name = J.Str(meta, "Name");
            if (string.IsNullOrWhiteSpace(name)) name = file.FileName != "filename" ? file.FileName : null;
            if (string.IsNullOrWhiteSpace(name)) throw HttpError.Domain(InvalidData, "The document has no name");
            name = SafeName(name.Trim());
            var ext = (J.Str(meta, "Type") ?? "").Trim().TrimStart('.').ToLowerInvariant();
            var nameExt = System.IO.Path.GetExtension(name).TrimStart('.').ToLowerInvariant();
            if (ext.Length == 0) ext = nameExt;
            else if (nameExt != ext) name += "." + ext;
            if (ext == "htm" || ext == "html") throw new HttpError(401, HtmlNotSupported, "Html file not supported");
            var (c, folder) = Target(J.Int(meta, "CaseID", "CaseId"), J.Int(meta, "FolderID", "FolderId"));
            Save(req, c, folder, name, ext, file.Data, false, meta);
            return Ok(true);
        }

        private Response CheckMailAlreadySaved(Request req)
        {
            var body = req.Json();
            var id = body is JObject o ? J.Str(o, "EmailUniqueID", "UniqueId", "EntryId") : body?.Type == JTokenType.Null ? null : body?.ToString();
            if (string.IsNullOrEmpty(id)) throw HttpError.BadRequest("The mail's unique id (a JSON string) was expected");
            return Ok(D.Documents.Any(d => d.IsMail && d.MailIds.Any(m => string.Equals(m, id, StringComparison.OrdinalIgnoreCase))));
        }

        private Response GetAttachmentDocument(Request req)
        {
            var doc = D.Document(req.QInt("docID")) ?? throw HttpError.NotFound("Unknown document " + req.Q("docID"));
            var r = Response.Bytes(doc.Content, Mime(doc.Extension));
            r.Headers["Content-Disposition"] = "attachment; filename=\"" + doc.Name.Replace("\"", "") + "\"";
            return r;
        }

        private Response ConvertToPdf(Request req)
        {
            var doc = D.Document(req.QInt("wordID")) ?? throw HttpError.NotFound("Unknown document " + req.Q("wordID"));
            var pdf = doc.Extension == "pdf" ? doc.Content : Pdf.FromText(doc.Name, ReadableText(doc.Content));
            return Response.Bytes(pdf, "application/pdf");
        }

        private static string SafeName(string name)
        {
            foreach (var ch in System.IO.Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }))
                name = name.Replace(ch, '_');
            return name.Length > 120 ? name.Substring(0, 120) : name;
        }

        private static string Mime(string ext)
        {
            switch (ext)
            {
                case "pdf": return "application/pdf";
                case "txt": return "text/plain; charset=utf-8";
                case "eml": return "message/rfc822";
                case "msg": return "application/vnd.ms-outlook";
                case "docx": return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                case "doc": return "application/msword";
                default: return "application/octet-stream";
            }
        }

        /// <summary>The text of a file: UTF-8 when it is text, else its printable runs.</summary>
        private static string ReadableText(byte[] content)
        {
            var text = Encoding.UTF8.GetString(content);
            if (text.Count(ch => ch == '\0') <= text.Length / 100) return text;
            var sb = new StringBuilder();
            var run = new StringBuilder();
            foreach (var b in content)
            {
                if (b >= 32 && b < 127) { run.Append((char)b); continue; }
                if (run.Length >= 4) sb.AppendLine(run.ToString());
                run.Clear();
            }
            if (run.Length >= 4) sb.AppendLine(run.ToString());
            return sb.ToString();
        }

        // ---------------------------------------------------------------- follow-ups

        private Response CreateFollowUp(Request req)
        {
            var body = req.JsonObject() ?? throw HttpError.BadRequest("A FollowUpData body was expected");
            var doc = DocumentOf(J.Int(body, "DocumentID", "DocumentId", "DocID"));
            int actionId = J.Int(body, "ActionID", "ActionId");
            var action = D.FollowUpActions.FirstOrDefault(a => a.ID == actionId) ?? throw HttpError.Domain(UnknownFollowUpAction, "Unknown follow-up action " + actionId);
            D.FollowUps.Add(new FollowUpRecord
            {
                ID = D.NextId("followUp", 1), DocumentID = doc.ID, ActionID = action.ID, ActionName = action.Name, OwnerID = OwnerOf(req, body, true),
                DueDate = J.Date(body, "DueDate"), Note = J.Str(body, "Note"), Done = J.Bool(body, "Done"), CreationDate = DateTime.Now,
            });
            return Ok(true);
        }

        // ---------------------------------------------------------------- templates

        private Response GetRecentTemplates(Request req)
        {
            if (!int.TryParse(req.Q("numberItems"), out int n) || n <= 0) n = 4;
            D.RecentTemplates.TryGetValue(req.Session.User.UserName, out var ids);
            return Ok((ids ?? new List<int>()).Select(id => D.Templates.FirstOrDefault(t => t.Id == id)).Where(t => t != null).Take(n).ToList());
        }

        /// <summary>
        /// With templateId in the query: starts the wizard and answers the template's questions
        /// (Succeded=false, Terminated=false). With a MailItemWizardInfo body: checks the answers;
        /// wrong ones are asked again, and once all are right the mail is built (Succeded=true, Terminated=true).
        /// </summary>
        private Response CompileDocument(Request req)
        {
            var user = req.Session.User.UserName;
            if (req.Q("templateId") != null)
            {
                int templateId = req.QInt("templateId");
                var c = CaseOf(req.QInt("caseId"));
                var template = D.Templates.FirstOrDefault(t => t.Id == templateId) ?? throw HttpError.Domain(UnknownTemplate, "Unknown template " + templateId);
                D.Touch(D.RecentTemplates, user, template.Id);
                _wizards[user] = (template.Id, c.ID, new Dictionary<int, string>());
                return Ok(Wizard(template, c, req, template.Questions, new Dictionary<int, string>()));
            }

            var body = req.JsonObject() ?? throw HttpError.BadRequest("A MailItemWizardInfo body or a templateId was expected");
            _wizards.TryGetValue(user, out var state);
            int tid = J.Int(body, "TemplateId", "TemplateID");
            int cid = J.Int(body, "CaseID", "CaseId");
            var answers = state.Answers != null && (tid == 0 || tid == state.TemplateId) ? state.Answers : new Dictionary<int, string>();
            var tpl = D.Templates.FirstOrDefault(t => t.Id == (tid != 0 ? tid : state.TemplateId));
            var cse = D.Case(cid != 0 ? cid : state.CaseId);
            if (tpl == null || cse == null)
                return Ok(new JObject { ["TemplateId"] = tid, ["CaseID"] = cid, ["Succeded"] = false, ["Terminated"] = true, ["TemplateInfoRequests"] = null });

            var sent = (J.Get(body, "TemplateInfoRequests") as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
            foreach (var q in tpl.Questions)
            {
                var a = sent.FirstOrDefault(s => J.Int(s, "Id", "ID") == q.Id && J.Get(s, "Id", "ID") != null)
                        ?? sent.FirstOrDefault(s => J.Str(s, "Question") == q.Question);
                if (a != null) answers[q.Id] = J.Str(a, "Answer");
            }
            var wrong = tpl.Questions.Where(q => !Valid(q, answers.TryGetValue(q.Id, out var v) ? v : null)).ToList();
            _wizards[user] = (tpl.Id, cse.ID, answers);
            if (wrong.Count == 0) _wizards.Remove(user);
            return Ok(Wizard(tpl, cse, req, wrong, answers));
        }

        /// <summary>MailItemWizardInfo: the open requests, or (none left) the built mail.</summary>
        private JObject Wizard(TemplateRecord t, CaseRecord c, Request req, IList<TemplateQuestion> open, Dictionary<int, string> answers)
        {
            var result = new JObject { ["TemplateId"] = t.Id, ["CaseID"] = c.ID };
            if (open.Count > 0)
            {
                result["Succeded"] = false;
                result["Terminated"] = false;
                result["TemplateInfoRequests"] = new JArray(open.Select(q =>
                {
                    var o = JObject.FromObject(q);
                    o["Answer"] = answers.TryGetValue(q.Id, out var a) ? a : null;
                    return o;
                }));
                return result;
            }
            var u = req.Session.User;
            string Fill(string s)
            {
                s = (s ?? "").Replace("{{CaseName}}", c.Name).Replace("{{CaseReference}}", c.Reference).Replace("{{UserName}}", u.FirstName + " " + u.LastName);
                foreach (var kv in answers) s = s.Replace("{{" + kv.Key + "}}", kv.Value);
                return s;
            }
            var body = Fill(t.Body).Replace("<br>", "\r\n");
            result["Subject"] = Fill(t.Subject);
            result["Body"] = body;
            result["BodyHtml"] = "<html><body>" + string.Join("", body.Split(new[] { "\r\n" }, StringSplitOptions.None)
                                     .Select(line => "<p>" + WebUtility.HtmlEncode(line) + "</p>")) + "</body></html>";
            result["TO"] = new JArray(c.PartyIds.Select(id => D.Parties.First(p => p.ID == id)).Where(p => p.Role == "Client").Select(Recipient));
            result["Succeded"] = true;
            result["Terminated"] = true;
            result["TemplateInfoRequests"] = new JArray(t.Questions.Select(q =>
            {
                var o = JObject.FromObject(q);
                o["Answer"] = answers[q.Id];
                return o;
            }));
            return result;
        }

        private static bool Valid(TemplateQuestion q, string answer)
        {
            if (string.IsNullOrWhiteSpace(answer)) return false;
            if (q.InputType == "Amount")
                return decimal.TryParse(answer.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out _);
            if (q.MultiSelection && q.Choices != null)
                return answer.Split(';').All(a => q.Choices.Contains(a.Trim(), StringComparer.OrdinalIgnoreCase));
            return true;
        }

        // ---------------------------------------------------------------- timesheet

        private (CaseRecord Case, TsActivityType Type, double Hours, double Fees) ReadTimesheet(JObject body, bool typeRequired)
        {
            var c = CaseOf(J.Int(body, "CaseID", "CaseId"));
            int typeId = J.Int(body, "ActivityTypeID", "ActivityTypeId");
            var type = D.TsActivityTypes.FirstOrDefault(t => t.ID == typeId);
            if (type == null && (typeRequired || typeId != 0)) throw HttpError.Domain(UnknownActivityType, "Unknown activity type " + typeId);
            double hours = J.Dbl(body, "Hours");
            double amount = J.Dbl(body, "Amount");
            if (hours < 0 || amount < 0) throw HttpError.Domain(InvalidData, "Hours and Amount cannot be negative");
            return (c, type, hours, Fees(type, hours, amount));
        }

        private static double Fees(TsActivityType type, double hours, double amount) =>
            amount > 0 ? amount : type == null ? 0 : type.IsFlat ? type.Rate : type.IsTimeBased ? type.Rate * hours : 0;

        private Response SaveTimesheet(Request req)
        {
            Require(req, "timesheet/new");
            var body = req.JsonObject() ?? throw HttpError.BadRequest("A TimesheetInfo body was expected");
            var (c, type, hours, fees) = ReadTimesheet(body, true);
            if (hours == 0 && !type.IsFlat && J.Dbl(body, "Amount") == 0) throw HttpError.Domain(InvalidData, "Hours are required for a time-based activity");
            int docId = J.Int(body, "DocumentID", "DocumentId");
            if (docId != 0) DocumentOf(docId);
            D.Timesheets.Add(new TimesheetRecord
            {
                ID = D.NextId("timesheet", 1), CaseID = c.ID, DocumentID = docId, ActivityTypeID = type.ID, OwnerID = OwnerOf(req, body, true),
                Date = J.Date(body, "Date") ?? DateTime.Today, Hours = hours, Amount = fees, Description = J.Str(body, "Description"),
            });
            Touch(req, c);
            return Ok(true);
        }

        /// <summary>True when the hours or the fees booked on the case plus this entry pass CapOnHours / CapOnFees (a cap of 0 is none).</summary>
        private Response IsCapExceeded(Request req)
        {
            var body = req.JsonObject() ?? throw HttpError.BadRequest("A TimesheetInfo body was expected");
            var (c, _, hours, fees) = ReadTimesheet(body, false);
            var booked = D.Timesheets.Where(t => t.CaseID == c.ID).ToList();
            bool overHours = c.CapOnHours > 0 && booked.Sum(t => t.Hours) + hours > c.CapOnHours;
            bool overFees = c.CapOnFees > 0 && booked.Sum(t => t.Amount) + fees > c.CapOnFees;
            return Ok(overHours || overFees);
        }

        // ---------------------------------------------------------------- appointments and tasks

        private Response CreateAppointment(Request req)
        {
            Require(req, "calendar/new");
            var body = req.JsonObject() ?? throw HttpError.BadRequest("An AppointmentData body was expected");
            var c = CaseOf(J.Int(body, "CaseID", "CaseId"));
            int typeId = J.Int(body, "AppointmentTypeID", "AppointmentTypeId");
            if (D.AppointmentTypes.All(t => t.ID != typeId)) throw HttpError.Domain(UnknownAppointmentType, "Unknown appointment type " + typeId);
            var start = J.Date(body, "StartDate") ?? throw HttpError.Domain(InvalidData, "StartDate is required");
            var end = J.Date(body, "EndDate") ?? start.AddHours(1);
            if (end < start) throw HttpError.Domain(InvalidData, "EndDate is before StartDate");
            int docId = J.Int(body, "DocumentID", "DocumentId");
            if (docId != 0) DocumentOf(docId);
            D.Appointments.Add(new AppointmentRecord
            {
                ID = D.NextId("appointment", 1), CaseID = c.ID, DocumentID = docId, AppointmentTypeID = typeId, OwnerID = OwnerOf(req, body, false),
                Subject = J.Str(body, "Subject"), Description = J.Str(body, "Description"), Location = J.Str(body, "Location"), StartDate = start, EndDate = end,
            });
            Touch(req, c);
            return Ok(true);
        }

        private Response CreateTask(Request req)
        {
            Require(req, "task/new");
            var body = req.JsonObject() ?? throw HttpError.BadRequest("A TaskData body was expected");
            var c = CaseOf(J.Int(body, "CaseID", "CaseId"));
            int typeId = J.Int(body, "TaskTypeID", "TaskTypeId");
            int stateId = J.Int(body, "TaskStateID", "TaskStateId");
            if (stateId == 0) stateId = D.TaskStates.First().ID;
            if (D.TaskTypes.All(t => t.ID != typeId) || D.TaskStates.All(s => s.ID != stateId))
                throw HttpError.Domain(UnknownTaskTypeOrState, "Unknown task type " + typeId + " or state " + stateId);
            int docId = J.Int(body, "DocumentID", "DocumentId");
            if (docId != 0) DocumentOf(docId);
            D.Tasks.Add(new TaskRecord
            {
                ID = D.NextId("task", 1), CaseID = c.ID, DocumentID = docId, TaskTypeID = typeId, TaskStateID = stateId, OwnerID = OwnerOf(req, body, false),
                Subject = J.Str(body, "Subject"), Description = J.Str(body, "Description"), DueDate = J.Date(body, "DueDate"),
            });
            Touch(req, c);
            return Ok(true);
        }

        // ---------------------------------------------------------------- BFF (no envelope)

        /// <summary>WKDocumentSearchDto -> WKPagedResultDto of WKDocumentSearchResultDto (Items, CurrentPage, PageSize, TotalCount).</summary>
        private Response SearchDocuments(Request req)
        {
            var body = req.JsonObject() ?? throw HttpError.BadRequest("A WKDocumentSearchDto body was expected");
            int caseId = J.Int(body, "CaseId", "CaseID");
            if (D.Case(caseId) == null) throw HttpError.NotFound("Unknown case " + caseId);
            var text = J.Str(body, "SearchValue") ?? "";
            int page = Math.Max(0, J.Int(body, "Page"));
            int size = J.Int(body, "PageSize");
            if (size <= 0) size = 2000;
            var items = D.Documents.Where(d => d.CaseID == caseId && Contains(d.Name, text)).Select(d => new JObject
            {
                ["DocId"] = d.ID,
                ["DocName"] = d.Name,
                ["FolderID"] = d.FolderID == 0 ? null : (int?)d.FolderID,
                ["DocSize"] = d.Content.Length,
                ["TypologyString"] = d.Typology,
                ["DocExt"] = "." + d.Extension,
                ["LastModifiedDate"] = d.LastModified,
            }).ToList();
            IEnumerable<JObject> sorted = items.OrderByDescending(o => (DateTime)o["LastModifiedDate"]).ThenBy(o => (int)o["DocId"]);
            foreach (var condition in ((J.Get(body, "SortConditions") as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>()).Reverse())
            {
                var field = J.Str(condition, "Field", "PropertyName", "Column");
                if (string.IsNullOrEmpty(field)) continue;
                bool desc = J.Bool(condition, "Descending") || string.Equals(J.Str(condition, "Direction", "Order"), "desc", StringComparison.OrdinalIgnoreCase);
                var key = items.FirstOrDefault()?.Properties().FirstOrDefault(p => p.Name.Equals(field, StringComparison.OrdinalIgnoreCase))?.Name;
                if (key == null) continue;
                sorted = desc ? sorted.OrderByDescending(o => o[key]?.ToString()) : sorted.OrderBy(o => o[key]?.ToString());
            }
            return Response.Json(new JObject
            {
                ["Items"] = new JArray(sorted.Skip(page * size).Take(size)),
                ["CurrentPage"] = page,
                ["PageSize"] = size,
                ["TotalCount"] = items.Count,
            });
        }

        /// <summary>SearchCaseParameterInfo (SearchValue, DateFrom, DateTo) -> WKTotalCountResultDto (Data, TotalCount).</summary>
        private Response BffSearchCases(Request req)
        {
            var body = req.JsonObject() ?? new JObject();
            var text = J.Str(body, "SearchValue") ?? "";
            var from = J.Date(body, "DateFrom") ?? DateTime.MinValue;
            var to = J.Date(body, "DateTo") ?? DateTime.MaxValue;
            var found = D.Cases.Where(c => (Contains(c.Name, text) || Contains(c.Reference, text) || Contains(c.Description, text))
                                           && c.CreationDate >= from && c.CreationDate <= to)
                               .OrderByDescending(c => c.CreationDate).ToList();
            var data = Page(found, req, "page", "pageSize", 101).Select(c => new JObject
            {
                ["Id"] = c.ID,
                ["Description"] = c.Name,
                ["DescriptionLong"] = c.Description,
                ["Caption"] = c.Reference,
                ["CapOnHours"] = c.CapOnHours,
                ["CapOnFees"] = c.CapOnFees,
                ["CreationDate"] = c.CreationDate,
                ["GroupId"] = c.GroupId,
            });
            return Response.Json(new JObject { ["Data"] = new JArray(data), ["TotalCount"] = found.Count });
        }
    }

    /// <summary>A minimal valid PDF (Helvetica, A4) that shows a title and the lines of a text.</summary>
    public static class Pdf
    {
        public static byte[] FromText(string title, string text)
        {
            const int linesPerPage = 60, maxPages = 20, width = 95;
            var lines = new List<string> { title ?? "", "" };
            foreach (var raw in (text ?? "").Replace("\r\n", "\n").Split('\n'))
            {
                var line = new string(raw.Select(ch => ch == '\t' ? ' ' : ch < 32 ? ' ' : ch > 255 ? '?' : ch).ToArray());
                do { lines.Add(line.Length > width ? line.Substring(0, width) : line); line = line.Length > width ? line.Substring(width) : ""; }
                while (line.Length > 0);
            }
            var pages = Enumerable.Range(0, Math.Min(maxPages, (lines.Count + linesPerPage - 1) / linesPerPage))
                                  .Select(p => lines.Skip(p * linesPerPage).Take(linesPerPage).ToList()).ToList();

            // Objects: 1 catalog, 2 pages, 3 font, then per page a page object and its content stream.
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((_, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            };
            for (int i = 0; i < pages.Count; i++)
            {
                var content = new StringBuilder("BT /F1 10 Tf 12 TL 40 800 Td\n");
                foreach (var l in pages[i]) content.Append('(').Append(l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
                content.Append("ET");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
            }

            var latin1 = Encoding.GetEncoding(28591);
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            foreach (var (body, n) in objects.Select((o, i) => (o, i + 1)))
            {
                offsets.Add(latin1.GetByteCount(pdf.ToString()));
                pdf.Append(n).Append(" 0 obj\n").Append(body).Append("\nendobj\n");
            }
            int xref = latin1.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (var o in offsets) pdf.Append(o.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return latin1.GetBytes(pdf.ToString());
        }
    }
}
