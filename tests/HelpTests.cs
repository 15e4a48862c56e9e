/*
 * Tests the help messages: the front view of questions, the category list, a single answer and a
 * word search. Each is checked against faqs or faq_categories rows the test inserts. Counts in the
 * expected replies are read from the tables, so rows left by other tests do not break the checks.
 */
using Xunit;
using static Torpeedo.Tests.TestServer;

namespace Torpeedo.Tests
{
    public class HelpTests
    {
        /// <summary>
        /// Every question is filed under category 1.
        /// </summary>
        private static int Faq(string Title, int Important = 0, string Content = "an answer")
        {
            return TestServer.Sql("INSERT INTO faqs (categoryid, important, title, content) VALUES (1, @p0, @p1, @p2)", Important, Title, Content);
        }

        [Fact]
        public void FrontView_SendsTheImportantQuestionsThenTheOthers()
        {
            string Important = TestServer.Unique("important"), Other = TestServer.Unique("other");
            int ImportantID = Faq(Important, 1), OtherID = Faq(Other);
            using (Client Client = new Client())
            {
                string Body = Client.Ask("F`", "", "HF");
                // The reply opens with the number of important questions. The new important entry
                // must be directly followed by the number of the other questions, which opens the
                // second list.
                Assert.StartsWith(V(TestServer.Value("SELECT COUNT(*) FROM faqs WHERE important = 1")), Body);
                Assert.Contains(V(ImportantID) + Important + "\x02" + V(TestServer.Value("SELECT COUNT(*) FROM faqs WHERE important = 0")), Body);
                Assert.EndsWith(V(OtherID) + Other + "\x02", Body);
            }
        }

        [Fact]
        public void Fa_SendsTheCategories()
        {
            string Name = TestServer.Unique("category");
            int ID = TestServer.Sql("INSERT INTO faq_categories (name) VALUES (@p0)", Name);
            using (Client Client = new Client())
            {
                string Body = Client.Ask("Fa", "", "HG");
                Assert.StartsWith(V(TestServer.Value("SELECT COUNT(*) FROM faq_categories")), Body);
                // The new category comes last and is followed by 0.
                Assert.EndsWith(V(ID) + Name + "\x02" + V(0), Body);
            }
        }

        [Fact]
        public void Fb_SendsTheAnswer()
        {
            int ID = Faq("q", 0, "the answer");
            using (Client Client = new Client())
            {
                Assert.Equal(V(ID) + "the answer", Client.Ask("Fb", V(ID), "HH"));
            }
        }

        [Fact]
        public void Fc_SendsTheMatchingQuestions()
        {
            string Word = TestServer.Unique("word");
            // A unique word inside the content must find exactly this question, while the same
            // word with an extra x must find none.
            int ID = Faq("q", 0, "about " + Word + " here");
            using (Client Client = new Client())
            {
                Assert.Equal(V(1) + V(ID) + "q\x02", Client.Ask("Fc", Client.B64String(Word), "HI"));
                Assert.Equal(V(0), Client.Ask("Fc", Client.B64String(Word + "x"), "HI"));
            }
        }
    }
}
