/*
 * Combinable role bits; All, 15, combines the four flags 1, 2, 4 and 8.
 */
namespace TalroVia.Service.Entity
{
    using System;

    [Flags]
    public enum UserRole
    {
        AsCreator = 1,
        All = 15,
        DoSB = 4,
        FromSb = 2,
        ToSb = 8
    }
}
