/*
 * Checks how URL builds its query string from added parameters.
 */
using ElreTro;
using Xunit;

namespace ElreTro.Tests
{
    public class UrlTests
    {
        [Fact]
        public void AddParameterStartsTheQueryThenJoinsAndEncodesValues()
        {
            URL url = new URL("http://127.0.0.1/clientInterface");
            url.AddParameter("command", "getForms");
            url.AddParameter("deviceOSType", "a b&c");
            // The first parameter opens the query with '?' and later ones join with '&'. A space
            // becomes '+' and '&' becomes %26.
            Assert.Equal("http://127.0.0.1/clientInterface?command=getForms&deviceOSType=a+b%26c", url.ToString());
        }
    }
}
