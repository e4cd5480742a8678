/*
 * Stand-in for the robot controller's file library, a device library that only runs on the
 * controller. It holds just the members that KrlModulErrorFinder calls. The controller's drive
 * KRC:\ stands for the local folder named by the environment variable KRC_DRIVE (the current
 * folder when it is unset), and both \ and / separate the parts of a path. A module is a X.src
 * and/or X.dat file, named X without its extension.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace KUKARoboter.KrcFileLib
{
    public static class KRCDirectory
    {
        /// <summary>
        /// Maps a controller path such as KRC:\R1\A to the local path below KRC_DRIVE.
        /// </summary>
        internal static string ToLocal(string path)
        {
            string[] parts = path.Split('\\', '/');
            if (parts[0].Equals("KRC:", StringComparison.OrdinalIgnoreCase))
            {
                string drive = Environment.GetEnvironmentVariable("KRC_DRIVE");
                parts[0] = string.IsNullOrEmpty(drive) ? Directory.GetCurrentDirectory() : drive;
            }
            return string.Join(Path.DirectorySeparatorChar.ToString(), parts);
        }

        public static bool Exists(string path)
        {
            return Directory.Exists(ToLocal(path));
        }

        /// <summary>
        /// Names the matching files by their full controller path, such as KRC:\R1\A.src, and lists
        /// each module once more under its name without extension, before its first file.
        /// </summary>
        public static string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            string folder = ToLocal(path);
            List<string> names = new List<string>();
            foreach (string file in Directory.GetFiles(folder, searchPattern, searchOption))
            {
                string name = path.TrimEnd('\\', '/') + "\\" + file.Substring(folder.Length)
                    .TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '\\');
                string extension = Path.GetExtension(file);
                if (extension == ".src" || extension == ".dat")
                {
                    string module = name.Substring(0, name.Length - extension.Length);
                    if (!names.Contains(module))
                    {
                        names.Add(module);
                    }
                }
                names.Add(name);
            }
            return names.ToArray();
        }
    }

    public static class KRCFile
    {
        /// <summary>
        /// True for an existing file, and for a module name whose .src or .dat exists.
        /// </summary>
        public static bool Exists(string name)
        {
            string file = KRCDirectory.ToLocal(name);
            return File.Exists(file) || File.Exists(file + ".src") || File.Exists(file + ".dat");
        }
    }

    public class ErrorItem
    {
        public string KrlModule { get; set; }
        public int Line { get; set; }
        public int Column { get; set; }
        public int ErrorNumber { get; set; }
        public string Parameter { get; set; }
    }
}
