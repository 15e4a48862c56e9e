using System;
using System.Collections.Generic;
using Torpeedo.Habbo_Hotel.Artificial_Intelligence.Pets;
using Torpeedo.Habbo_Hotel.Rooms;
using Torpeedo.Net.Messages;
using Torpeedo.Storage;

namespace Torpeedo.Habbo_Hotel.Artificial_Intelligence
{
    /// <summary>
    /// The pets in a room, as units of it, and the commands said to them.
    /// </summary>
    public class RoomIntelligence
    {
        /// <summary>
        /// The experience that a known command earns.
        /// </summary>
        private const int CommandExperience = 10;
        private RoomInstance Room;
        private List<Pet> Pets = new List<Pet>();

        /// <summary>
        /// Loads the pets already placed in the room.
        /// </summary>
        public RoomIntelligence(RoomInstance Room)
        {
            this.Room = Room;
            foreach (Pet Pet in PetsManager.readPets("roomid = @value", Room.RoomInfo.RoomID))
                addUnit(Pet);
        }

        /// <summary>
        /// Gives the pet a unit id and puts it in the room, in place of an earlier copy.
        /// </summary>
        private void addUnit(Pet Pet)
        {
            Pet.RoomPetID = Room.nextUnitID();
            lock (Pets)
            {
                Pets.RemoveAll(Other => Other.PetID == Pet.PetID);
                Pets.Add(Pet);
            }
        }

        internal List<Pet> getPets()
        {
            lock (Pets)
            {
                return new List<Pet>(Pets);
            }
        }

        /// <summary>
        /// Makes the pet a unit of the room at the tile. A pet Placed now is saved in the room and
        /// its unit is sent to the users in it.
        /// </summary>
        public void AddPet(int petID, int X, int Y, bool Placed)
        {
            Pet Pet = PetsManager.getPet(petID);
            Pet.X = X;
            Pet.Y = Y;
            addUnit(Pet);

            if (Placed)
            {
                using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
                {
                    dbClient.AddParamWithValue("@petid", petID);
                    dbClient.AddParamWithValue("@roomid", Room.RoomInfo.RoomID);
                    dbClient.AddParamWithValue("@x", X);
                    dbClient.AddParamWithValue("@y", Y);
                    dbClient.ExecuteQuery("UPDATE pets SET roomid = @roomid, x = @x, y = @y WHERE id = @petid");
                }
                serverMessage Message = new serverMessage("@\\");
                Message.appendWiredVL64(1);
                Message.Append(Room.petDetails(Pet));
                Room.RoomBroadcast(Message);
            }
        }

        /// <summary>
        /// The room's copy of the pet, null when it is not in the room.
        /// </summary>
        public Pet GetPet(int petID)
        {
            lock (Pets)
            {
                return Pets.Find(Pet => Pet.PetID == petID);
            }
        }

        public Pet GetPet(Pet Pet)
        {
            return GetPet(Pet.PetID);
        }

        /// <summary>
        /// Finds the room's pet of that name. A command that it knows at its level earns it
        /// experience, saved; reaching the level's end sets NewLevel and saves the next level.
        /// Gives the room's copy, or null when no pet of that name is in the room.
        /// </summary>
        public Pet HandleCommand(string petName, int roomID, string command, RoomUser User)
        {
            Pet Pet;
            lock (Pets)
            {
                Pet = Pets.Find(Other => Other.PetName.Equals(petName, StringComparison.OrdinalIgnoreCase));
            }
            if (Pet == null)
                return null;

            Pet.PetEarntExp = 0;
            Pet.NewLevel = false;
            if (PetsManager.loadCommands(Pet.PetLevel).Exists(Known => Known.Command.Equals(command, StringComparison.OrdinalIgnoreCase)))
            {
                Pet.PetEarntExp = CommandExperience;
                Pet.PetExperience += CommandExperience;
                Pet.NewLevel = Pet.PetExperience >= Pet.MaxPetExperience;

                using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
                {
                    dbClient.AddParamWithValue("@petid", Pet.PetID);
                    dbClient.AddParamWithValue("@experience", Pet.PetExperience);
                    dbClient.AddParamWithValue("@level", Pet.NewLevel ? Pet.PetLevel + 1 : Pet.PetLevel);
                    dbClient.ExecuteQuery("UPDATE pets SET experience = @experience, level = @level WHERE id = @petid");
                }
            }
            return Pet;
        }
    }
}
