/*
 * Checks that ThreadIDManager writes a thread tag into an HTML body and reads it back, and that a
 * second tag replaces the first.
 */
using TelroVo.Core.DocumentHelper.Mail;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests
{
    public class ThreadIDManagerTests
    {
        [Fact]
        public void A_new_tag_is_written_into_the_body_and_read_back()
        {
            // A null threadID makes SetThreadID create a tag and return it through the ref.
            string threadID = null;
            var body = ThreadIDManager.SetThreadID(ref threadID, "<p>Hello</p>");

            Assert.False(string.IsNullOrEmpty(threadID));
            Assert.Equal(threadID, ThreadIDManager.GetThreadID(body));
        }

        [Fact]
        public void A_given_tag_replaces_the_last_tag_of_the_body()
        {
            string first = null;
            var body = ThreadIDManager.SetThreadID(ref first, "<p>Hello</p>");
            var second = ThreadIDManager.CreateThreadID();

            var replaced = ThreadIDManager.SetThreadID(ref second, body);

            Assert.Equal(second, ThreadIDManager.GetThreadID(replaced));
            // The earlier tag must be gone from the body, not just follow the new one.
            Assert.DoesNotContain(first, replaced);
        }
    }
}
