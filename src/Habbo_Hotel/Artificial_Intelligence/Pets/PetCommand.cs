using System;

namespace Torpeedo.Habbo_Hotel.Artificial_Intelligence.Pets
{
    /// <summary>
    /// A command that pets know from a level on: its id and the word said in the room.
    /// </summary>
    public class PetCommand
    {
        public int CommandID;
        public string Command;
    }
}
