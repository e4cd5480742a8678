/*
 * Supplies the shared helpers of the point loader: integer codes with the text token for each
 * motion command, small records for poses, vectors, timing and parsed move lines, a character
 * escaper, a syntax-error collector over controller modules, a lazily filled file picker dialog
 * with its icon converter, and a two-state lamp control. The classes share no state, and the
 * command and record classes only hold values that other code reads. The error collector sends
 * every path through GetErrorsOfModul, which returns null for any failure and an empty list for a
 * clean module. The dialog fills its tree on demand: each folder node carries a placeholder child
 * until it is first expanded, and its Tag holds the full path. Both the icon converter and the
 * selection logic read that Tag, and OK is enabled only while the selected node is an existing
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace PointLoader.ViewModel
{
    /// <summary>
    /// Holds a Start and a Stop integer as one object; nothing here constrains their order or
    /// range.
    /// </summary>
    internal class BwArgument
    {
        public int Start { get; set; }
        public int Stop { get; set; }
    }
    #region PTP
    /// <summary>
    /// Searchstring is the token matched in program text, and each CMD field is a code for one
    /// variant. No code repeats across the command classes here (1 to 8, 11 to 14, 21 to 24, 31,
    /// 115, 116, 120 to 123, 270), so a code alone identifies both class and variant; keep new
    /// codes unique. These are instance fields, not constants, so each instance carries its own
    /// modifiable copy.
    /// </summary>
    internal class PTP
    {
        /// <summary>
        /// "PTP" is contained in "SPTP", so a plain substring search for this token also matches
        /// SPTP lines; test the longer token first or match whole words.
        /// </summary>
        public string Searchstring = "PTP";
        public int CMD = 1;
        public int CMDex = 2;
        public int CMDax = 3;
        public int CMDaxex = 4;
        public int CMDHome = 5;
        public int CMDPosAct = 115;
        public int CMDAxisAct = 116;
    }
    #endregion
    #region SPTP
    /// <summary>
    /// Same layout as PTP with its own codes; the later variants continue at 120 rather than after
    /// 8.
    /// </summary>
    internal class SPTP
    {
        public string Searchstring = "SPTP";
        public int CMD = 6;
        public int CMDex = 7;
        public int CMDax = 8;
        public int CMDaxex = 120;
        public int CMDHome = 121;
        public int CMDPosAct = 122;
        public int CMDAxisAct = 123;
    }
    #endregion
    #region LIN
    /// <summary>
    /// Linear moves have only the plain and ex variants.
    /// </summary>
    internal class LIN
    {
        /// <summary>
        /// "LIN" is contained in "SLIN", so the same matching order applies as for PTP and SPTP.
        /// </summary>
        public string Searchstring = "LIN";
        public int CMD = 11;
        public int CMDex = 12;
    }
    #endregion
    #region SLIN
    internal class SLIN
    {
        public string Searchstring = "SLIN";
        public int CMD = 13;
        public int CMDex = 14;
    }
    #endregion
    #region CIRC
    internal class CIRC
    {
        /// <summary>
        /// "CIRC" is likewise contained in "SCIRC".
        /// </summary>
        public string Searchstring = "CIRC";
        public int CMD = 21;
        public int CMDex = 22;
    }
    #endregion
    #region SCIRC
    internal class SCIRC
    {
        public string Searchstring = "SCIRC";
        public int CMD = 23;
        public int CMDex = 24;
    }
    #endregion
    #region VelocityCP
    internal class VelocityCP
    {
        /// <summary>
        /// Unlike the motion tokens, this token is a system-variable name with a leading dollar
        /// sign and a dot, and it has a single code.
        /// </summary>
        public string Searchstring = "$VEL.CP";
        public int CMD = 31;
    }
    #endregion
    #region UserCommand
    /// <summary>
    /// Carries the code 270 and no variants.
    /// </summary>
    internal class UserCommand
    {
        public string Searchstring = "";
        public int CMD = 270;
    }
    #endregion
    #region Frame
    /// <summary>
    /// Six doubles for a pose, X, Y, Z and A, B, C, in the order of the position text shown on
    /// SearchStringMove; no units are enforced.
    /// </summary>
    internal class Frame
    {
        public double X, Y, Z;
        public double A, B, C;
    }
    #endregion
    #region Vektor
    /// <summary>
    /// Length is a separate field and is not computed from X, Y and Z, so code that changes the
    /// components must also update it.
    /// </summary>
    internal class Vektor
    {
        public double X, Y, Z;
        public double Length;
    }
    #endregion
    #region MoveTime
    /// <summary>
    /// Three plain doubles; this class fixes no units.
    /// </summary>
    internal class MoveTime
    {
        public double moveTime;
        public double velStart;
        public double velEnd;
    }
    #endregion
    #region SearchStringMove
    internal class SearchStringMove
    {
        /*Struktur des String: [SPTP] $Pos_ACT={X  -0.000,Y 950.000,Z 1125.000,A  -0.000,B 180.000,C   85.000,S 6,T 17} C_VEL***/
        public string p1;       //[SPTP]
        public string p2;       //$Pos_ACT
        public string p3;       //{           xxxx.00          " "     (Startposition der absoluten Zahl
        public string p4;       //,Y xxx.000, xxxx.00          " "     (Startposition der absoluten Zahl
        public string p5;       //,Z xxxx.000,xxxx.00          " "     (Startposition der absoluten Zahl
        public string p6;       //,A xxxx.0000,xxxx.00         " "     (Startposition der absoluten Zahl
        public int numChar;
        public bool isAxis;
        public bool extUsed;
        public bool StatusTurnUsed;
        /// <summary>
        /// Each argument sets the field of its name. Callers must keep the order of the bools,
        /// because swapping two of them still compiles.
        /// </summary>
        public SearchStringMove(string p1, string p2, string p3, string p4, string p5, string p6, int numChar, bool isAxis, bool extUsed, bool statusTurnUsed)
        {
            this.p1 = p1;
            this.p2 = p2;   
            this.p3 = p3;
            this.p4 = p4;
            this.p5 = p5;
            this.p6 = p6;
            this.numChar = numChar;
            this.isAxis = isAxis;
            this.extUsed = extUsed;
            this.StatusTurnUsed = statusTurnUsed;
        }
    }
    #endregion
    #region CheckBadChar
    /// <summary>
    /// Purge replaces the listed characters with HTML named entities, and StringIsOk tests for
    /// them. Both methods read the same table, so StringIsOk always returns true for any output of
    /// Purge.
    /// </summary>
    internal sealed class CheckBadChar
    {
        /// <summary>
        /// Filled once in the constructor and only read afterwards.
        /// </summary>
        private Dictionary<char, string> criticals = new Dictionary<char, string>();

        public CheckBadChar()
        { 
            // Covers the double quote, both angle brackets and every character from U+00A1 to
            // U+00FF. The ampersand, the apostrophe and U+00A0 are not listed, so Purge leaves
            // them unchanged and StringIsOk accepts them. Dictionary.Add throws on a duplicate
            // key, so adding a character twice fails at construction.
            this.criticals.Add('\"', "&quot;");
            this.criticals.Add('>', "&gt;");
            this.criticals.Add('<', "&lt;");
            this.criticals.Add('¡', "&iexcl;");
            this.criticals.Add('¢', "&cent;");
            this.criticals.Add('£', "&pound;");
            this.criticals.Add('¤', "&curren;");
            this.criticals.Add('¥', "&yen;");
            this.criticals.Add('¦', "&brvbar;");
            this.criticals.Add('§', "&sect;");
            this.criticals.Add('¨', "&uml;");
            this.criticals.Add('©', "&copy;");
            this.criticals.Add('ª', "&ordf;");
            this.criticals.Add('«', "&laquo;");
            this.criticals.Add('¬', "&not;");
            // The soft hyphen is written as an escape because it is invisible in source.
            this.criticals.Add('\u00AD', "&shy;");
            this.criticals.Add('®', "&reg;");
            this.criticals.Add('¯', "&macr;");
            this.criticals.Add('°', "&deg;");
            this.criticals.Add('±', "&plusmn;");
            this.criticals.Add('²', "&sup2;");
            this.criticals.Add('³', "&sup3;");
            this.criticals.Add('´', "&acute;");
            this.criticals.Add('µ', "&micro;");
            this.criticals.Add('¶', "&para;");
            this.criticals.Add('·', "&middot;");
            this.criticals.Add('¸', "&cedil;");
            this.criticals.Add('¹', "&sup1;");
            this.criticals.Add('º', "&ordm;");
            this.criticals.Add('»', "&raquo;");
            this.criticals.Add('¼', "&frac14;");
            this.criticals.Add('½', "&frac12;");
            this.criticals.Add('¾', "&frac34;");
            this.criticals.Add('¿', "&iquest;");
            this.criticals.Add('À', "&Agrave;");
            this.criticals.Add('Á', "&Aacute;");
            this.criticals.Add('Â', "&Acirc;");
            this.criticals.Add('Ã', "&Atilde;");
            this.criticals.Add('Ä', "&Auml;");
            this.criticals.Add('Å', "&Aring;");
            this.criticals.Add('Æ', "&AElig;");
            this.criticals.Add('Ç', "&Ccedil;");
            this.criticals.Add('È', "&Egrave;");
            this.criticals.Add('É', "&Eacute;");
            this.criticals.Add('Ê', "&Ecirc;");
            this.criticals.Add('Ë', "&Euml;");
            this.criticals.Add('Ì', "&Igrave;");
            this.criticals.Add('Í', "&Iacute;");
            this.criticals.Add('Î', "&Icirc;");
            this.criticals.Add('Ï', "&Iuml;");
            this.criticals.Add('Ð', "&ETH;");
            this.criticals.Add('Ñ', "&Ntilde;");
            this.criticals.Add('Ò', "&Ograve;");
            this.criticals.Add('Ó', "&Oacute;");
            this.criticals.Add('Ô', "&Ocirc;");
            this.criticals.Add('Õ', "&Otilde;");
            this.criticals.Add('Ö', "&Ouml;");
            this.criticals.Add('×', "&times;");
            this.criticals.Add('Ø', "&Oslash;");
            this.criticals.Add('Ù', "&Ugrave;");
            this.criticals.Add('Ú', "&Uacute;");
            this.criticals.Add('Û', "&Ucirc;");
            this.criticals.Add('Ü', "&Uuml;");
            this.criticals.Add('Ý', "&Yacute;");
            this.criticals.Add('Þ', "&THORN;");
            this.criticals.Add('ß', "&szlig;");
            this.criticals.Add('à', "&agrave;");
            this.criticals.Add('á', "&aacute;");
            this.criticals.Add('â', "&acirc;");
            this.criticals.Add('ã', "&atilde;");
            this.criticals.Add('ä', "&auml;");
            this.criticals.Add('å', "&aring;");
            this.criticals.Add('æ', "&aelig;");
            this.criticals.Add('ç', "&ccedil;");
            this.criticals.Add('è', "&egrave;");
            this.criticals.Add('é', "&eacute;");
            this.criticals.Add('ê', "&ecirc;");
            this.criticals.Add('ë', "&euml;");
            this.criticals.Add('ì', "&igrave;");
            this.criticals.Add('í', "&iacute;");
            this.criticals.Add('î', "&icirc;");
            this.criticals.Add('ï', "&iuml;");
            this.criticals.Add('ð', "&eth;");
            this.criticals.Add('ñ', "&ntilde;");
            this.criticals.Add('ò', "&ograve;");
            this.criticals.Add('ó', "&oacute;");
            this.criticals.Add('ô', "&ocirc;");
            this.criticals.Add('õ', "&otilde;");
            this.criticals.Add('ö', "&ouml;");
            this.criticals.Add('÷', "&divide;");
            this.criticals.Add('ø', "&oslash;");
            this.criticals.Add('ù', "&ugrave;");
            this.criticals.Add('ú', "&uacute;");
            this.criticals.Add('û', "&ucirc;");
            this.criticals.Add('ü', "&uuml;");
            this.criticals.Add('ý', "&yacute;");
            this.criticals.Add('þ', "&thorn;");
            this.criticals.Add('ÿ', "&yuml;");
        }

        /// <summary>
        /// Copies unchanged runs in one piece. Example "a&lt;b": at cPos 1 it appends "a", then
        /// "&amp;lt;", and sets lPos to 2; the tail then appends "b", giving "a&amp;lt;b". An empty
        /// text returns "", and a null text throws NullReferenceException at text.Length.
        /// </summary>
        public string Purge(string text)
        {
            var result = new System.Text.StringBuilder();

            int lPos = 0;
            for (int cPos = 0; cPos < text.Length; cPos++)
            {
                char c = text[cPos];

                if (criticals.ContainsKey(c))
                {
                    // Appends the untouched run from the end of the last replacement up to, but
                    // not including, the current character.
                    result.Append(text.Substring(lPos, cPos - lPos));

                    result.Append(criticals[c]);

                    // Moves past the replaced character so it is not copied again.
                    lPos = cPos + 1;
                }
            }

            // Flushes the run after the last hit, or the whole text if nothing matched.
            result.Append(text.Substring(lPos));

            return result.ToString();
        }

        /// <summary>
        /// Returns false at the first listed character and true for an empty string.
        /// </summary>
        public bool StringIsOk(string text)
        {
            for (int cPos = 0; cPos < text.Length; cPos++)
            {
                char c = text[cPos];

                if (criticals.ContainsKey(c))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
#endregion
namespace SyvaRa
{
    /// <summary>
    /// Collects KRL syntax errors through the controller's file library. All members are static and
    /// keep no state, and every failure comes back as null rather than as an exception.
    /// </summary>
    public static class KrlModulErrorFinder
    {
        public static readonly string TOP_DIRECTORY = "KRC:\\R1";

        /// <summary>
        /// Searches the whole tree below TOP_DIRECTORY, including subfolders.
        /// </summary>
        public static List<KUKARoboter.KrcFileLib.ErrorItem> GetErrorsOfAllModules()
        {
            return GetErrors(TOP_DIRECTORY, SearchOption.AllDirectories);
        }

        /// <summary>
        /// Returns null when the path is null or empty, does not exist, or holds no files at all.
        /// Returns an empty list when files exist but none is an extensionless module or none has
        /// errors. Callers must tell null apart from empty.
        /// </summary>
        public static List<KUKARoboter.KrcFileLib.ErrorItem> GetErrors(string path, SearchOption searchOption)
        {
            if (string.IsNullOrEmpty(path))
            {
                Console.WriteLine("Pfad ist NULL");
                return null;
            }
            else
            {
                Console.WriteLine("Pfad: " + path);
            }

            if (!KUKARoboter.KrcFileLib.KRCDirectory.Exists(path))
            {
                Console.WriteLine("Ordner existiert nicht");
                return null;
            }

            // GetKrcModules returns null for a folder with no files, so that case leaves through
            // the null branch below, not the zero-length branch.
            string[] files = GetKrcModules(path, "*", searchOption);
            if (files == null)
            {
                Console.WriteLine("files sind NULL");
                return null;
            }

            List<KUKARoboter.KrcFileLib.ErrorItem> result = new List<KUKARoboter.KrcFileLib.ErrorItem>();

            // Reached only when files exist but every name has an extension.
            if (files.Length < 1)
            {
                Console.WriteLine("Keine Dateien gefunden");
                return result;
            }
            else
            {
                Console.WriteLine(string.Concat(files.Length, " Dateien"));
            }

            foreach (string fullName in files)
            {
                // Path.Combine does not take a drive such as KRC: as rooted, so full names from the
                // listing, which hold the drive's colon, pass through as they are. A module that
                // fails or has no errors is skipped and does not stop the loop.
                List<KUKARoboter.KrcFileLib.ErrorItem> tmpResult = GetErrorsOfModul(fullName.Contains(":") ? fullName : Path.Combine(path, fullName));
                if (tmpResult != null && tmpResult.Count >= 1)
                {
                    result.AddRange(tmpResult);
                }
            }

            return result;
        }

        /// <summary>
        /// Substitutes "*" for a null or empty pattern before listing.
        /// </summary>
        private static string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            if (string.IsNullOrEmpty(searchPattern))
            {
                searchPattern = "*";
            }
            return KUKARoboter.KrcFileLib.KRCDirectory.GetFiles(path, searchPattern, searchOption);
        }

        /// <summary>
        /// Keeps only names without an extension and drops duplicates, preserving listing order.
        /// For example, "A", "A.src" and "B.dat" yield just "A". Returns null instead of an empty
        /// array when the listing is null or empty.
        /// </summary>
        private static string[] GetKrcModules(string path, string searchPattern, SearchOption searchOption)
        {
            string[] files = KUKARoboter.KrcFileLib.KRCDirectory.GetFiles(path, searchPattern, searchOption);
            if (files == null || files.Length < 1)
            {
                return null;
            }

            List<string> result = new List<string>();

            foreach (string file in files)
            {
                if (string.IsNullOrEmpty(Path.GetExtension(file)) && !result.Contains(file))
                {
                    result.Add(file);
                }
            }

            return result.ToArray();
        }
        /// <summary>
        /// Checks run in order (null or empty name, existence, then extension), and failing any of
        /// them returns null. Only extensionless names reach the error listing.
        /// </summary>
        public static List<KUKARoboter.KrcFileLib.ErrorItem> GetErrorsOfModul(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
            {
                Console.WriteLine("Modul- bzw. Dateiname ist NULL oder leer");
                return null;
            }
            if (!KUKARoboter.KrcFileLib.KRCFile.Exists(fullName))
            {
                Console.WriteLine("Modul bzw. Datei existiert nicht");
                return null;
            }
            // Names with an extension return null without a log message, unlike the other
            // rejections.
            if (!string.IsNullOrEmpty(Path.GetExtension(fullName)))
                return null;
            else
            {
                Console.WriteLine("Überprüfung von Modul: " + fullName);
            }


            KUKARoboter.KrcFileLib.ErrorItem[] items = null;
            // Any exception from the listing becomes null, so a module that cannot be checked
            // looks the same as a rejected name.
            try
            {
                items = KUKARoboter.KrcFileLib.Implementation.KRCSyncCodeErrorCommands.List(fullName);
            }
            catch (Exception)
            {
                return null;
            }

            // A null or empty listing means no errors and becomes an empty list, never null.
            if (items == null || items.Length < 1)
            {
                return new List<KUKARoboter.KrcFileLib.ErrorItem>();
            }

            return new List<KUKARoboter.KrcFileLib.ErrorItem>(items);
        }

        /// <summary>
        /// Treats every null from GetErrorsOfModul as no error, so a missing file or a failed check
        /// reports false.
        /// </summary>
        public static bool HasError(string fullName)
        {
            List<KUKARoboter.KrcFileLib.ErrorItem> result = GetErrorsOfModul(fullName);

            if (result == null)
            {
                return false;
            }

            return result.Count > 0;
        }

        /// <summary>
        /// Builds one line with German labels in a fixed order: module, Line under "Linie", Column
        /// under "Zeile", error number, then parameter. A null item throws NullReferenceException
        /// when its first property is read.
        /// </summary>
        public static string ErrorItemToString(KUKARoboter.KrcFileLib.ErrorItem item)
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder();

            result.Append("KRL-Modul: ");
            result.Append(item.KrlModule);
            result.Append(" - Linie: ");
            result.Append(item.Line);
            result.Append(" - Zeile: ");
            result.Append(item.Column);
            result.Append(" - Fehlernummer: ");
            result.Append(item.ErrorNumber);
            result.Append(" - Parameter: ");
            result.Append(item.Parameter);

            return result.ToString();
        }

    }
}
namespace SyvaRa
{
    using KukaRoboter.Common.ApplicationServices.Dialogs;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;
    /// <summary>
    /// Interaction logic for DialogFileOpen.xaml
    /// </summary>
    public partial class DialogFileOpen : DialogBase
    {
        /// <summary>
        /// Title and button texts, exposed read-only through sTitle, sOk and sCancel for the XAML
        /// bindings.
        /// </summary>
        private string _sTitle;
        private string _sOk;
        private string _sCancel;

        /// <summary>
        /// Full path of the selected existing file, or empty when the selection is not a file; this
        /// is the value OK passes to Close.
        /// </summary>
        string _SelectedPath = "";
        /// <summary>
        /// Applied only to files; directories are always listed.
        /// </summary>
        string _SearchPattern;

        /// <summary>
        /// Runs InitializeComponent, which creates btnOk and foldersItem; the other constructor
        /// chains here so those fields exist before it uses them.
        /// </summary>
        public DialogFileOpen() : base()
        {
            InitializeComponent();
        }

        public DialogFileOpen(string Title, string Ok, string Cancel, string InitialDir, string SearchPattern)
            : this()
        {
            // Makes the dialog its own binding source so the XAML can bind sTitle, sOk and
            // sCancel.
            this.DataContext = this;
            this._sTitle = Title;
            this._sOk = Ok;
            this._sCancel = Cancel;
            this._SearchPattern = SearchPattern;
            // OK stays disabled until a file is selected.
            this.btnOk.IsEnabled = false;
            // A null InitialDir also falls through to the drive list, because Directory.Exists
            // returns false for null.
            if (InitialDir != "" && Directory.Exists(InitialDir))
            {
                LoadInitialDir(InitialDir);
            }
            else
            {
                LoadLogicalDrives();
            }
        }


        /// <summary>
        /// Attached as a PreviewMouseDown handler through the TreeViewItem style. That event
        /// tunnels through every enclosing item, so one click on a nested node runs this once per
        /// ancestor item. Each call finds the innermost item from OriginalSource, so every call
        /// selects the same node.
        /// </summary>
        private void itemClicked(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = TryGetClickedItem(foldersItem, e);
            if (item != null)
            {
                //             X<0     X=0       X>0
                //      +-----+   +-----------------
                //      |  +  |   |T o d o o o o o o
                //      +-----+   +-----------------
                if (e.GetPosition(item).X > 0.0)
                {
                    // Reached only for clicks to the right of the item's left edge; clicks on the
                    // expander to its left have negative X and only expand. Selection is passed to
                    // foldersItem_SelectedItemChanged directly, not through a TreeView event.
                    item.IsSelected = true;
                    foldersItem_SelectedItemChanged(item);
                }
            }
        }

        /// <summary>
        /// Passes the selected path, possibly empty, to the base dialog's Close.
        /// </summary>
        private void Button_Click_Dlg_OK(object sender, RoutedEventArgs e)
        {
            Close(_SelectedPath);
        }

        /// <summary>
        /// Passes an empty string, the same value _SelectedPath holds when nothing valid is
        /// selected.
        /// </summary>
        private void Button_Click_Dlg_Cancel(object sender, RoutedEventArgs e)
        {
            Close("");
        }

        /// <summary>
        /// Climbs the visual tree from the element actually hit until it reaches a TreeViewItem,
        /// and returns null when no item encloses it.
        /// </summary>
        private TreeViewItem TryGetClickedItem(TreeView treeView, MouseButtonEventArgs e)
        {
            var elem = e.OriginalSource as DependencyObject;
            while (elem != null && !(elem is TreeViewItem))
            {
                elem = VisualTreeHelper.GetParent(elem);
            }
            return elem as TreeViewItem;
        }

        /// <summary>
        /// Header and Tag are the full root, such as "C:\"; the trailing backslash makes the
        /// converter show the drive image. Each root gets the placeholder child so it can be
        /// expanded.
        /// </summary>
        private void LoadLogicalDrives()
        {
            foreach (string dir in Directory.GetLogicalDrives())
            {
                TreeViewItem item = new TreeViewItem();
                item.Header = dir;
                item.Tag = dir;
                item.FontWeight = FontWeights.Medium;
                item.Items.Add(dummyNode);
                item.Expanded += new RoutedEventHandler(folder_Expanded);
                foldersItem.Items.Add(item);
            }
        }

        /// <summary>
        /// Lists the contents of InitialDir, not the folder itself. Header is the text after the
        /// last backslash, so "D:\Data\Points" shows as "Points" while Tag keeps the full path.
        /// Unlike folder_Expanded, this has no try/catch, so an access error or a null
        /// _SearchPattern throws out of the constructor.
        /// </summary>
        private void LoadInitialDir(string InitialDir)
        {
            foreach (string dir in Directory.GetDirectories(InitialDir))
            {
                TreeViewItem item = new TreeViewItem();
                item.Header = dir.Substring(dir.LastIndexOf("\\") + 1);
                item.Tag = dir;
                item.FontWeight = FontWeights.Medium;
                item.Items.Add(dummyNode);
                item.Expanded += new RoutedEventHandler(folder_Expanded);
                foldersItem.Items.Add(item);
            }

            // Files get no placeholder and no Expanded handler, so they never show an expander.
            foreach (string file in Directory.GetFiles(InitialDir, _SearchPattern))
            {
                TreeViewItem item = new TreeViewItem();
                item.Header = file.Substring(file.LastIndexOf("\\") + 1);
                item.Tag = file;
                item.FontWeight = FontWeights.Medium;
                foldersItem.Items.Add(item);
            }
        }

        /// <summary>
        /// Placeholder child for unloaded folders. folder_Expanded recognises a folder as unloaded
        /// when its only child equals this object, so every Items.Add and that check must use the
        /// same object.
        /// </summary>
        object dummyNode = null;

        /// <summary>
        /// Loads a folder's children on its first expansion only. Once the placeholder is cleared
        /// the check no longer matches, so later expansions keep the loaded list.
        /// </summary>
        private void folder_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;
            if (item.Items.Count == 1 && item.Items[0] == dummyNode)
            {
                // Cleared before the try, so if listing fails the node stays empty and is not
                // retried on later expansions.
                item.Items.Clear();
                try
                {
                    // Tag is the full path stored when the node was created.
                    foreach (string dir in Directory.GetDirectories(item.Tag.ToString()))
                    {
                        TreeViewItem subitem = new TreeViewItem();
                        subitem.Header = dir.Substring(dir.LastIndexOf("\\") + 1);
                        subitem.Tag = dir;
                        subitem.FontWeight = FontWeights.Normal;
                        subitem.Items.Add(dummyNode);
                        subitem.Expanded += new RoutedEventHandler(folder_Expanded);
                        item.Items.Add(subitem);
                    }

                    foreach (string file in Directory.GetFiles(item.Tag.ToString(), _SearchPattern))
                    {
                        TreeViewItem subitem = new TreeViewItem();
                        subitem.Header = file.Substring(file.LastIndexOf("\\") + 1);
                        subitem.Tag = file;
                        subitem.FontWeight = FontWeights.Normal;
                        item.Items.Add(subitem);
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// A node counts as selected only if its Tag names an existing file. Folders, drives and
        /// files deleted since loading clear the path and disable OK.
        /// </summary>
        private void foldersItem_SelectedItemChanged(TreeViewItem item)
        {
            if (item != null)
            {
                if (File.Exists(item.Tag as string))
                {
                    _SelectedPath = item.Tag as string;
                    btnOk.IsEnabled = true;
                }
                else
                {
                    _SelectedPath = "";
                    btnOk.IsEnabled = false;
                }
            }
        }


        /// <summary>
        /// Read-only and without change notification; the value is set in the constructor and never
        /// changes.
        /// </summary>
        public string sTitle
        {
            get { return this._sTitle; }
        }

        public string sOk
        {
            get { return this._sOk; }
        }

        public string sCancel
        {
            get { return this._sCancel; }
        }

    }


    /// <summary>
    /// Chooses a node's icon from its Tag path, which the XAML binds through FindAncestor. Instance
    /// is the shared object referenced with x:Static.
    /// </summary>
    [ValueConversion(typeof(string), typeof(bool))]
    public class HeaderToImageConverter : IValueConverter
    {
        public static HeaderToImageConverter Instance =
            new HeaderToImageConverter();

        /// <summary>
        /// Order matters: a trailing backslash marks a drive before any disk check. Otherwise an
        /// existing directory gets the folder image, and anything else, including a path that no
        /// longer exists, gets the file image. A non-string value becomes null, so EndsWith throws
        /// and the catch shows the exception text and returns null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if ((value as string).EndsWith("\\"))
                {
                    return new BitmapImage(new Uri(@"/KRC4PointLoader;component/Resources/images/drive.png", UriKind.RelativeOrAbsolute));
                }
                if (Directory.Exists(value as string))
                {
                    return new BitmapImage(new Uri(@"/KRC4PointLoader;component/Resources/images/folder.png", UriKind.RelativeOrAbsolute));
                }
                else
                {
                    return new BitmapImage(new Uri(@"/KRC4PointLoader;component/Resources/images/file.png", UriKind.RelativeOrAbsolute));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// One-way only; a two-way binding would throw here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
namespace SyvaRa.Controls
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// Two-state lamp exposing IsActive as a dependency property and raising the bubbling
    /// IsActiveChanged routed event when the value changes. Its appearance comes from the style
    /// keyed to this type.
    /// </summary>
    public class LedRedGreen : Control
    {
        public static readonly RoutedEvent IsActiveChangedEvent;
        public static readonly DependencyProperty IsActiveProperty;

        /// <summary>
        /// Wraps the routed event so handlers can be attached with ordinary event syntax or in
        /// XAML.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<bool> IsActiveChanged
        {
            add { this.AddHandler(LedRedGreen.IsActiveChangedEvent, value); }
            remove { this.RemoveHandler(LedRedGreen.IsActiveChangedEvent, value); }
        }

        /// <summary>
        /// Runs once per type before first use. It registers the routed event, then IsActive with a
        /// default of false and OnIsActiveChanged as the callback, and then overrides the default
        /// style key so WPF looks up a style for LedRedGreen instead of the Control style.
        /// </summary>
        static LedRedGreen()
        {
            LedRedGreen.IsActiveChangedEvent = EventManager.RegisterRoutedEvent(
                "IsActiveChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(LedRedGreen));

            LedRedGreen.IsActiveProperty = DependencyProperty.Register(
                "IsActive", typeof(bool), typeof(LedRedGreen),
                new PropertyMetadata(false, OnIsActiveChanged));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LedRedGreen),
                new FrameworkPropertyMetadata(typeof(LedRedGreen)));
        }

        /// <summary>
        /// WPF calls this only when the effective value actually changes, so setting IsActive to
        /// its current value raises no event. The old and new values are copied into the routed
        /// args and raised from the instance that changed.
        /// </summary>
        private static void OnIsActiveChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            LedRedGreen ledRedGreen = source as LedRedGreen;

            if(ledRedGreen != null)
            {
                RoutedPropertyChangedEventArgs<bool> args = new RoutedPropertyChangedEventArgs<bool>(
                    (bool)e.OldValue, (bool)e.NewValue) { RoutedEvent = LedRedGreen.IsActiveChangedEvent };

                ledRedGreen.RaiseEvent(args);
            }
        }

        /// <summary>
        /// Bindings and styles set the value through the dependency property and skip this setter,
        /// so logic placed here would not always run.
        /// </summary>
        public bool IsActive
        {
            get { return (bool)GetValue(LedRedGreen.IsActiveProperty); }
            set { SetValue(LedRedGreen.IsActiveProperty, value); }
        }

    }
}
