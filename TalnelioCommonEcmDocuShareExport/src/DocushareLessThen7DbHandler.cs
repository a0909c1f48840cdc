/*
 * Builds SQL queries for a handle and reads the stored file details of a document or one of its
 * versions from the repository database. GetDocRepo first checks the RepoDetail cache. On a miss,
 * it turns the handle into a handle id and picks a query. A handle with a "/version" suffix uses
 * the versioned template. A plain handle uses its preferred version if one is found, or the
 * non-versioned template if not. The query runs on a new connection, and the selected columns of
 * the first row are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.EcmExporter;
using System.Data.Common;
using Talnelio.Common.DbHandler;

namespace Talnelio.Common.EcmDocuShareExporter
{
    public class DocushareLessThen7DbHandler : DocushareDBhandler
    {

        /// <summary>
        /// The first Format puts the link-type values 8 and 16 in place and turns each doubled
        /// brace into a single one. The result is a second template: {0} is the schema prefix, {1}
        /// the handle id and {2} the version number. The right join keeps version rows that have no
        /// matching CE_table row, so the content columns can come back null.
        /// </summary>
        protected override String DocRepoForVersionDoc
        {
            get
            {
                return String.Format(@"select  c.originalName, c.content_size, c.contentRepoHandle, version_id, version_number, handle_id from {{0}}CE_table c right join (select version_id, prefVerLink.destination_id as prefer_version_id, version_number, handle_id, prefVerLink.destination_index as ce_key1  from {{0}}Link_table prefVerLink inner join (select versLink.destination_id as version_id, ob.Version_version_number as version_number, versLink.source_id as handle_id from {{0}}Link_table versLink inner join {{0}}DSObject_table ob on versLink.destination_id = ob.handle_id and versLink.linkType = {0} and versLink.source_id = {{1}} and ob.Version_version_number = {{2}}) versionLinkTable on  prefVerLink.source_id = versionLinkTable.version_id and prefVerLink.linkType = {1}) preferVersionTable on c.ce_key = ce_key1",
                    8, 16);
            }
        }

        public DocushareLessThen7DbHandler(CustomOptions customOptions, string logName) : base(customOptions, logName)
        { 
        }

        #region [ GetAllPropertyForAttachments ]
        public override void SetDocRepoForListOfAttachment(List<string> handleIds)
        {
            // An empty list runs no query. Otherwise all ids are joined with commas into one
            // query, so ["12","34"] becomes "12,34".
            if (handleIds.Count > 0)
            {
                var query = String.Format(DocRepoForNonVersionDoc, SchemaString, String.Join(",", handleIds.ToArray()));
                SetDocRepoBasedOnQuery(query);
            }
        }
        #endregion

        #region [ GetAllPropertyForAnyHandle ]
        public override Dictionary<string, object> GetDocRepo(string handle)
        {
            Dictionary<String, Object> docRepoDetail;
            // Entries already in RepoDetail are returned without any database access.
            if (!RepoDetail.TryGetValue(handle, out docRepoDetail))
            {
                var propertyList = new List<string>() { 
                    DocushareGlobalPropeties.content_size.ToString(),
                    DocushareGlobalPropeties.originalName.ToString(),
                    DocushareGlobalPropeties.contentRepoHandle.ToString(),
                    DocushareGlobalPropeties.version_number.ToString(),
                    DocushareGlobalPropeties.handle_id.ToString()
                };

                var query = "";
                if (handle.Contains('/'))
                {
                    // For a handle such as "X/3", the text after the slash is parsed as version 3.
                    // NumberStyles.None accepts digits only, so a sign or whitespace throws here,
                    // before the try block that logs errors.
                    var versionNumber = Int64.Parse(handle.Split('/')[1], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture);
                    var handleId = GetHandleIdFromHandle(handle.Split('/')[0]);
                    query = String.Format(DocRepoForVersionDoc, SchemaString, handleId, versionNumber);
                }
                else
                {
                    var handleId = GetHandleIdFromHandle(handle);
                    var preferredVersionId = "";
                    //Incase Preferred version handle is not found.
                    if (GetPreferredVersionId(handleId, out preferredVersionId) == null)
                        query = String.Format(DocRepoForNonVersionDoc, SchemaString, handleId);
                    else
                    {
                        // The out value is the preferred version's number, which fills the {2}
                        // version-number slot of the versioned template.
                        query = string.Format(DocRepoForVersionDoc, SchemaString, handleId, preferredVersionId);
                    }
                }
                try
                {

                    using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                    {
                        connection.Open();
                        using (var cmd = connection.CreateCommand())
                        {
                            cmd.CommandText = query;

                            using (var dataReader = cmd.ExecuteReader())
                            {
                                // Only the first row is read; any further rows are ignored.
                                while (dataReader.Read())
                                {
                                    return ReadDataReaderPropValue(dataReader, propertyList);
                                }
                            }
                        }
                    }
                    // This is reached only when the query returns no rows. It is then logged at
                    // ERROR level and rethrown.
                    throw new DataCorruptException("Repo detail not available on DB. Confirm on front end browser. Handle: " + handle + ". Sql: " + query);
                }
                catch(DataCorruptException)
                {
                    Log.WriteLine(LogLevel.Error, this, "Repo Detail not available for item. Handle:" + handle + " Sql: " + query, new object[0]);
                    throw;
                }
                catch (Exception exc)
                {
                    // Any other failure, such as a connection or SQL error, is logged at FATAL
                    // level with the query text and then rethrown.
                    Log.WriteLine(LogLevel.FATAL, this, "Failed running query. GetDocRepo(). Query: {0}", new object[] { query, exc });
                    throw;
                }
            }
            return docRepoDetail;
        }
        #endregion
    }
}
