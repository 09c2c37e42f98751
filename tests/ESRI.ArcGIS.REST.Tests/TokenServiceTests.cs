using ESRI.ArcGIS.TokenService;
using Xunit;

namespace ESRI.ArcGIS.REST.Tests
{
    public class TokenServiceTests
    {
        private static readonly WebHost host = RestHost.Create();

        /// <summary>
        /// Runs inside the web app.
        /// </summary>
        private static class InApp
        {
            private static string NewToken(string minutes)
            {
                return new Token("jo", "pw", null, minutes).ToString();
            }

            internal static string NewToken5() { return NewToken("5"); }

            internal static string NewTokenExpired() { return NewToken("-1"); }

            internal static string ReadToken()
            {
                Token token = new Token(false);
                return token.UserName + " " + token.IsValid();
            }
        }

        private static string Read(string token)
        {
            return host.Run(typeof(InApp), "ReadToken", "services", "f=json&token=" + token);
        }

        [Fact]
        public void TokenIsValidUntilItExpires()
        {
            Assert.Equal("jo True", Read(host.Run(typeof(InApp), "NewToken5", "services", "")));
            Assert.Equal("jo False", Read(host.Run(typeof(InApp), "NewTokenExpired", "services", "")));
            Assert.Equal("? True", Read(""));
        }

        [Fact]
        public void TamperedTokenIsRefused()
        {
            char[] chars = host.Run(typeof(InApp), "NewToken5", "services", "").ToCharArray();
            chars[10] = chars[10] == 'A' ? 'B' : 'A';
            Assert.Equal(" False", Read(new string(chars)));
        }
    }
}
