/*
 * Defines four access roles, each a Role with a cumulative permission set: every higher role holds
 * all permissions of the roles below it plus one more. The fields stay null until InitializeRoles
 * runs, so callers must call it before reading any role or AllRoles, which is built last, once the
 * four roles exist.
 */
namespace Talnelio.Common.EcmDocuShareExporter
{
    using Talnelio.Common.EcmExporter;

    /// <summary>
    /// Roles for DocuShare
    /// </summary>
    internal static class DocuShareRoles
    {
        /// <summary>
        /// An array of all roles.
        /// </summary>
        internal static Role[] AllRoles;
        /// <summary>
        /// NoneRole through ManagerRole are assigned only in InitializeRoles, and calling it again
        /// replaces them with new instances.
        /// </summary>
        internal static Role NoneRole;
        internal static Role ReaderRole;
        internal static Role WriterRole;
        internal static Role ManagerRole;
        /// <summary>
        /// Initializes the roles.
        /// </summary>
        internal static void InitializeRoles()
        {
            NoneRole = new Role(
                "none",
                "None",
                "None",
                new Permission[] { 
                    DocuSharePermissions.PermissionNone 
                });

            ReaderRole = new Role(
                "reader",
                "Reader",
                "Reader permissions.",
                new Permission[]{
                    DocuSharePermissions.PermissionNone,
                    DocuSharePermissions.PermissionRead 
                }
                );

            WriterRole = new Role(
                "writer",
                "Writer",
                "Reader and Writer permissions.",
                new Permission[]{
                    DocuSharePermissions.PermissionNone,
                    DocuSharePermissions.PermissionRead,
                    DocuSharePermissions.PermissionWrite 
                }
                );

            ManagerRole = new Role(
                "manager",
                "Manager",
                "Reader, Writer and Manager permissions.",
                new Permission[]{
                    DocuSharePermissions.PermissionNone,
                    DocuSharePermissions.PermissionRead,
                    DocuSharePermissions.PermissionWrite,
                    DocuSharePermissions.PermissionManager 
                });

            // This must come after the four assignments so the array holds the new instances
            // rather than nulls, ordered from fewest to most permissions.
            AllRoles = new Role[] { NoneRole, ReaderRole, WriterRole, ManagerRole };
        }
    }
}
