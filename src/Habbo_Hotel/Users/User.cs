/*
 * Holds one player's data in public fields and formats parts of it for client messages.
 */
using System;
using Torpeedo.Net.Messages;
using Torpeedo.Storage;

namespace Torpeedo.Habbo_Hotel.Users
{
    public class User
    {
        public int userID;
        public string Username;
        public string Figure;
        public string Sex;
        public string Mission;
        public int Credits;
        public int Pixels;
        public int Tickets;
        public int Role;
        public string SSO;
        public DateTime LastLogin;
        public DateTime ClubLastUpdate;
        public int ClubMonthsPassed;
        public int ClubMonthsRemaining;
        public int ClubDaysRemaining;
        public int userSearchID;
        public int HandPage;
        public bool BuyandWear;
        public bool inRoom;

        /// <summary>
        /// Joins username, figure, sex and mission with the character code 2 as separator, then
        /// adds two fixed fields, "H" and "HIPBK".
        /// </summary>
        public string buildUser()
        {
            return
                Username +
                Convert.ToChar(2) +
                Figure +
                Convert.ToChar(2) +
                Sex +
                Convert.ToChar(2) +
                Mission +
                Convert.ToChar(2) +
                "H" +
                Convert.ToChar(2) +
                "HIPBK";
        }

        //Credits and Pixels Stuff
        public string GetCredits()
        {
            // Credits as text with a fixed ".0" suffix, so 150 becomes "150.0".
            return this.Credits + ".0";
        }

        /// <summary>
        /// Plain getters; unlike GetCredits they return the raw numbers.
        /// </summary>
        public int GetPixels()
        {
            return Pixels;
        }

        public int GetTickets()
        {
            return Tickets;
        }
    }
}
