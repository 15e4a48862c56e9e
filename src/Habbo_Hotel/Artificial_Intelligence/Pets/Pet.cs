using System;
using System.Data;

namespace Torpeedo.Habbo_Hotel.Artificial_Intelligence.Pets
{
    /// <summary>
    /// A pet from the pets table. Experience counts up across levels; a level ends at
    /// ExperiencePerLevel times the level.
    /// </summary>
    public class Pet
    {
        public const int ExperiencePerLevel = 100;

        public int PetID;
        public int PetOwner;
        public string PetName;
        public int PetType;
        public string PetRace;
        public string PetColour;
        public int PetLevel;
        public int PetExperience;
        public int PetEnergy;
        public int MaxPetEnergy = 100;
        public int PetSatiety;
        public int MaxPetSatiety = 100;
        /// <summary>
        /// Days since the pet's birth date.
        /// </summary>
        public int PetAge;
        /// <summary>
        /// The experience that the last command earned, and whether it ended the pet's level.
        /// </summary>
        public int PetEarntExp;
        public bool NewLevel;

        /// <summary>
        /// In a room: the pet's unit id and place.
        /// </summary>
        public int RoomPetID;
        public int X;
        public int Y;

        public int MaxPetExperience
        {
            get
            {
                return PetLevel * ExperiencePerLevel;
            }
        }

        public static Pet Parse(DataRow dRow)
        {
            Pet Pet = new Pet();
            Pet.PetID = Convert.ToInt32(dRow["id"]);
            Pet.PetOwner = Convert.ToInt32(dRow["ownerid"]);
            Pet.PetName = dRow["name"].ToString();
            Pet.PetType = Convert.ToInt32(dRow["type"]);
            Pet.PetRace = dRow["race"].ToString();
            Pet.PetColour = dRow["colour"].ToString();
            Pet.PetLevel = Convert.ToInt32(dRow["level"]);
            Pet.PetExperience = Convert.ToInt32(dRow["experience"]);
            Pet.PetEnergy = Convert.ToInt32(dRow["energy"]);
            Pet.PetSatiety = Convert.ToInt32(dRow["satiety"]);
            Pet.PetAge = (DateTime.Today - Convert.ToDateTime(dRow["birthdate"])).Days;
            Pet.X = Convert.ToInt32(dRow["x"]);
            Pet.Y = Convert.ToInt32(dRow["y"]);
            return Pet;
        }
    }
}
