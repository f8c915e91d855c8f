/*
 * Bit-flag enumerations: action and object kinds each fit in one byte, and permissions form an int
 * mask whose rights are combined with bitwise OR.
 */
using System;

namespace priroRo.Organizer.OP.SQLiteDAL
{
    [Flags]
    public enum ActionType : byte
    {
        Add = 1,
        Delete = 2,
        Update = 4,
        Open = 8
    }

    [Flags]
    public enum ObjectType : byte
    {
        LabelGroup = 1,
        Label = 2,
        Document =4
    }

    [Flags]
    public enum Permission
    {
        /// <summary>
        /// Read is zero, so it marks a user with no extra rights; HasFlag(Read) returns true for
        /// every value.
        /// </summary>
        Read = 0,
        Label_Add = 1,
        Label_Edit = 2,
        Label_Delete = 4, 
        Document_Add = 8,
        Document_Edit = 16,
        Document_Delete = 32,
        Document_Export = 64,
        Document_External_Open = 128,
        /// <summary>
        /// OR-ing all eight rights, 1 through 128, gives 255.
        /// </summary>
        AllPermissions = Label_Add | Label_Edit | Label_Delete | Document_Add | Document_Edit | Document_Delete | Document_Export | Document_External_Open
    }
}
