using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MELDARIA.LicenseAuth;
using Xunit;

namespace Presentation.Tests
{
    // Licence files are made here; none of them passes (the key that signs real licences is not here).
    public class LicenseTests
    {
        // Error paths log through LoggingHelper, whose log folder comes from GetEntryAssembly(); the
        // test runner has none (NullReferenceException), so its own switch turns file logging off.
        static LicenseTests()
        {
            typeof(MELDARIA.WPFHelper.LoggingHelper).GetField("m_bWriteLog", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        }

        static string Write(string xml)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, xml);
            return path;
        }

        static Result Auth(string path)
        {
            return new GalteDor().Authenticate(path, "1.0", new Dictionary<string, string>());
        }

        [Fact]
        public void Missing_file_is_NotFound()
        {
            Assert.Equal(Result.NotFound, Auth(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml")));
        }

        [Fact]
        public void Malformed_or_unsigned_or_wrongly_signed_is_Invalid()
        {
            Assert.Equal(Result.Invalid, Auth(Write("<license><info><app_version>1.0</info>")));
            Assert.Equal(Result.Invalid, Auth(Write("<license><info><app_version>1.0</app_version></info></license>")));

            // Signed with a key of our own: the text matches what GalteDor rebuilds, the key does not.
            byte[] sig;
            using (var rsa = new RSACryptoServiceProvider(1024))
                sig = rsa.SignData(Encoding.UTF8.GetBytes("<app_version>1.0</app_version>"), "SHA256");
            Assert.Equal(Result.Invalid, Auth(Write("<license><info><app_version>1.0</app_version></info><signature>" + System.Convert.ToBase64String(sig) + "</signature></license>")));
            Assert.Equal(Result.Invalid, Auth(Write("<license><info><app_version>1.0</app_version></info><signature>not base64</signature></license>")));
        }

        [Fact]
        public void ParseInputXML_returns_info_elements_and_signature()
        {
            var list = GalteDor.ParseInputXML(Write(
                "<license><product>x</product><info><productname crypt=\"on\">AIM</productname><app_version>2.0</app_version></info><signature>c2ln</signature></license>"));
            Assert.Equal(new[] { "productname", "app_version", "signature" }, list.ConvertAll(i => i.Name));
            Assert.Equal(new[] { "AIM", "2.0", "c2ln" }, list.ConvertAll(i => i.Value));
            Assert.True(GalteDor.IsOptionOn("crypt", list[0].Option));
            // Attributes end with their element: the next element has none.
            Assert.Null(list[1].Option);
        }
    }
}
