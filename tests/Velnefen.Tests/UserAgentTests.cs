/*
 * Checks that random user agents are non-empty and never mobile over 20 draws, and that with
 * FixedAgent set an index picks a fixed agent: -1 a Windows one, 1 a Firefox one, and 1000 the
 * string test.
 */
using System.Linq;
using Velnefen.Net;
using Xunit;

namespace Velnefen.Tests
{
    [Collection("UserAgent")]
    public class UserAgentTests
    {
        [Fact]
        public void RandomNeverGivesAMobileAgentAndFixedAgentGivesTheIndexed()
        {
            string[] mobile = { "iPhone", "Android", "Windows Phone", "Mobile" };
            for (int i = 0; i < 20; i++)
            {
                string ua = UserAgent.Random();
                Assert.False(string.IsNullOrEmpty(ua));
                Assert.DoesNotContain(mobile, m => ua.Contains(m));
            }

            // FixedAgent is static, so finally resets it for the other tests.
            UserAgent.FixedAgent = true;
            try
            {
                Assert.StartsWith("Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit", UserAgent.Random(-1));
                Assert.Contains("Firefox", UserAgent.Random(1));
                Assert.Equal("test", UserAgent.Random(1000));
            }
            finally
            {
                UserAgent.FixedAgent = false;
            }
        }
    }
}
