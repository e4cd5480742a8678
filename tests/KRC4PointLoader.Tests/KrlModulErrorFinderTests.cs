using System;
using System.IO;
using KUKARoboter.KrcFileLib.Implementation;
using SyvaRa;
using Xunit;

namespace KRC4PointLoader.Tests
{
    /// <summary>
    /// Each test writes its modules into a new folder that KRC_DRIVE names as the controller's
    /// drive. The tests share this one class because they set that environment variable.
    /// </summary>
    public class KrlModulErrorFinderTests : IDisposable
    {
        /// <summary>
        /// Has no errors: the &amp; line is skipped, the ( after ; is cut off before the bracket
        /// check, and ({1} + 2) pairs up.
        /// </summary>
        private const string Clean = "&ACCESS RVP\nDEF Clean()\n  x = ({1} + 2) ; (\nEND\n";
        private const string Faulty = "GLOBAL DEF Faulty()\n  x = (1 + 2\nEN\n";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own random folder.
        /// </summary>
        private readonly string drive = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public KrlModulErrorFinderTests()
        {
            Directory.CreateDirectory(drive);
            // ToLocal reads KRC_DRIVE on every call, so setting it here is enough for the library
            // to see it.
            Environment.SetEnvironmentVariable("KRC_DRIVE", drive);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("KRC_DRIVE", null);
            Directory.Delete(drive, true);
        }

        private void Write(string name, string text)
        {
            string file = Path.Combine(drive, name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        [Fact]
        public void GetErrorsOfAllModules_collects_the_errors_of_every_module_under_R1()
        {
            Write("R1/Clean.src", Clean);
            Write("R1/Clean.dat", "DEFDAT Clean\nENDDAT\n");
            Write("R1/Program/Faulty.src", Faulty);
            // Never reaches ENDDAT, so its last code line, DECL INT x, gives NotClosed.
            Write("R1/Program/Faulty.dat", "DEFDAT Faulty\n  DECL INT x\n");

            var errors = KrlModulErrorFinder.GetErrorsOfAllModules();

            // The .src is checked before the .dat. Within a file, bracket errors come first and
            // the opening and closing checks come after, hence this order.
            Assert.Equal(new[] { "KRC:\\R1\\Program\\Faulty.src", "KRC:\\R1\\Program\\Faulty.src", "KRC:\\R1\\Program\\Faulty.dat" },
                errors.ConvertAll(e => e.KrlModule));
            Assert.Equal(new[] { KRCSyncCodeErrorCommands.BracketsUnpaired, KRCSyncCodeErrorCommands.NotClosed, KRCSyncCodeErrorCommands.NotClosed },
                errors.ConvertAll(e => e.ErrorNumber));
        }

        [Fact]
        public void GetErrors_searches_the_top_folder_only_or_all_folders()
        {
            // The only code line is DEF, which is also the last line, so each module has exactly
            // one NotClosed error.
            Write("R1/Program/Top.src", "DEF Top()\n");
            Write("R1/Program/Sub/Low.src", "DEF Low()\n");

            Assert.Single(KrlModulErrorFinder.GetErrors("KRC:\\R1\\Program", SearchOption.TopDirectoryOnly));
            Assert.Equal(2, KrlModulErrorFinder.GetErrors("KRC:\\R1\\Program", SearchOption.AllDirectories).Count);
        }

        [Fact]
        public void GetErrors_is_null_without_files_and_empty_without_modules()
        {
            Directory.CreateDirectory(Path.Combine(drive, "R1", "Empty"));
            // A folder with only non-module files gives an empty list rather than null, and the
            // unpaired ( in readme.txt is never checked.
            Write("R1/Notes/readme.txt", "(");

            Assert.Null(KrlModulErrorFinder.GetErrors("", SearchOption.AllDirectories));
            Assert.Null(KrlModulErrorFinder.GetErrors("KRC:\\R1\\Missing", SearchOption.AllDirectories));
            Assert.Null(KrlModulErrorFinder.GetErrors("KRC:\\R1\\Empty", SearchOption.AllDirectories));
            Assert.Empty(KrlModulErrorFinder.GetErrors("KRC:\\R1\\Notes", SearchOption.AllDirectories));
        }

        [Fact]
        public void GetErrorsOfModul_and_HasError_tell_a_faulty_module_from_a_clean_one()
        {
            Write("R1/Clean.src", Clean);
            Write("R1/Faulty.src", Faulty);

            Assert.Empty(KrlModulErrorFinder.GetErrorsOfModul("KRC:\\R1\\Clean"));
            Assert.False(KrlModulErrorFinder.HasError("KRC:\\R1\\Clean"));
            var errors = KrlModulErrorFinder.GetErrorsOfModul("KRC:\\R1\\Faulty");
            Assert.Equal(new[] { 2, 3 }, errors.ConvertAll(e => e.Line));
            Assert.True(KrlModulErrorFinder.HasError("KRC:\\R1\\Faulty"));
        }

        [Fact]
        public void GetErrorsOfModul_is_null_for_a_missing_module_or_a_name_with_extension()
        {
            Write("R1/Faulty.src", Faulty);

            Assert.Null(KrlModulErrorFinder.GetErrorsOfModul("KRC:\\R1\\Missing"));
            Assert.False(KrlModulErrorFinder.HasError("KRC:\\R1\\Missing"));
            // A name with an extension finds no Faulty.src.src or Faulty.src.dat.
            Assert.Null(KrlModulErrorFinder.GetErrorsOfModul("KRC:\\R1\\Faulty.src"));
            Assert.Null(KrlModulErrorFinder.GetErrorsOfModul(null));
        }

        [Fact]
        public void ErrorItemToString_writes_one_error_as_a_line()
        {
            Write("R1/Faulty.src", Faulty);

            var errors = KrlModulErrorFinder.GetErrorsOfModul("KRC:\\R1\\Faulty");

            // Linie is the 1-based line number and Zeile the 1-based column number, both taken
            // from Faulty's open bracket.
            Assert.Equal("KRL-Modul: KRC:\\R1\\Faulty.src - Linie: 2 - Zeile: 7 - Fehlernummer: 3 - Parameter: x = (1 + 2",
                KrlModulErrorFinder.ErrorItemToString(errors[0]));
        }
    }
}
