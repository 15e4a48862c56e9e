/*
 * Reads and writes player rows in the members table: it looks up ids by ticket or username, builds
 * a User from a row, writes a User's fields back, and turns a login ticket into a status code.
 * Each public method opens and disposes its own database client, so lookups built on other
 * lookups, such as GetUser by ticket and UserLogin, run several separate queries in turn.
 */
using System;
using Torpeedo.Habbo_Hotel.Sessions;
using Torpeedo.Habbo_Hotel.Users;
using Torpeedo.Storage;
using System.Data;
using System.Globalization;
using Torpeedo.Specialized;
using Torpeedo.Habbo_Hotel.Legacy;


namespace Torpeedo.Habbo_Hotel.Sessions
{
    /// <summary>
    /// Manages users. Can log in users and read and update their data.
    /// </summary>
    public class userManager
    {
        /// <summary>
        /// True when at least one members row carries the ticket; two or more matching rows also
        /// give true.
        /// </summary>
        public bool UserExists(string Ticket)
        {
            int i;
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@sso", Ticket);
                i = dbClient.ReadInt32("SELECT COUNT(*) FROM members WHERE ticket = @sso;");
            }

            if (i > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Id lookup by login ticket; GetUser(string) and UserLogin build on it.
        /// </summary>
        public int GetUserID(string Ticket)
        {
            int id;
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@sso", Ticket);
                id = dbClient.ReadInt32("SELECT id FROM members WHERE ticket = @sso;");
            }

            return id;
        }


        /// <summary>
        /// Same lookup as GetUserID but keyed on the username column; GetbyUsername resolves its
        /// User through it.
        /// </summary>
        public int GetUserIDbyUsername(string Username)
        {
            int id;
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@name", Username);
                id = dbClient.ReadInt32("SELECT id FROM members WHERE username = @name;");
            }

            return id;
        }


        /// <summary>
        /// Two round trips: the ticket is first turned into an id, then the full row is read by
        /// that id.
        /// </summary>
        public User GetUser(string Ticket)
        {
            int userID = GetUserID(Ticket);
            return GetUser(userID);
        }


        public User GetbyUsername(string Username)
        {
            int userid = GetUserIDbyUsername(Username);
            return GetUser(userid);
        }

        /// <summary>
        /// Copies one members row into a new User. Only the fields set below are filled; others
        /// such as Tickets, SSO and the club values keep their defaults.
        /// </summary>
        public User GetUser(int userID)
        {
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@userid", userID);
                // Rows[0] throws IndexOutOfRangeException when no row has this id; UserLogin calls
                // UserExists first, so it never reaches this with an unknown ticket.
                DataRow userRow = dbClient.ReadDataSet("SELECT * FROM members WHERE id = @userid;").Tables[0].Rows[0];

                User User = new User();
                User.userID = userID;
                User.Username = userRow["username"].ToString();
                User.Figure = userRow["figure"].ToString();
                User.Sex = userRow["sex"].ToString();
                User.Mission = userRow["mission"].ToString();
                User.Credits = int.Parse(userRow["credits"].ToString());
                User.Pixels = int.Parse(userRow["pixels"].ToString());
                User.Role = int.Parse(userRow["role"].ToString());
                // The en-GB culture makes a numeric stored date read day before month, so the
                // parse does not depend on the server's own culture.
                User.LastLogin = DateTime.Parse(Convert.ToString(userRow["lastlogin"]), new CultureInfo("en-GB"));
                User.userSearchID = 1;
                return User;
            }
        }


        /// <summary>
        /// Status codes: 0 for a known ticket whose user is not banned, 1 for an unknown ticket, 2
        /// for a banned user.
        /// </summary>
        public byte UserLogin(string Ticket)
        {
            if (UserExists(Ticket))
            {
                User User = GetUser(Ticket);
                // The ban check needs the numeric id, so the whole User row is loaded here just to
                // get it.
                if (ModerationDatabase.isBanned(User.userID))
                {
                    return 2;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Case-insensitive: "m" or "f" comes back upper-cased and anything else falls back to "M",
        /// so "f" becomes "F" and "x" becomes "M".
        /// </summary>
        private string verifyUserSex(string Sex)
        {
            string S = "";
            switch (Sex.ToUpper())
            {
                case "M":
                    S = Sex.ToUpper();
                    break;
                case "F":
                    S = Sex.ToUpper();
                    break;
                default:
                    S = "M";
                    break;
            }
            return S;
        }


        /// <summary>
        /// Writes every editable field of the User back to its row by userID. Sex is normalised
        /// through verifyUserSex and the mission is run through SpecialFilters.FilterChars first,
        /// so the stored values can differ from what the User object holds.
        /// </summary>
        public void UpdateUser(User User)
        {
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@userid", User.userID);
                dbClient.AddParamWithValue("@username", User.Username);
                dbClient.AddParamWithValue("@figure", User.Figure);
                dbClient.AddParamWithValue("@sex", verifyUserSex(User.Sex));
                dbClient.AddParamWithValue("@mission", SpecialFilters.FilterChars("2,9,10,13", User.Mission));
                dbClient.AddParamWithValue("@credits", User.Credits);
                dbClient.AddParamWithValue("@pixels", User.Pixels);
                dbClient.AddParamWithValue("@roleid", User.Role);
                dbClient.AddParamWithValue("@lastlogin", User.LastLogin);

                dbClient.ExecuteQuery("UPDATE members SET username = @username, figure = @figure, sex = @sex, mission = @mission, credits = @credits, pixels = @pixels, role = @roleid, lastlogin = @lastlogin WHERE id = @userid;");
            }
        }


        /// <summary>
        /// Same counting check as UserExists, on the username column.
        /// </summary>
        public bool UsernameExists(string Username)
        {
            int i;
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@username", Username);
                i = dbClient.ReadInt32("SELECT COUNT(*) FROM members WHERE username = @username;");
            }

            if (i > 0)
                return true;
            else
                return false;
        }

    }
}
