/*
 * Tests the catalogue messages Ae, Af and Ad over a live client connection. Rows are seeded into
 * catalogue_pages and catalogue_items through TestServer.Sql, and the ids that come back are used
 * to build the expected reply bodies. Most tests make their own rows and look for those entries
 * inside the reply rather than at fixed positions. The exception is Af, where the page is asked
 * for directly by id.
 */
using Xunit;
using static Torpeedo.Tests.TestServer;

namespace Torpeedo.Tests
{
    public class CatalogueTests
    {
        /// <summary>
        /// Inserts a page with fixed headline, teaser, text, more-details and extra-data strings,
        /// which the Af test expects back word for word. The id TestServer.Sql returns for the
        /// insert is used as the page id.
        /// </summary>
        private static int Page(string Name, int Parent, int Role, string Layout = "default_3x3")
        {
            return TestServer.Sql("INSERT INTO catalogue_pages (parentid, minrole, name, layout, headline, teaser, text, moredetails, extradata) VALUES (@p0, @p1, @p2, @p3, 'Head', 'Teaser', 'Text', 'More', 'Extra')",
                Parent, Role, Name, Layout);
        }

        /// <summary>
        /// Every item is a chair of type s with sprite 7; only the page and the two costs vary, so
        /// the buy test can trace credits and pixels.
        /// </summary>
        private static int Item(int Page, int Credits, int Pixels)
        {
            return TestServer.Sql("INSERT INTO catalogue_items (pageid, name, type, spriteid, cost_credits, cost_pixels) VALUES (@p0, 'chair', 's', 7, @p1, @p2)", Page, Credits, Pixels);
        }

        [Fact]
        public void Ae_ListsThePagesTheRoleMaySee()
        {
            // Ticks % 1000000 gives 0 to 999999, so the role falls between 1000 and 1000999. This
            // keeps these pages apart from pages made by other tests, and Role + 1 marks pages
            // this member may not see.
            int Role = 1000 + (int)(System.DateTime.Now.Ticks % 1000000);
            TestServer.Member(out string Name, Role: Role);
            string Top = TestServer.Unique("top"), Sub = TestServer.Unique("sub"), Hidden = TestServer.Unique("hidden"), Alone = TestServer.Unique("alone");
            int TopID = Page(Top, 0, Role);
            int SubID = Page(Sub, TopID, Role);
            // Hidden is inserted twice with the higher role, once under Top and once at the top
            // level, so the DoesNotContain check covers both levels.
            Page(Hidden, TopID, Role + 1);
            int AloneID = Page(Alone, 0, Role);
            Page(Hidden, 0, Role + 1);
            using (Client Client = new Client())
            {
                Client.Login(Name);
                string Body = Client.Ask("Ae", "", "A~");
                // Expected order is Top, then its child Sub, then Alone. Top carries -1 where the
                // other two carry their own ids, and Top's trailing value is 1 where Sub and Alone
                // end in 0.
                Assert.Contains(V(1) + V(1) + V(1) + V(-1) + Top + "\x02" + V(0) + V(1)
                    + V(1) + V(1) + V(1) + V(SubID) + Sub + "\x02" + V(0) + V(0)
                    + V(1) + V(1) + V(1) + V(AloneID) + Alone + "\x02" + V(0) + V(0), Body);
                Assert.DoesNotContain(Hidden, Body);
            }
        }

        [Fact]
        public void Af_SendsThePageByLayoutWithItsItems()
        {
            int Id3 = Page("p", 0, 1), IdPets = Page("p", 0, 1, "pets"), IdOther = Page("p", 0, 1, "frontpage");
            int Template = Item(Id3, 30, 10);
            using (Client Client = new Client())
            {
                // The layout decides the shape of the reply. default_3x3 gives 3, a K before the
                // text and the one item; pets gives 2 with PA, and frontpage gives 2 with I,
                // neither with items.
                Assert.Equal(V(Id3) + "default_3x3\x02" + V(3) + "Head\x02Teaser\x02KText\x02More\u0002Extra" + V(1)
                    + V(Template) + "chair\x02" + V(30) + V(10) + V(1) + "s\x02" + V(7) + "\x02" + V(1) + V(-1), Client.Ask("Af", V(Id3), "A\x7f"));
                Assert.Equal(V(IdPets) + "pets\x02" + V(2) + "Head\x02Teaser\x02PAText\x02More\u0002Extra" + V(0), Client.Ask("Af", V(IdPets), "A\x7f"));
                Assert.Equal(V(IdOther) + "frontpage\x02" + V(2) + "Head\x02Teaser\x02IText\x02More\u0002Extra" + V(0), Client.Ask("Af", V(IdOther), "A\x7f"));
                // A page id that matches no row gets no Af reply at all.
                Assert.Null(Client.Ask("Af", V(-1), "A\x7f"));
            }
        }

        [Fact]
        public void Ad_BuysWithEnoughMoneyAndRefusesWithout()
        {
            int ID = TestServer.Member(out string Name, 100, 50);
            int PageID = Page("p", 0, 1);
            int Cheap = Item(PageID, 30, 10), Dear = Item(PageID, 500, 0);
            using (Client Client = new Client())
            {
                Client.Login(Name);
                // Cheap costs 30 credits and 10 pixels against a member made with 100 credits and
                // 50 pixels. The replies then show credits falling to 70 while pixels go from 50
                // to 60.
                Client.Send("Ad", V(PageID) + V(Cheap) + Client.B64String(""));
                Client.Read("Fv");
                Assert.Equal(new[] { "AC", "@F70.0", "Fv" + V(60) }, Client.Messages().ToArray());
                Assert.Equal(70, TestServer.Value("SELECT credits FROM members WHERE id = @p0", ID));
                Assert.Equal(60, TestServer.Value("SELECT pixels FROM members WHERE id = @p0", ID));
                // The bought item must appear as exactly one furniture row of that template, owned
                // by the member, with roomid 0.
                Assert.Equal(1, TestServer.Value("SELECT COUNT(*) FROM furniture WHERE ownerid = @p0 AND templateid = @p1 AND roomid = 0", ID, Cheap));

                // Dear costs 500 credits against the 70 left, so the AD reply is empty and
                // credits, pixels and the furniture count stay as they were.
                Assert.Equal("", Client.Ask("Ad", V(PageID) + V(Dear) + Client.B64String(""), "AD"));
                Assert.Equal(70, TestServer.Value("SELECT credits FROM members WHERE id = @p0", ID));
                Assert.Equal(60, TestServer.Value("SELECT pixels FROM members WHERE id = @p0", ID));
                Assert.Equal(1, TestServer.Value("SELECT COUNT(*) FROM furniture WHERE ownerid = @p0", ID));
            }
        }
    }
}
