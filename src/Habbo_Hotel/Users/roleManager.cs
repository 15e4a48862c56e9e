/*
 * Answers permission questions from two tables: torpeedo_roles for rights tied to role levels, and
 * room_rights for rights a user holds in a given room.
 */
using System;
using System.Collections.Generic;
using Torpeedo.Storage;
using System.Data;
using System.Text;
using Torpeedo.Habbo_Hotel.Users;

namespace Torpeedo.Habbo_Hotel.Users
{
    public class roleManager
    {
        /// <summary>
        /// Role rights are cumulative: a right counts if it is attached to the given role or any
        /// lower role number, so with roleID 3, rights listed for roles 1, 2 and 3 all match.
        /// </summary>
        public bool HasRight(int roleID, int userID, string Right)
        {
            int i;
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@roleid", roleID);
                dbClient.AddParamWithValue("@fuseright", Right);
                dbClient.AddParamWithValue("@userid", userID);

                i = dbClient.ReadInt32("SELECT COUNT(*) FROM torpeedo_roles WHERE role <= @roleid AND fuse = @fuseright");

            }

            if (i > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Room overload: true when room_rights has at least one row pairing this user with this
        /// room.
        /// </summary>
        public bool HasRight(int roomID, int userID)
        {
            int i;
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@userid", userID);
                dbClient.AddParamWithValue("@roomid", roomID);

                i = dbClient.ReadInt32("SELECT COUNT(*) FROM room_rights WHERE userid = @userid AND roomid = @roomid");

            }

            if (i > 0)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Lists the fuse names of every torpeedo_roles row at or below roleID, in database order;
        /// a right listed for several roles appears once per row.
        /// </summary>
        public List<string> GetRights(int roleID, int userID)
        {
            List<string> Rights = new List<string>();

            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@roleid", roleID);
                DataTable roleSet = dbClient.ReadDataSet("SELECT fuse FROM torpeedo_roles WHERE role <= @roleid").Tables[0];
                foreach (DataRow RoleRow in roleSet.Rows)
                {

                    Rights.Add(RoleRow["fuse"].ToString());
                }
            }

            return Rights;
        }


        /// <summary>
        /// Each right is followed by the character code 2, so rights "a" and "b" give "a", code 2,
        /// "b", code 2, and an empty list gives an empty string.
        /// </summary>
        public string GenerateRightsList(int roleID, int userID)
        {
            List<string> Rights = GetRights(roleID, userID);
            StringBuilder RightsList = new StringBuilder();
            foreach (string Right in Rights)
            {
                RightsList.Append(Right);
                RightsList.Append(Convert.ToChar(2));
            }

            return RightsList.ToString();
        }
    }
}
