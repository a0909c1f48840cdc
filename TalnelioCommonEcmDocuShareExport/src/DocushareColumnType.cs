/*
 * Maps the two names Modified and Created to their database column names through a public, mutable
 * static dictionary.
 */
using System.Collections.Generic;

namespace Talnelio.Common.EcmDocuShareExporter
{
    public static class DocushareColumnType
    {
        public static Dictionary<string, string> coulmnReplacement = new Dictionary<string, string>() 
        { 
            { "Modified", "Object_modified_date" }, 
            { "Created", "Object_create_date" } 
        };
    }
}
