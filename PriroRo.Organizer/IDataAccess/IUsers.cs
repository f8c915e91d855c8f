/*
 * Permission flags plus a WCF contract that returns a user's flags, as a nullable value, for a
 * name and password.
 */
using System.ServiceModel;
using System;

namespace PriroRo.Organizer.IDataAccess
{
    [Flags]
    public enum Permissions
    {        
        /// <summary>
        /// Read is 0, meaning no flags set, so a bitwise test for Read always passes.
        /// </summary>
        Read = 0,
        Label_Add = 1,
        Label_Edit = 2,
        Label_Delete = 4,
        Document_Add = 8,
        Document_Edit = 16,
        Document_Delete = 32,
        Document_Export = 64,
        /// <summary>
        /// ORs all seven other flags: 1+2+4+8+16+32+64 = 127.
        /// </summary>
        Administrator = Label_Add | Label_Edit | Label_Delete | Document_Add | Document_Edit | Document_Delete | Document_Export
    }

    [ServiceContract(Namespace = "http://services.filing-suite.example/2011/01")]
    public interface IUsers
    {
        [OperationContract(Name = "GetPermissions")]
        Permissions? GetPermissions(string userName, string password);
    }
}
