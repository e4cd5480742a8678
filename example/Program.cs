using System;
using System.Collections.Generic;
using System.IO;
using KUKARoboter.KrcFileLib;
using SyvaRa;

namespace KrlErrorList
{
    /// <summary>
    /// Lists the syntax errors of every module under KRC:\R1, or of the controller folder given as
    /// the argument and its subfolders, one line an error.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            List<ErrorItem> errors = args.Length == 0
                ? KrlModulErrorFinder.GetErrorsOfAllModules()
                : KrlModulErrorFinder.GetErrors(args[0], SearchOption.AllDirectories);

            if (errors == null)
            {
                Console.WriteLine("Ordner fehlt oder enthält keine Dateien");
            }
            else if (errors.Count == 0)
            {
                Console.WriteLine("Keine Fehler");
            }
            else
            {
                foreach (ErrorItem error in errors)
                {
                    Console.WriteLine(KrlModulErrorFinder.ErrorItemToString(error));
                }
            }
        }
    }
}
