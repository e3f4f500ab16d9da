using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
    /// <summary>
    /// The start: sets the data folder and the server address, builds the scenes and loads "Preload",
    /// as the engine would, then runs the frame loop between the commands it reads.
    /// Options: --data DIR (or env AAC_DATA_DIR), --device DIR (or env AAC_DEVICE_DIR), --server URL (or env AAC_SERVER),
    /// --push DIR (or env AAC_PUSH_DIR), --script FILE.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string script = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data": Environment.SetEnvironmentVariable("AAC_DATA_DIR", Path.GetFullPath(args[++i])); break;
                    case "--device": Environment.SetEnvironmentVariable("AAC_DEVICE_DIR", Path.GetFullPath(args[++i])); break;
                    case "--server": Environment.SetEnvironmentVariable("AAC_SERVER", args[++i]); break;
                    case "--push": Environment.SetEnvironmentVariable("AAC_PUSH_DIR", Path.GetFullPath(args[++i])); break;
                    case "--script": script = args[++i]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            var console = new CommandConsole(Console.Out);
            Boot();
            if (script != null)
                foreach (var line in File.ReadAllLines(script))
                    if (!console.Run(line)) return 0;
            string input;
            while ((input = Console.In.ReadLine()) != null)
                if (!console.Run(input)) break;
            return 0;
        }

        /// <summary>Registers the scenes and loads the first one, as the engine does at launch.</summary>
        public static void Boot()
        {
            Scenes.Register();
            SceneManager.LoadScene(Scenes.Preload);
            StandIn.RunFor(0.5f);
        }
    }
}
