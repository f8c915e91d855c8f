/*
 * Flag enums for permissions, object types and actions; each nonzero member is one bit, so values
 * combine with OR.
 */
using System;

namespace priroRo.Organizer.OP.DAL
{
    [Flags]
    public enum Permission
    {
        /// <summary>
        /// Zero sets no bit, so HasFlag(Read) is always true.
        /// </summary>
        Read            = 0,
        Label_Add       = 1,
        Label_Edit      = 1 << 1,
        Label_Delete    = 1 << 2,
        Document_Add    = 1 << 3,
        Document_Edit   = 1 << 4,
        Document_Delete = 1 << 5,
    }

    [Flags]
    public enum ObjectType : byte
    {
        LabelGroup  = 1,
        Label       = 1 << 1,
        Document    = 1 << 2,
    }
    [Flags]
    public enum ActionType : byte
    {
        Add     = 1,
        Delete  = 1 << 1,
        Update  = 1 << 2,
        Open    = 1 << 3,
    }

}
