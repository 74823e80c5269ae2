using Xunit;
namespace IXTERIX.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Script_parses() { var s = new IXTERIX.Scripting.Script(System.Xml.Linq.XElement.Parse("<script key='a'><languageset lang='ja'><prompt key='x.l.ja.f1'/></languageset></script>")); Assert.Equal("ja", s.GetLanguages()[0]); }
    }
}
