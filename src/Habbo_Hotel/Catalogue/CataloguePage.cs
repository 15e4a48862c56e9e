using System;
using System.Data;

namespace Torpeedo.Habbo_Hotel.Catalogue
{
    /// <summary>
    /// A catalogue page. A page with ParentID 0 is a top page; the others stand under the top
    /// page of that ID. Only members of MinRole or above may see it.
    /// </summary>
    public class CataloguePage
    {
        public int ID;
        public int ParentID;
        public int MinRole;
        public string Name;
        public int Visible;
        public int IconColor;
        public int IconImage;
        public int ComingSoon;
        public string Layout;
        public string Headline;
        public string Teaser;
        public string Text;
        public string MoreDetails;
        public string ExtraData;

        public static CataloguePage Parse(DataRow dRow)
        {
            CataloguePage Page = new CataloguePage();
            Page.ID = Convert.ToInt32(dRow["id"]);
            Page.ParentID = Convert.ToInt32(dRow["parentid"]);
            Page.MinRole = Convert.ToInt32(dRow["minrole"]);
            Page.Name = dRow["name"].ToString();
            Page.Visible = Convert.ToInt32(dRow["visible"]);
            Page.IconColor = Convert.ToInt32(dRow["iconcolor"]);
            Page.IconImage = Convert.ToInt32(dRow["iconimage"]);
            Page.ComingSoon = Convert.ToInt32(dRow["comingsoon"]);
            Page.Layout = dRow["layout"].ToString();
            Page.Headline = dRow["headline"].ToString();
            Page.Teaser = dRow["teaser"].ToString();
            Page.Text = dRow["text"].ToString();
            Page.MoreDetails = dRow["moredetails"].ToString();
            Page.ExtraData = dRow["extradata"].ToString();
            return Page;
        }
    }
}
