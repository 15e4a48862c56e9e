/*
 * Builds one help desk question from a database row. Parse copies the id, title and content
 * columns, and throws when the id cannot be converted to an integer.
 */
using System;
using System.Data;

namespace Torpeedo.Habbo_Hotel.Help_Tool
{
    /// <summary>
    /// A help desk question with its answer.
    /// </summary>
    public class FAQ
    {
        public int FaqID;
        public string FaqTitle;
        public string FaqContent;

        public static FAQ Parse(DataRow dRow)
        {
            FAQ FAQ = new FAQ();
            FAQ.FaqID = Convert.ToInt32(dRow["id"]);
            FAQ.FaqTitle = dRow["title"].ToString();
            FAQ.FaqContent = dRow["content"].ToString();
            return FAQ;
        }
    }
}
