/*
 * Base for authenticated API modules, giving each request its own database context and shared
 * helpers for access checks, logging and search indexing. A Before hook creates the context and an
 * After hook disposes it, so DB is only usable inside a route handler. Administrator status comes
 * from the token's claims, while other users are checked against their database row and their
 * user-label entries, which hide documents. Search index updates are queued as Hangfire background
 * jobs instead of running in the request.
 */
using priroRo.Organizer.OP.Search;
using priroRo.Organizer.OP.SQLiteDAL;
using Hangfire;
using Nancy;
using Nancy.Security;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ActionType = priroRo.Organizer.OP.SQLiteDAL.ActionType;
using Label = priroRo.Organizer.OP.SQLiteDAL.Label;
using ObjectType = priroRo.Organizer.OP.SQLiteDAL.ObjectType;
using Permission = priroRo.Organizer.OP.SQLiteDAL.Permission;

namespace priroRo.Organizer.OP.Server.API
{
    public class BaseModule : NancyModule
    {
        /// <summary>
        /// Replaced on every request by the Before hook and disposed by the After hook.
        /// </summary>
        public priroRoOrganizerContext DB
        {
            get;
            set;
        }

        public string RepositoryDirectory
        {
            get { return Settings.RepositoryDirectory; }
        }

        public string TemporaryDirectory
        {
            // Creates the temporary directory on demand at every access.
            get
            {
                if (!Directory.Exists(Settings.TempFilesDirectory))
                {
                    Directory.CreateDirectory(Settings.TempFilesDirectory);
                }

                return Settings.TempFilesDirectory;
            }
        }

        public BaseModule() : this(string.Empty)
        {
        }

        public BaseModule(string modulePath) : base(modulePath)
        {
            // Applies to every route of every derived module, so Context.CurrentUser is non-null
            // inside the handlers.
            this.RequiresAuthentication();

            this.Before += ctx =>
            {
                DB = new priroRoOrganizerContext();

                // Returning null lets the request go on to the route handler.
                return null;
            };
            this.After += ctx =>
            {
                if (DB != null)
                {
                    Trace.WriteLine("DB Context Disposed");
                    DB.Dispose();
                }
            };
        }

        protected bool IsCurrentUserAdministrator()
        {
            return Context.CurrentUser.Claims.Contains("Administrator");
        }

        protected List<string> GetCurrentUserAllowedLabels()
        {

            if (IsCurrentUserAdministrator())
            {
                return DB.Labels.Select(t => t.LabelId).ToList();
            }
            else
            {
                string currentUser = Context.CurrentUser.UserName;
                // For non-administrators this keeps labels with no user-label row for the current
                // user.
                return DB.Labels.Where(t => !t.UserLabels.Where(u => u.Username == currentUser).Any()).Select(t => t.LabelId).ToList();
            }
        }

        /// <summary>
        /// ObjectType values other than the three handled ones leave ObjectIdentity and ObjectValue
        /// unset. SaveChanges commits straight away, along with any other pending changes on DB.
        /// </summary>
        protected void AddLogEntry(ActionType action, ObjectType type, object obj)
        {
            Log log = new Log();
            log.Time = DateTime.Now;
            log.Username = Context.CurrentUser.UserName;
            log.ObjectType = type;
            switch (type)
            {
                case ObjectType.Label:
                    {
                        Label label = obj as Label;
                        log.ObjectIdentity = label.LabelId;
                        log.ObjectValue = label.Keyword;
                        break;
                    }
                case ObjectType.LabelGroup:
                    {
                        LabelGroup labelgroup = obj as LabelGroup;
                        log.ObjectIdentity = labelgroup.LabelGroupId;
                        log.ObjectValue = labelgroup.Name;
                        break;
                    }
                case ObjectType.Document:
                    {
                        Document document = obj as Document;
                        log.ObjectIdentity = document.DocumentId;
                        log.ObjectValue = document.FileName;
                        break;
                    }

            }

            log.Action = action;
            DB.Logs.Add(log);
            DB.SaveChanges();
        }

        protected void AddUpdateSearchIndex(string documentId)
        {
            // Only enqueues the job; indexing happens later, outside this request.
            BackgroundJob.Enqueue(() => SearchIndexHelper.IndexDocument(documentId));
        }

        protected void AddUpdateSearchIndex(List<string> documentIds)
        {
            foreach (string documentId in documentIds)
            {
                AddUpdateSearchIndex(documentId);
            }
        }

        /// <summary>
        /// Administrators pass every check. For others a missing user row gives false, and HasFlag
        /// needs all bits of the argument, so asking for two combined flags when the user holds
        /// only one returns false.
        /// </summary>
        public bool CheckUserPermission(Permission permission)
        {
            if (IsCurrentUserAdministrator())
            {
                return true;
            }
            else
            {
                bool result = false;

                User user = DB.Users.SingleOrDefault(u => u.Username == Context.CurrentUser.UserName);
                if (user != null)
                {
                    result = user.Permissions.HasFlag(permission);
                }

                return result;
            }
        }

        public IQueryable<Document> DocumentsForClient()
        {
            if (IsCurrentUserAdministrator())
            {
                // A null IsDeleted counts as not deleted.
                return DB.Documents.Where(d => d.IsDeleted == null || d.IsDeleted == false);
            }
            else
            {
                var tagIds = GetNormalUserDisallowedLabels();
                // Drops any document carrying at least one label the user is barred from.
                return DB.Documents.Where(d => d.IsDeleted == null || d.IsDeleted == false).Where(d => !d.DocumentLabels.Any(l => tagIds.Contains(l.LabelId)));
            }
        }

        private List<string> GetNormalUserDisallowedLabels()
        {
            string currentUser = Context.CurrentUser.UserName;
            // A label counts as disallowed when it has at least one user-label row for the current
            // user.
            var queryStatement = from allowed in DB.Labels
                                 where (from user in allowed.UserLabels
                                        where user.Username == currentUser
                                        select user.Username).Count() != 0
                                 select allowed.LabelId;
            return queryStatement.ToList();
        }
    }
}
