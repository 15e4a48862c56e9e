using System;
using System.Collections.Generic;
using System.Data;
using Torpeedo.Habbo_Hotel.Sessions;
using Torpeedo.Habbo_Hotel.Users;
using Torpeedo.Storage;

namespace Torpeedo.Habbo_Hotel.Catalogue
{
    /// <summary>
    /// Reads the catalogue pages and items, and sells items. Load and getItems(int) fill the
    /// lists that the other getters then read.
    /// </summary>
    public class CatalogueManager
    {
        private List<CataloguePage> Pages = new List<CataloguePage>();
        private List<CatalogueItem> Items = new List<CatalogueItem>();

        /// <summary>
        /// Loads the pages whose minimum role is at most the given role.
        /// </summary>
        public void Load(int role)
        {
            Pages = new List<CataloguePage>();
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@role", role);
                DataTable dTable = dbClient.ReadDataSet("SELECT * FROM catalogue_pages WHERE minrole <= @role ORDER BY id").Tables[0];
                foreach (DataRow dRow in dTable.Rows)
                {
                    Pages.Add(CataloguePage.Parse(dRow));
                }
            }
        }

        /// <summary>
        /// The loaded top pages (ParentID 0).
        /// </summary>
        public List<CataloguePage> getCategories()
        {
            List<CataloguePage> Categories = new List<CataloguePage>();
            foreach (CataloguePage Page in Pages)
            {
                if (Page.ParentID == 0)
                    Categories.Add(Page);
            }
            return Categories;
        }

        /// <summary>
        /// The loaded pages whose parent is a loaded top page. Pages under a page that was not
        /// loaded, or under a page that is not a top page, are left out.
        /// </summary>
        public List<CataloguePage> getPages()
        {
            List<CataloguePage> Categories = getCategories();
            List<CataloguePage> SubPages = new List<CataloguePage>();
            foreach (CataloguePage Page in Pages)
            {
                if (Page.ParentID != 0 && Categories.Exists(Category => Category.ID == Page.ParentID))
                    SubPages.Add(Page);
            }
            return SubPages;
        }

        /// <summary>
        /// Whether loaded pages that the user's role may see stand under the page.
        /// </summary>
        public bool isCategory(CataloguePage Category, User User)
        {
            return getPagesCount(Category, User) > 0;
        }

        /// <summary>
        /// How many loaded pages that the user's role may see stand under the page. When the
        /// pages were loaded for the user's role, these are the pages of getPages() under it.
        /// </summary>
        public int getPagesCount(CataloguePage Category, User User)
        {
            int Count = 0;
            foreach (CataloguePage Page in Pages)
            {
                if (Page.ParentID == Category.ID && Page.MinRole <= User.Role)
                    Count++;
            }
            return Count;
        }

        public CataloguePage getPage(int pageID)
        {
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@pageid", pageID);
                // Rows[0] throws IndexOutOfRangeException when no page has this ID.
                DataRow dRow = dbClient.ReadDataSet("SELECT * FROM catalogue_pages WHERE id = @pageid").Tables[0].Rows[0];
                return CataloguePage.Parse(dRow);
            }
        }

        /// <summary>
        /// Loads the items of the page; getItems() then returns them.
        /// </summary>
        public void getItems(int pageID)
        {
            Items = new List<CatalogueItem>();
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@pageid", pageID);
                DataTable dTable = dbClient.ReadDataSet("SELECT * FROM catalogue_items WHERE pageid = @pageid ORDER BY templateid").Tables[0];
                foreach (DataRow dRow in dTable.Rows)
                {
                    Items.Add(CatalogueItem.Parse(dRow));
                }
            }
        }

        public List<CatalogueItem> getItems()
        {
            return Items;
        }

        /// <summary>
        /// Sells the item whose template ID is itemID. When the user has its credits and pixels,
        /// a new furniture item of that template is put into the user's hand (room 0), the price
        /// is taken and the user saved, and true is returned. Otherwise, and when there is no such
        /// item, nothing changes and false is returned. There are no gifts: isGift, giftMessage,
        /// giftWrapped and giftWrapping are not used, nor are buyAndWear and connectionID.
        /// </summary>
        public bool BuyItem(bool isGift, int itemID, string extraData, bool buyAndWear, string giftMessage, ref User User, bool giftWrapped, ref int giftWrapping, int connectionID)
        {
            DataRow dRow = getRowForTemplateID(itemID);
            if (dRow == null)
                return false;

            CatalogueItem Item = CatalogueItem.Parse(dRow);
            if (User.Credits < Item.Cost_Credits || User.Pixels < Item.Cost_Pixels)
                return false;

            // The item is added before the price is taken, so a failed insert takes nothing.
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@templateid", Item.TemplateID);
                dbClient.AddParamWithValue("@ownerid", User.userID);
                dbClient.AddParamWithValue("@extradata", extraData);
                dbClient.ExecuteQuery("INSERT INTO furniture (templateid, ownerid, roomid, extradata) VALUES (@templateid, @ownerid, 0, @extradata)");
            }

            User.Credits -= Item.Cost_Credits;
            User.Pixels -= Item.Cost_Pixels;
            new userManager().UpdateUser(User);
            return true;
        }

        /// <summary>
        /// The template ID of a furniture item, 0 when there is no such item. fromHand and
        /// toRoom are not used.
        /// </summary>
        public int getTemplateFromID(int furniID, bool fromHand, bool toRoom)
        {
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@furniid", furniID);
                return dbClient.ReadInt32("SELECT templateid FROM furniture WHERE id = @furniid");
            }
        }

        /// <summary>
        /// The catalogue_items row of the template, null when there is none.
        /// </summary>
        public DataRow getRowForTemplateID(int templateID)
        {
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@templateid", templateID);
                DataTable dTable = dbClient.ReadDataSet("SELECT * FROM catalogue_items WHERE templateid = @templateid").Tables[0];
                if (dTable.Rows.Count == 0)
                    return null;
                return dTable.Rows[0];
            }
        }
    }
}
