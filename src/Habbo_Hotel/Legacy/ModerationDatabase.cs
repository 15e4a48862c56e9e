/*
 * Answers ban questions for one user from the bans table. Each call opens its own database client.
 */
using System;
using Torpeedo.Storage;

namespace Torpeedo.Habbo_Hotel.Legacy
{
    /// <summary>
    /// Reads the bans table: one row a banned user, with the reason.
    /// </summary>
    public static class ModerationDatabase
    {
        public static bool isBanned(int userID)
        {
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@userid", userID);
                // Rows are counted, so a user with several ban rows is simply banned.
                return dbClient.ReadInt32("SELECT COUNT(*) FROM bans WHERE userid = @userid") > 0;
            }
        }

        public static string getBanMessage(int userID)
        {
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@userid", userID);
                System.Data.DataTable dTable = dbClient.ReadDataSet("SELECT reason FROM bans WHERE userid = @userid").Tables[0];
                // With several rows, the reason of the first row returned is given. A user with no
                // ban gets an empty string.
                return dTable.Rows.Count > 0 ? dTable.Rows[0]["reason"].ToString() : "";
            }
        }
    }
}
