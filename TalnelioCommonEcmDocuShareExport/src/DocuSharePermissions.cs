/*
 * Builds the four access levels, none, reader, writer and manager, as shared static Permission
 * objects and lists them in AllPermissions. All fields stay null until InitializePermissions runs,
 * and another call replaces every instance.
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmDocuShareExporter
{
	internal static class DocuSharePermissions
	{
		internal static Permission[] AllPermissions;

		internal static Permission PermissionManager;

		internal static Permission PermissionNone;

		internal static Permission PermissionRead;

		internal static Permission PermissionWrite;

		internal static void InitializePermissions()
		{
			// The last arguments are 0, 1, 2 and 4, each a distinct single bit, so reader and
			// writer ORed together give 3 without touching manager's bit.
			DocuSharePermissions.PermissionNone = new Permission("none", "None", "No permissions", (ulong)0);
			DocuSharePermissions.PermissionRead = new Permission("reader", "Reader", "Reader allows the user or group to read the contents of the object and view its associated properties and permissions.", (ulong)1);
			DocuSharePermissions.PermissionWrite = new Permission("writer", "Writer", "Writer allows the user or group to edit the object's properties and add new objects, including new versions of documents.", (ulong)2);
			DocuSharePermissions.PermissionManager = new Permission("manager", "Manager", "Manager allows the user or group to delete the object, and change the object's access permissions and owner.", (ulong)4);
			DocuSharePermissions.AllPermissions = new Permission[] { DocuSharePermissions.PermissionNone, DocuSharePermissions.PermissionRead, DocuSharePermissions.PermissionWrite, DocuSharePermissions.PermissionManager };
		}
	}
}
