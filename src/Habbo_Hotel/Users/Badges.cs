/*
 * Keeps a user's badges across three tables: members_badges_active holds badges placed in slots,
 * members_badges holds the rest of the user's own badges, and roles_badges grants badges by role.
 * UpdateBadge moves a badge into the active table and out of members_badges, while
 * UpdateLeftBadges moves active rows whose slot is 0 back to members_badges. ResetBadges sets
 * every active slot to 0, so running it before UpdateBadge and UpdateLeftBadges leaves only the
 * re-slotted badges active. Each helper opens its own database client.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Torpeedo.Core;

namespace Torpeedo.Habbo_Hotel.Users
{
    public class Badges
    {
        /// <summary>
        /// Builds the full list in three passes: active badges with their stored slot, then role
        /// badges that are not already active with slot 0, then inventory badges with slot 0.
        /// Skipping active role badges keeps a role badge from showing twice; inventory rows are
        /// not checked against the active table.
        /// </summary>
        public static List<Badge> GetBadges(User User, int roleID)
        {
            List<Badge> Badges = new List<Badge>();
            using (Storage.DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {

                System.Data.DataTable dTable;
                dbClient.AddParamWithValue("@roleid", roleID);
                dbClient.AddParamWithValue("@userid", User.userID);

                dTable = dbClient.ReadDataSet("SELECT * FROM members_badges_active WHERE userid = @userid;").Tables[0];
                foreach (System.Data.DataRow dRow in dTable.Rows)
                {
                    Badge Badge = Badge.Parse(dRow);
                    Badge.BadgeSlot = int.Parse(dRow["slotid"].ToString());
                    if (Badge != null)
                        Badges.Add(Badge);
                }

                // HasBadgeActivated opens a separate client for each role badge row, so this loop
                // costs one extra query per row.
                dTable = dbClient.ReadDataSet("SELECT * FROM roles_badges WHERE roleid = @roleid;").Tables[0];
                foreach (System.Data.DataRow dRow in dTable.Rows)
                {
                    if (!HasBadgeActivated(User, dRow["badgeid"].ToString()))
                    {
                        Badge Badge = Badge.Parse(dRow);
                        Badge.BadgeSlot = 0;
                        if (Badge != null)
                            Badges.Add(Badge);
                    }
                }

                dTable = dbClient.ReadDataSet("SELECT * FROM members_badges WHERE userid = @userid;").Tables[0];
                foreach (System.Data.DataRow dRow in dTable.Rows)
                {
                    Badge Badge = Badge.Parse(dRow);
                    Badge.BadgeSlot = 0;
                    if (Badge != null)
                        Badges.Add(Badge);
                }
            }
            return Badges;
        }


        /// <summary>
        /// The first pass of GetBadges on its own: the badges in the active table, each with its
        /// stored slot number.
        /// </summary>
        public static List<Badge> GetActiveBadges(User User)
        {
            List<Badge> Badges = new List<Badge>();

            using (Storage.DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {

                System.Data.DataTable dTable;
                dbClient.AddParamWithValue("@userid", User.userID);

                dTable = dbClient.ReadDataSet("SELECT * FROM members_badges_active WHERE userid = @userid;").Tables[0];
                foreach (System.Data.DataRow dRow in dTable.Rows)
                {
                    Badge Badge = Badge.Parse(dRow);
                    Badge.BadgeSlot = int.Parse(dRow["slotid"].ToString());
                    if (Badge != null)
                        Badges.Add(Badge);
                }
            }
            return Badges;
        }


        /// <summary>
        /// Leaves the rows in the active table but with slot 0, which UpdateLeftBadges later treats
        /// as not worn.
        /// </summary>
        public static void ResetBadges(User User)
        {
            using (Storage.DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {

                dbClient.AddParamWithValue("@userid", User.userID);

                dbClient.ExecuteQuery("UPDATE members_badges_active SET slotid = '0' WHERE userid = @userid");
            }
        }


        /// <summary>
        /// Puts a badge into a slot, updating the slot if the badge already has an active row and
        /// inserting one otherwise. A badge granted by the user's role is left alone in
        /// members_badges; any other badge is deleted there so it is held in only one table.
        /// </summary>
        public static void UpdateBadge(User User, string Badge, int slotID)
        {
            using (Storage.DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@badge", Badge);
                dbClient.AddParamWithValue("@userid", User.userID);
                dbClient.AddParamWithValue("@slotid", slotID);

                if (HasBadgeActivated(User, Badge))
                {
                    dbClient.ExecuteQuery("UPDATE members_badges_active SET slotid = @slotid WHERE badgeid = @badge AND userid = @userid;");
                }
                else
                {
                    dbClient.ExecuteQuery("INSERT INTO members_badges_active (userid,badgeid,slotid) VALUES (@userid,@badge,@slotid)");
                }
                if (!isRoleBadge(User, Badge))
                {
                    dbClient.ExecuteQuery("DELETE FROM members_badges WHERE userid = @userid AND badgeid = @badge");
                }
            }
        }


        /// <summary>
        /// True when the user has any active row for this badge, whatever its slot, including 0.
        /// </summary>
        public static bool HasBadgeActivated(User User, string Badge)
        {
            int i;

            using (Storage.DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@userid", User.userID);
                dbClient.AddParamWithValue("@badgeid", Badge);
                i = dbClient.ReadInt32("SELECT COUNT(*) FROM members_badges_active WHERE userid = @userid AND badgeid = @badgeid");
            }

            return (i > 0);
        }


        /// <summary>
        /// For each active row with slot 0, copies the badge back into members_badges unless it is
        /// one of the user's role badges, then deletes the active row. Role badges need no
        /// inventory row because GetBadges lists them from roles_badges.
        /// </summary>
        public static void UpdateLeftBadges(User User)
        {
            using (Storage.DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@userid", User.userID);
                System.Data.DataTable dTable = dbClient.ReadDataSet("SELECT * FROM members_badges_active WHERE userid = @userid AND slotid = '0'").Tables[0];
                foreach (System.Data.DataRow dRow in dTable.Rows)
                {                
                    dbClient.AddParamWithValue("@badgeid", dRow["badgeid"]);
                    if (!isRoleBadge(User, dRow["badgeid"].ToString()))
                    {
                        dbClient.ExecuteQuery("INSERT INTO members_badges (userid,badgeid) VALUES (@userid,@badgeid)");
                    }
                    dbClient.ExecuteQuery("DELETE FROM members_badges_active WHERE badgeid = @badgeid AND userid = @userid AND slotid = '0'");
                }
            }
        }

        /// <summary>
        /// Checks the badge against the user's current Role only, so a badge granted to a different
        /// role number does not count here.
        /// </summary>
        public static bool isRoleBadge(User User, string Badge)
        {
            int i;

            using (Storage.DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@roleid", User.Role);
                dbClient.AddParamWithValue("@badgeid", Badge);
                i = dbClient.ReadInt32("SELECT COUNT(*) FROM roles_badges WHERE roleid = @roleid AND badgeid = @badgeid");
            }

            return (i > 0);
        }
    }
}
