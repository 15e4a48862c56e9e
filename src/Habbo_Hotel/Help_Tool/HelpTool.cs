using System;
using System.Collections.Generic;
using System.Data;
using Torpeedo.Storage;

namespace Torpeedo.Habbo_Hotel.Help_Tool
{
    /// <summary>
    /// Reads the help desk's questions (faqs) and their categories (faq_categories). InitFAQs
    /// and InitFAQCats fill the lists that the matching getters then return.
    /// </summary>
    public class HelpTool
    {
        private List<FAQ> ImportantFAQs = new List<FAQ>();
        private List<FAQ> FAQs = new List<FAQ>();
        private List<FAQCat> FAQCats = new List<FAQCat>();

        /// <summary>
        /// Loads the questions: those marked important for getImportantFAQs(), the others for
        /// getFAQs().
        /// </summary>
        public void InitFAQs()
        {
            ImportantFAQs = new List<FAQ>();
            FAQs = new List<FAQ>();
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                DataTable dTable = dbClient.ReadDataSet("SELECT * FROM faqs ORDER BY id").Tables[0];
                foreach (DataRow dRow in dTable.Rows)
                {
                    if (Convert.ToInt32(dRow["important"]) == 1)
                        ImportantFAQs.Add(FAQ.Parse(dRow));
                    else
                        FAQs.Add(FAQ.Parse(dRow));
                }
            }
        }

        public List<FAQ> getImportantFAQs()
        {
            return ImportantFAQs;
        }

        public List<FAQ> getFAQs()
        {
            return FAQs;
        }

        public void InitFAQCats()
        {
            FAQCats = new List<FAQCat>();
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                DataTable dTable = dbClient.ReadDataSet("SELECT * FROM faq_categories ORDER BY id").Tables[0];
                foreach (DataRow dRow in dTable.Rows)
                {
                    FAQCats.Add(FAQCat.Parse(dRow));
                }
            }
        }

        public List<FAQCat> getFAQCats()
        {
            return FAQCats;
        }

        public FAQ getFAQ(int faqID)
        {
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@faqid", faqID);
                // Rows[0] throws IndexOutOfRangeException when no question has this ID.
                DataRow dRow = dbClient.ReadDataSet("SELECT * FROM faqs WHERE id = @faqid").Tables[0].Rows[0];
                return FAQ.Parse(dRow);
            }
        }

        /// <summary>
        /// The questions whose title or answer contains the text. % and _ in the text match as
        /// LIKE wildcards.
        /// </summary>
        public List<FAQ> getFAQsBySearch(string search)
        {
            List<FAQ> Results = new List<FAQ>();
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@search", search);
                DataTable dTable = dbClient.ReadDataSet("SELECT * FROM faqs WHERE title LIKE CONCAT('%', @search, '%') OR content LIKE CONCAT('%', @search, '%') ORDER BY id").Tables[0];
                foreach (DataRow dRow in dTable.Rows)
                {
                    Results.Add(FAQ.Parse(dRow));
                }
            }
            return Results;
        }
    }
}
