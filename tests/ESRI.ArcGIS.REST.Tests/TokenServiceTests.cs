using System;
using System.Security.Cryptography;
using System.Web;
using ESRI.ArcGIS.TokenService;
using Xunit;

namespace ESRI.ArcGIS.REST.Tests
{
    public class TokenServiceTests
    {
        private static readonly WebHost host = RestHost.Create();

        [Fact]
        public void AesEncryptorRoundTripsAndRefusesAnotherKey()
        {
            string cipher = AesEncryptor.Encrypt("user:123:?:ip.1.2.3.4", "key");
            Assert.Equal("user:123:?:ip.1.2.3.4", AesEncryptor.Decrypt(cipher, "key"));
            Assert.ThrowsAny<CryptographicException>(() => AesEncryptor.Decrypt(cipher, "other"));
        }

        private static string NewToken(string minutes)
        {
            return new Token("jo", "pw", null, minutes).ToString();
        }

        private static string ReadToken()
        {
            Token token = new Token(false);
            return token.UserName + " " + token.IsValid();
        }

        private static string Read(string token)
        {
            return host.Run(typeof(TokenServiceTests), "ReadToken", "services", "f=json&token=" + token);
        }

        [Fact]
        public void TokenIsValidUntilItExpires()
        {
            Assert.Equal("jo True", Read(host.Run(typeof(TokenServiceTests), "NewToken5", "services", "")));
            Assert.Equal("jo False", Read(host.Run(typeof(TokenServiceTests), "NewTokenExpired", "services", "")));
            Assert.Equal("? True", Read(""));
        }

        private static string NewToken5() { return NewToken("5"); }
        private static string NewTokenExpired() { return NewToken("-1"); }

        [Fact]
        public void TamperedTokenIsRefused()
        {
            char[] chars = host.Run(typeof(TokenServiceTests), "NewToken5", "services", "").ToCharArray();
            chars[10] = chars[10] == 'A' ? 'B' : 'A';
            Assert.Equal(" False", Read(new string(chars)));
        }
    }
}
