/*
 * Checks the options object built from an XML element: typed parsing of attributes and child
 * elements, defaults for whatever the element leaves out, password handling when the options are
 * written back out or round-tripped through encryption, and the connection string chosen by
 * authentication type. A second class checks the recurrence-rule text built from a start date, a
 * pattern code and an instance count. Every input is built inline, so neither class needs the
 * sample database or a running server.
 */
using System.Xml;
using Talnelio.Common.DbHandler;
using Talnelio.Common.EcmDocuShareExporter;
using Xunit;

namespace Talnelio.Tests
{
    public class CustomOptionsTests
    {
        /// <summary>
        /// Loads the string into a fresh document and returns its root element, which is the shape
        /// the parser takes; malformed XML throws from LoadXml and fails the test before the parser
        /// runs.
        /// </summary>
        private static XmlNode Node(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Fact]
        public void ParsedOptionsReachTheDbProviderAndSerializeBackWithoutPasswords()
        {
            // The input mixes attributes and child elements on purpose, so one parse shows both
            // are read: provider, authentication and port come from attributes, server and both
            // passwords from children, and the two booleans arrive once as the word true and once
            // as the digit 1.
            var options = (CustomOptions)new CustomOptionsParser().GetCustomOptions(Node(
                "<CustomOptions DBProvider='Oracle' DBAuthenticationType='SQL' Port='5432'>" +
                "<DBServerInstance>localhost</DBServerInstance><DBPassword>secret</DBPassword><Password>pw</Password>" +
                "<ExportParentNameProperty>true</ExportParentNameProperty><ExportCalendars>1</ExportCalendars></CustomOptions>"));
            Assert.Equal(DbProviders.Oracle, options.DBProvider);
            Assert.Equal(AuthenticationType.SQL, options.DBAuthenticationType);
            Assert.Equal(5432, options.Port);
            Assert.True(options.AddParentFolderNameProperty);
            Assert.True(options.ExportCalendars);
            // These three options are absent from the XML, so the asserts pin their defaults: wiki
            // pages not saved as aspx, 512 for the folder-count setting, and duplication for
            // folders that sit in several locations.
            Assert.False(options.ExportWikiPageAsAspx);
            Assert.Equal(512, options.RepoFolderCountArchitecture);
            Assert.Equal(DuplicateOption.Duplicate, options.DuplicateFoldersInLocations);

            // The password-free form is text, so the check looks for the secret value itself,
            // while the server element shows that the non-password options still appear in it.
            string passwordFree = options.GetPasswordFreeCustomOptions();
            Assert.DoesNotContain("secret", passwordFree);
            Assert.Contains("<DBServerInstance>localhost</DBServerInstance>", passwordFree);
            // Encryption returns an options object whose database password differs from the plain
            // value; decrypting that object must restore both password fields, the database one
            // and the login one.
            var encrypted = (CustomOptions)options.GetPasswordEncryptedCustomOptions();
            Assert.NotEqual("secret", encrypted.DBPassword);
            var decrypted = (CustomOptions)encrypted.GetPasswordDecryptedCustomOptions();
            Assert.Equal("secret", decrypted.DBPassword);
            Assert.Equal("pw", decrypted.Password);
        }

        [Fact]
        public void MissingDbProviderKeepsItsDefaultAndAnUnknownOneFailsTheParse()
        {
            // Leaving DBProvider out keeps the default provider instead of failing, whereas a
            // provider name that matches no known value makes the parser throw ArgumentException
            // rather than fall back to the default.
            Assert.Equal(DbProviders.MicrosoftSqlServer, ((CustomOptions)new CustomOptionsParser().GetCustomOptions(Node("<CustomOptions DBAuthenticationType='SQL'/>"))).DBProvider);
            Assert.Throws<System.ArgumentException>(() => new CustomOptionsParser().GetCustomOptions(Node("<CustomOptions DBProvider='Access'/>")));
        }

        [Fact]
        public void ConnectionStringUsesSqlLoginOnlyForSqlAuthentication()
        {
            // No authentication type is set, so the first string shows the default: integrated
            // security, with the user name and password left out entirely even though they are
            // set.
            var options = new CustomOptions { DBServerInstance = "srv", DBDatabaseName = "db", DBUsername = "u", DBPassword = "p" };
            Assert.Equal(DbProviders.MicrosoftSqlServer, options.DBProvider);
            Assert.Equal("Data Source=srv;Initial Catalog=db;Integrated Security=SSPI;", options.ConnectionString());
            // Switching to SQL authentication turns integrated security off and appends the user
            // ID and then the password after the catalog.
            options.DBAuthenticationType = AuthenticationType.SQL;
            Assert.Equal("Data Source=srv;Initial Catalog=db;Integrated Security=False;User ID=u;Password=p;", options.ConnectionString());
        }
    }

    /// <summary>
    /// Pins three cases of the rule text: pattern code 0 yields an empty string, code 3 yields a
    /// weekly rule whose week starts on Sunday with the count written out, and a count of 0 leaves
    /// the repeat-count element out.
    /// </summary>
    public class RecurrenceUtilTests
    {
        [Fact]
        public void RuleNamesThePatternAndCount()
        {
            Assert.Equal(string.Empty, RecurrenceUtil.GetRecurrenceStr(new System.DateTime(2026, 3, 4), 0, 5));
            string weekly = RecurrenceUtil.GetRecurrenceStr(new System.DateTime(2026, 3, 4), 3, 5);
            Assert.Contains("<firstDayOfWeek>su</firstDayOfWeek>", weekly);
            Assert.Contains("<weekly", weekly);
            Assert.Contains("<repeatInstances>5</repeatInstances>", weekly);
            // With code 1 and a count of 0 the output has no repeatInstances element, so a zero
            // count is left out of the rule rather than written as zero.
            Assert.DoesNotContain("repeatInstances", RecurrenceUtil.GetRecurrenceStr(new System.DateTime(2026, 3, 4), 1, 0));
        }
    }
}
