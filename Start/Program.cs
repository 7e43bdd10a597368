using System;
using UnityEngine;

namespace Start
{
    public static class Program
    {
        /// <summary>Builds the scene (`--scene NorriTro` for the SDK's test game, else Solitaire) and runs the player on the console.</summary>
        public static int Main(string[] args)
        {
            int sceneFlagIndex = Array.IndexOf(args, "--scene");
            // A "--scene" flag that is the last argument has no value after it, so Solitaire is
            // used.
            string sceneName = sceneFlagIndex >= 0 && sceneFlagIndex + 1 < args.Length ? args[sceneFlagIndex + 1] : "Solitaire";
            return Player.Run(() => Scene.Build(sceneName));
        }
    }
}
