/*
 * Permission kinds the data layer reports; Users.GetPermissions reads one of these from the
 * service's reply.
 */
namespace PriroRo.Organizer.IDataAccess
{
    public enum Permissions
    {
        /// <summary>
        /// Values run from 0 in declaration order, so reordering members changes each name's
        /// number.
        /// </summary>
        Admin,
        Search,
        Query,
        SelectLabels,
        AddLabels,
        DeleteLabels,
        ManageLabels,
        ManageLabelGroups,
        ManageUsers,
        Create,
        Copy,
        Purge,
        ReassignLabels,
        ManageSavedAndCompiledQueries,
        SaveAndRecallDocListItems,
        SearchQueryReports,
        EmailDocuments,
        PrintDocuments,
        OpenDocuments,
        AppendDocuments,
        City,
        Department,
        FinanceID,
        Person,
        Unit,
        EDFUser,
        SuperUser,
        Supervisor,
        PriroRoSupport
    }
}
