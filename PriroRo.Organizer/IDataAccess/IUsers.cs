using System.ServiceModel;
using System;

namespace PriroRo.Organizer.IDataAccess
{
    /// <summary>
    /// Leading zeros do not mean octal in C#, so 000016 is decimal 16 and every value is a distinct
    /// bit.
    /// </summary>
    [Flags]
    public enum Permissions
    {        
        /// <summary>
        /// Read is zero, so every value has this flag, and HasFlag(Read) is always true.
        /// </summary>
        Read = 000000,
        Label_Add = 000001,
        Label_Edit = 000002,
        Label_Delete = 000004,
        Document_Add = 000008,
        Document_Edit = 000016,
        Document_Delete = 000032,
        Document_Export = 000064,
        Administrator = Label_Add | Label_Edit | Label_Delete | Document_Add | Document_Edit | Document_Delete | Document_Export
    }

    [ServiceContract(Namespace = "http://services.filing-suite.example/2011/01")]
    public interface IUsers
    {
        /// <summary>
        /// Nullable, so a failed sign-in can return null as distinct from Read.
        /// </summary>
        [OperationContract(Name = "GetPermissions")]
        Permissions? GetPermissions(string userName, string password);
    }
}
