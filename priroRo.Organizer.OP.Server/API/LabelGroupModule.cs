/*
 * Serves label groups over HTTP under /api/v1/labelgroups, backed by the DB context from
 * BaseModule. Reads return only groups the current user may see through their allowed labels.
 * Writes first check a permission, then save and log the change. Update and delete also refresh
 * the search index in the background for documents that carry labels of the group.
 */
using priroRo.Organizer.OP.SQLiteDAL;
using Nancy;
using Nancy.ModelBinding;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace priroRo.Organizer.OP.Server.API
{
    public class LabelGroupModule : BaseModule
    {
        public LabelGroupModule() : base("/api/v1/labelgroups")
        {
            Get["/"] = _ => GetAllLabelGroups();
            Get["/{id}"] = p => GetLabelGroupById(p.id);
            Post["/"] = _ => InsertLabelGroup();
            Put["/{id}"] = p => UpdateLabelGroup(p.id);
            Delete["/{id}"] = p => DeleteLabelGroup(p.id);
        }

        private List<LabelGroup> GetAllLabelGroups()
        {
            var labelIds = GetCurrentUserAllowedLabels();

            // A group is visible if it has no labels, or if at least one of its labels is in the
            // allowed set. For example, a group with labels A and B is returned when the allowed
            // set is {B}.
            return DB.LabelGroups.Where(lg => lg.Labels.Count == 0 || lg.Labels.Any(l => labelIds.Contains(l.LabelId))).ToList();
        }

        private object GetLabelGroupById(string id)
        {
            var labelIds = GetCurrentUserAllowedLabels();

            var lg = DB.LabelGroups
                .Where(g => g.Labels.Count == 0 || g.Labels.Any(l => labelIds.Contains(l.LabelId)))
                .SingleOrDefault(l => l.LabelGroupId == id);
            // The cast gives both branches the type object, so a missing or hidden group yields
            // 404 and a found group is returned as the body.
            return lg == null ? (object)HttpStatusCode.NotFound : lg;
        }

        private object DeleteLabelGroup(string id)
        {
            if (!CheckUserPermission(Permission.Label_Delete))
                return HttpStatusCode.Unauthorized;

            var labelgroup = DB.LabelGroups.Find(id);
            if (labelgroup == null)
            {
                return HttpStatusCode.NotFound;
            }

            // This query runs, and ToList materializes it, before Remove, while documents still
            // reach this group through their labels. Afterwards those links would be gone.
            var documentIds = DB.Documents.Where(d => d.DocumentLabels.Count(l => l.Label.LabelGroupId == labelgroup.LabelGroupId) > 0).Select(d => d.DocumentId).ToList();
            DB.LabelGroups.Remove(labelgroup);
            DB.SaveChanges();
            AddLogEntry(ActionType.Delete, ObjectType.LabelGroup, labelgroup);
            // The re-index is not awaited, so the 204 is sent without waiting for it, and its
            // failures never reach the client.
            Task.Run(() => AddUpdateSearchIndex(documentIds));
            return HttpStatusCode.NoContent;
        }

        private object InsertLabelGroup()
        {
            if (!CheckUserPermission(Permission.Label_Add))
                return HttpStatusCode.Unauthorized;

            var labelgroup = this.BindAndValidate<LabelGroup>();
            if (!ModelValidationResult.IsValid)
            {
                return HttpStatusCode.BadRequest;
            }

            DB.LabelGroups.Add(labelgroup);
            try
            {
                DB.SaveChanges();
                AddLogEntry(ActionType.Add, ObjectType.LabelGroup, labelgroup);
            }
            catch (Microsoft.EntityFrameworkCore.DbUpdateException)
            {
                // A failed save becomes 409 only when a group with this id already exists. Any
                // other failure is rethrown.
                if (LabelGroupExists(labelgroup.LabelGroupId))
                {
                    return HttpStatusCode.Conflict;
                }
                else
                {
                    throw;
                }
            }
            var url = $"{Context.Request.Url}/{labelgroup.ID}";
            // Responds 202 with a Location header made of the request URL plus the group's ID.
            return new Response() { StatusCode = HttpStatusCode.Accepted }.WithHeader("Location", url);
        }

        private object UpdateLabelGroup(string id)
        {
            if (!CheckUserPermission(Permission.Label_Edit))
                return HttpStatusCode.Unauthorized;

            var labelGroup = this.BindAndValidate<LabelGroup>();
            // The id in the route must equal the LabelGroupId in the body, otherwise 400.
            if (!ModelValidationResult.IsValid || id != labelGroup.LabelGroupId)
            {
                return HttpStatusCode.BadRequest;
            }
            var documentIds = DB.Documents.Where(d => d.DocumentLabels.Count(l => l.Label.LabelGroupId == labelGroup.LabelGroupId) > 0).Select(d => d.DocumentId).ToList();
            // Marking the bound object Modified lets SaveChanges write all its columns without
            // loading the stored row first.
            DB.Entry(labelGroup).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
            try
            {
                DB.SaveChanges();
                AddLogEntry(ActionType.Update, ObjectType.LabelGroup, labelGroup);
                Task.Run(() => AddUpdateSearchIndex(documentIds));
            }
            catch (Microsoft.EntityFrameworkCore.DbUpdateConcurrencyException)
            {
                // A concurrency failure is reported as 404 when the row no longer exists, and
                // rethrown otherwise.
                if (!LabelGroupExists(id))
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

        private bool LabelGroupExists(string id)
        {
            return DB.LabelGroups.Count(e => e.LabelGroupId == id) > 0;
        }
    }
}
