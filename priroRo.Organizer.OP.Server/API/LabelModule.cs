/*
 * Serves HTTP create, read, update and delete for labels under /api/v1/labels. Reads return only
 * labels the current user is allowed to see, and writes first check a per-action permission. Each
 * successful write is saved, then logged. Delete and update also collect the ids of documents
 * carrying the label before saving, and pass them to a search-index refresh that runs in the
 * background.
 */
using Nancy.ModelBinding;
using priroRo.Organizer.OP.SQLiteDAL;
using Microsoft.EntityFrameworkCore;
using Nancy;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static priroRo.Organizer.OP.SQLiteDAL.ContextExtensions;

namespace priroRo.Organizer.OP.Server.API
{
    public class LabelModule : BaseModule
    {
        public LabelModule() : base("/api/v1/labels")
        {
            Get["/"] = _ => GetAllLabels();
            Get["/{id}"] = p => GetLabelById(p.id);
            Post["/"] = _ => InsertLabel();
            Put["/{id}"] = p => UpdateLabel(p.id);
            Delete["/{id}"] = p => DeleteLabel(p.id);
        }

        private List<Label> GetAllLabels()
        {
            var labelIds = GetCurrentUserAllowedLabels();

            // The allowed-id filter runs inside the query, so a label outside the user's allowed
            // set is never returned, even if it exists.
            return DB.Labels.AsLabelAggregate().Where(t => labelIds.Contains(t.LabelId)).ToList();
        }
        private object GetLabelById(string id)
        {
            var labelIds = GetCurrentUserAllowedLabels();

            var label = DB.Labels.AsLabelAggregate()
                .Where(t => labelIds.Contains(t.LabelId))
                .SingleOrDefault(l => l.LabelId == id);
            // A label that exists but is not allowed for the user also gives 404, the same as a
            // missing one.
            if (label == null)
                return HttpStatusCode.NotFound;

            return label;
        }
        private object DeleteLabel(string id)
        {
            if (!CheckUserPermission(Permission.Label_Delete))
                return HttpStatusCode.Unauthorized;

            var label = DB.Labels.SingleOrDefault(l => l.LabelId == id);
            if (label == null)
                return HttpStatusCode.NotFound;

            // Read before the label is removed and saved, so the list holds the documents that
            // carried the label at that time.
            var documentIds = DB.Documents
                .Where(d => d.DocumentLabels.Count(l => l.LabelId == label.LabelId) != 0)
                .Select(d => d.DocumentId)
                .ToList();

            DB.Labels.Remove(label);
            DB.SaveChanges();

            AddLogEntry(ActionType.Delete, ObjectType.Label, label);

            // Runs without being awaited, so the 204 is sent without waiting for the index
            // refresh, and its failures do not reach this request.
            Task.Run(() => AddUpdateSearchIndex(documentIds));

            return HttpStatusCode.NoContent;
        }
        private object InsertLabel()
        {
            if (!CheckUserPermission(Permission.Label_Add))
                return HttpStatusCode.Unauthorized;

            var label = this.BindAndValidate<Label>();

            if (!ModelValidationResult.IsValid)
                return HttpStatusCode.BadRequest;

            FixForeignKeyRelationship(label);

            DB.Labels.Add(label);

            try
            {
                DB.SaveChanges();

                AddLogEntry(ActionType.Add, ObjectType.Label, label);
            }
            catch (DbUpdateException)
            {
                // A failed insert counts as a duplicate only if a label with that id now exists;
                // any other failure is rethrown.
                if (LabelExists(label.LabelId))
                {
                    return HttpStatusCode.Conflict;
                }
                else
                {
                    throw;
                }
            }

            // Answers 202 with a Location made from the request URL plus label.ID, for example
            // ".../api/v1/labels" and ID 7 give ".../api/v1/labels/7".
            var response = new Response()
            {
                StatusCode = HttpStatusCode.Accepted
            }.WithHeader("Location", $"{Context.Request.Url}/{label.ID}");

            return response;
        }
        private object UpdateLabel(string id)
        {
            if (!CheckUserPermission(Permission.Label_Edit))
                return HttpStatusCode.Unauthorized;

            var label = this.BindAndValidate<Label>();

            // The id in the body must equal the id in the route.
            if (!ModelValidationResult.IsValid || id != label.LabelId)
                return HttpStatusCode.BadRequest;

            FixForeignKeyRelationship(label);

            var documentIds = DB.Documents
                .Where(d => d.DocumentLabels.Count(l => l.LabelId == label.LabelId) != 0)
                .Select(d => d.DocumentId)
                .ToList();

            // Marking the bound label Modified updates every column from the request body without
            // loading the stored row first.
            DB.Entry(label).State = EntityState.Modified;

            try
            {
                DB.SaveChanges();

                AddLogEntry(ActionType.Update, ObjectType.Label, label);

                Task.Run(() => AddUpdateSearchIndex(documentIds));
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure maps to 404 only when the label no longer exists;
                // otherwise it is rethrown.
                if (!LabelExists(id))
                {
                    return HttpStatusCode.NotFound;
                }
                else
                {
                    throw;
                }
            }

            return HttpStatusCode.NoContent;
        }

        /// <summary>
        /// Keeps only the group's key, so saving does not also add or attach the embedded group
        /// object. For example, a group with LabelGroupId "g1" leaves LabelGroupId "g1" and
        /// LabelGroup null.
        /// </summary>
        private static void FixForeignKeyRelationship(Label label)
        {
            if (label.LabelGroup != null)
            {
                label.LabelGroupId = label.LabelGroup.LabelGroupId;
                label.LabelGroup = null;
            }
        }

        private bool LabelExists(string id)
        {
            return DB.Labels.Count(e => e.LabelId == id) > 0;
        }
    }
}
