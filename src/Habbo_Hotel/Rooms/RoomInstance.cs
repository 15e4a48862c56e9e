using System;
using System.Collections.Generic;
using System.Text;
using Encoding = Torpeedo.Net.Encoding;
using System.Threading;
using Torpeedo.Habbo_Hotel.Artificial_Intelligence;
using Torpeedo.Habbo_Hotel.Artificial_Intelligence.Pets;
using Torpeedo.Habbo_Hotel.Users;
using Torpeedo.Net;
using Torpeedo.Net.Messages;

namespace Torpeedo.Habbo_Hotel.Rooms
{
    /// <summary>
    /// A loaded room: its units (the users and pets in it), its furniture and its cycle, which
    /// moves walking units a step and tells the room of the units that must update.
    /// </summary>
    public class RoomInstance
    {
        private const int cycleInterval = 500;
        public RoomInfo RoomInfo;
        public RoomInteractor Interactor;
        public RoomIntelligence Intelligence;
        private List<RoomUser> Users = new List<RoomUser>();
        private int unitCounter = 0;
        private Timer Cycle;

        public RoomInstance(RoomInfo RoomInfo)
        {
            this.RoomInfo = RoomInfo;
            this.Interactor = new RoomInteractor(this);
            this.Intelligence = new RoomIntelligence(this);
            this.Cycle = new Timer(runCycle, null, cycleInterval, cycleInterval);
        }

        /// <summary>
        /// The next unit id; users and pets share the count.
        /// </summary>
        internal int nextUnitID()
        {
            return Interlocked.Increment(ref unitCounter);
        }

        /// <summary>
        /// Puts the user at the door, in place of an earlier entry of the same user, and sends the
        /// new unit to the users already in the room.
        /// </summary>
        public void addUser(User User, int connectionID)
        {
            RoomUser roomUser = new RoomUser();
            roomUser.User = User;
            roomUser.connectionID = connectionID;
            roomUser.RoomUserID = nextUnitID();
            roomUser.X = RoomInfo.DoorX;
            roomUser.Y = RoomInfo.DoorY;
            roomUser.HasRights = new roleManager().HasRight(RoomInfo.RoomID, User.userID);
            roomUser.HasAdmin = RoomInfo.RoomOwner == User.Username;

            lock (Users)
            {
                Users.RemoveAll(Unit => Unit.User.userID == User.userID);
            }
            serverMessage Message = new serverMessage("@\\");
            Message.appendWiredVL64(1);
            Message.Append(userDetails(roomUser));
            RoomBroadcast(Message);
            lock (Users)
            {
                Users.Add(roomUser);
            }
        }

        public RoomUser GetUser(User User)
        {
            lock (Users)
            {
                return Users.Find(Unit => Unit.User.userID == User.userID);
            }
        }

        /// <summary>
        /// The users in the room whose connection is open.
        /// </summary>
        internal int countUsers()
        {
            lock (Users)
            {
                return Users.FindAll(Unit => gameConnectionManager.getConnection(Unit.connectionID) != null).Count;
            }
        }

        /// <summary>
        /// The number of units, then each user's and each pet's details.
        /// </summary>
        public string getDynamicUnits()
        {
            StringBuilder Units = new StringBuilder();
            int Count = 0;
            lock (Users)
            {
                foreach (RoomUser Unit in Users)
                {
                    Units.Append(userDetails(Unit));
                    Count++;
                }
            }
            foreach (Pet Pet in Intelligence.getPets())
            {
                Units.Append(petDetails(Pet));
                Count++;
            }
            return Encoding.encodeVL64(Count) + Units.ToString();
        }

        /// <summary>
        /// The details of the user's unit.
        /// </summary>
        public string getDetails(User User)
        {
            return userDetails(GetUser(User));
        }

        internal string petDetails(Pet Pet)
        {
            return unitDetails(Pet.PetID, Pet.PetName, Pet.PetType + " " + Pet.PetRace + " " + Pet.PetColour, "",
                Pet.RoomPetID, Pet.X, Pet.Y, 2);
        }

        private string userDetails(RoomUser Unit)
        {
            return unitDetails(Unit.User.userID, Unit.User.Username, Unit.User.Figure, Unit.User.Mission,
                Unit.RoomUserID, Unit.X, Unit.Y, 1) + Unit.User.Sex + Convert.ToChar(2);
        }

        /// <summary>
        /// A unit: its owner's id, name, figure and motto, then its unit id, place, turn and type
        /// (1 a user, 2 a pet).
        /// </summary>
        private string unitDetails(int ID, string Name, string Figure, string Motto, int UnitID, int X, int Y, int Type)
        {
            return Encoding.encodeVL64(ID) + Name + Convert.ToChar(2) + Figure + Convert.ToChar(2) + Motto + Convert.ToChar(2) +
                Encoding.encodeVL64(UnitID) + Encoding.encodeVL64(X) + Encoding.encodeVL64(Y) + Interactor.heightAt(X, Y) +
                Convert.ToChar(2) + Encoding.encodeVL64(0) + Encoding.encodeVL64(Type);
        }

        /// <summary>
        /// The statuses of every unit in the room.
        /// </summary>
        public string buildDynamicStatuses()
        {
            return buildStatuses(false);
        }

        /// <summary>
        /// One line a unit: "id x,y,z,turn,turn/", then each status as "name data/", then char 13.
        /// With onlyUpdated, only users whose MustUpdate is set, and the flag is cleared.
        /// </summary>
        private string buildStatuses(bool onlyUpdated)
        {
            StringBuilder Statuses = new StringBuilder();
            lock (Users)
            {
                foreach (RoomUser Unit in Users)
                {
                    if (onlyUpdated && !Unit.MustUpdate)
                        continue;
                    Unit.MustUpdate = false;
                    Statuses.Append(positionStatus(Unit.RoomUserID, Unit.X, Unit.Y, Unit.Rotation));
                    foreach (RoomUser.RoomUserStatus Status in Unit.SpecialStates.Values)
                        Statuses.Append(Status.Name + (Status.Data != "" ? " " + Status.Data : "") + "/");
                    Statuses.Append(Convert.ToChar(13));
                }
            }
            if (!onlyUpdated)
            {
                foreach (Pet Pet in Intelligence.getPets())
                    Statuses.Append(positionStatus(Pet.RoomPetID, Pet.X, Pet.Y, 0) + Convert.ToChar(13));
            }
            return Statuses.ToString();
        }

        private string positionStatus(int UnitID, int X, int Y, int Rotation)
        {
            return UnitID + " " + X + "," + Y + "," + Interactor.heightAt(X, Y) + "," + Rotation + "," + Rotation + "/";
        }

        /// <summary>
        /// Sends the message to every user in the room whose connection is open.
        /// </summary>
        public void RoomBroadcast(serverMessage Message)
        {
            List<RoomUser> Receivers;
            lock (Users)
            {
                Receivers = new List<RoomUser>(Users);
            }
            foreach (RoomUser Unit in Receivers)
            {
                gameConnection Connection = gameConnectionManager.getConnection(Unit.connectionID);
                if (Connection != null)
                    Connection.sendMessage(Message);
            }
        }

        public bool HasUniqueStatus(User User, string Status)
        {
            RoomUser Unit = GetUser(User);
            return Unit != null && Unit.SpecialStates.ContainsKey(Status);
        }

        public void RemoveUniqueStatuses(RoomUser Unit, string Status)
        {
            if (Unit.SpecialStates.Remove(Status))
                Unit.MustUpdate = true;
        }

        /// <summary>
        /// One tick: users whose connection has ended leave; each walking user ends the step it
        /// took, then stands on its goal or takes the next step; then the statuses of the users
        /// that must update go to the room.
        /// </summary>
        private void runCycle(object State)
        {
            try
            {
                lock (Users)
                {
                    Users.RemoveAll(Unit => gameConnectionManager.getConnection(Unit.connectionID) == null);
                    foreach (RoomUser Unit in Users)
                    {
                        if (Unit.GoalX == -1)
                            continue;
                        if (Unit.SpecialStates.Remove("mv"))
                        {
                            Unit.X = Unit.NextX;
                            Unit.Y = Unit.NextY;
                        }
                        if (!(Unit.X == Unit.GoalX && Unit.Y == Unit.GoalY) && Interactor.nextStep(Unit))
                        {
                            Unit.SpecialStates["mv"] = new RoomUser.RoomUserStatus("mv", false, Unit.NextX + "," + Unit.NextY + "," +
                                Interactor.heightAt(Unit.NextX, Unit.NextY), 0);
                        }
                        else
                        {
                            Unit.GoalX = -1;
                        }
                        Unit.MustUpdate = true;
                    }
                }

                string Statuses = buildStatuses(true);
                if (Statuses != "")
                {
                    serverMessage Message = new serverMessage("@b");
                    Message.Append(Statuses);
                    RoomBroadcast(Message);
                }
            }
            catch (Exception e)
            {
                Environment.GetLog().writeError("Room " + RoomInfo.RoomID + " cycle: " + e.Message);
            }
        }
    }
}
