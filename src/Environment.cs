using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Torpeedo.Core;
using Torpeedo.Net;
using Torpeedo.Storage;

namespace Torpeedo
{
    /// <summary>
    /// The program's start, and the one log and database object that every part of it uses.
    /// </summary>
    public static class Environment
    {
        private static Logging Log = new Logging();
        private static Database Database;

        /// <summary>
        /// Reads the settings file (the first argument, or settings.ini), makes the database object and
        /// starts the game connection listener, then keeps running until the process is stopped.
        /// </summary>
        public static int Main(string[] args)
        {
            string settingsPath = args.Length > 0 ? args[0] : "settings.ini";
            Dictionary<string, string> Settings = new Dictionary<string, string>();
            foreach (string Line in File.ReadAllLines(settingsPath))
            {
                int Split = Line.IndexOf('=');
                if (Split > 0 && !Line.StartsWith("#"))
                    Settings[Line.Substring(0, Split).Trim()] = Line.Substring(Split + 1).Trim();
            }

            Database = new Database(Settings["db.host"], int.Parse(Settings["db.port"]), Settings["db.username"],
                Settings["db.password"], Settings["db.name"]);

            if (!gameConnectionManager.Listen(int.Parse(Settings["game.port"]), int.Parse(Settings["game.maxconnections"]),
                int.Parse(Settings["game.backlog"])))
            {
                Log.writeError("The game connection listener could not be started.");
                return 1;
            }

            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public static Database GetDatabase()
        {
            return Database;
        }

        public static Logging GetLog()
        {
            return Log;
        }
    }
}
