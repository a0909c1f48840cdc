/*
 * Describes a library by its name and its library type.
 */
namespace Talnelio.Common.EcmDocuShareExporter
{
    public class LibraryTypeValue
    {
        public string LibraryName { get; set; }
        public LibraryType Type { get; set; }
    }
}
