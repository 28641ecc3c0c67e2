/*
 * Rewrites the BepInEx config file with all comment lines removed, every line trimmed and runs of
 * blank lines cut down to one. Saving first makes the file hold every bound entry before it is
 * read back. Any exception is swallowed and leaves the file as it was saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;

namespace ImplantsMod
{
    public static class ConfigClean
    {
        public static void Run(ConfigFile c)
        {
            try
            {
                c.Save();
                string path = c.ConfigFilePath;
                string[] lines = File.ReadAllLines(path);

                List<string> kept = new List<string>();
                foreach (string raw in lines)
                {
                    // Trimming also removes indentation and trailing spaces from the lines that
                    // are kept.
                    string line = raw.Trim();
                    if (line.StartsWith("#"))
                    {
                        continue; // removes all comments
                    }
                    // For example, the lines "a", "", "", "b" are written back as "a", "", "b".
                    if (line.Length == 0 && (kept.Count == 0 || kept[kept.Count - 1].Length == 0))
                    {
                        continue; // drop leading blank lines and ones that would stack up
                    }
                    kept.Add(line);
                }

                File.WriteAllLines(path, kept.ToArray());
            }
            catch (Exception)
            {
                // A cosmetic step; never let it break loading.
            }
        }

    }
}
