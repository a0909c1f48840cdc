/*
 * What the export host asks of a plug-in's options and of the parser that reads them.
 */
namespace Talnelio.Common.EcmExporter
{
    public interface ICustomOptions
    {
        string GetPasswordFreeCustomOptions();
        object GetPasswordEncryptedCustomOptions();
        object GetPasswordDecryptedCustomOptions();
    }

    public interface ICustomOptionsParser
    {
        object GetCustomOptions(System.Xml.XmlNode node);
    }
}
