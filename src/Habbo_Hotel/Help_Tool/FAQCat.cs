/*
 * Builds one help desk category from a database row, taking its id and name columns. A DBNull name
 * becomes an empty string.
 */
using System;
using System.Data;

namespace Torpeedo.Habbo_Hotel.Help_Tool
{
    /// <summary>
    /// A category of help desk questions.
    /// </summary>
    public class FAQCat
    {
        public int CatID;
        public string CatName;

        public static FAQCat Parse(DataRow dRow)
        {
            FAQCat Cat = new FAQCat();
            Cat.CatID = Convert.ToInt32(dRow["id"]);
            Cat.CatName = dRow["name"].ToString();
            return Cat;
        }
    }
}
