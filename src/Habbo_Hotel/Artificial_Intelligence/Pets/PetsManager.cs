using System;
using System.Collections.Generic;
using System.Data;
using Torpeedo.Storage;

namespace Torpeedo.Habbo_Hotel.Artificial_Intelligence.Pets
{
    /// <summary>
    /// Reads pets and pet commands from the database.
    /// </summary>
    public static class PetsManager
    {
        /// <summary>
        /// The user's pets that are not in a room.
        /// </summary>
        public static List<Pet> PetsList(int userID)
        {
            return readPets("ownerid = @value AND roomid = 0", userID);
        }

        /// <summary>
        /// The pet, null when there is none.
        /// </summary>
        public static Pet getPet(int petID)
        {
            List<Pet> Pets = readPets("id = @value", petID);
            return Pets.Count > 0 ? Pets[0] : null;
        }

        internal static List<Pet> readPets(string Condition, int Value)
        {
            List<Pet> Pets = new List<Pet>();
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@value", Value);
                foreach (DataRow dRow in dbClient.ReadDataSet("SELECT * FROM pets WHERE " + Condition + " ORDER BY id").Tables[0].Rows)
                    Pets.Add(Pet.Parse(dRow));
            }
            return Pets;
        }

        /// <summary>
        /// The commands that a pet knows at that level.
        /// </summary>
        public static List<PetCommand> loadCommands(int level)
        {
            List<PetCommand> Commands = new List<PetCommand>();
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@level", level);
                foreach (DataRow dRow in dbClient.ReadDataSet("SELECT * FROM pet_commands WHERE level <= @level ORDER BY id").Tables[0].Rows)
                {
                    PetCommand Command = new PetCommand();
                    Command.CommandID = Convert.ToInt32(dRow["id"]);
                    Command.Command = dRow["command"].ToString();
                    Commands.Add(Command);
                }
            }
            return Commands;
        }
    }
}
