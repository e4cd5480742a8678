/*
 * Stand-in for the controller's syntax check of a module, part of the file library stand-in (see
 * KrcFileLib.cs). It uses no controller compiler and checks only the module's own text: a .src
 * must be opened by DEF or DEFFCT (GLOBAL may stand before) and closed by END or ENDFCT, a .dat
 * opened by DEFDAT and closed by ENDDAT, not counting blank lines, ; comments and & header lines;
 * and the round and curly brackets of each line, before any ;, must pair up. Each error names the
 * module's file, its 1-based line and column, the rule's number and the line's text.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace KUKARoboter.KrcFileLib.Implementation
{
    public static class KRCSyncCodeErrorCommands
    {
        public const int NotOpened = 1;
        public const int NotClosed = 2;
        public const int BracketsUnpaired = 3;

        /// <summary>
        /// Checks the .src and the .dat of the module; a name with neither behind it throws
        /// FileNotFoundException. A clean module gives an empty array.
        /// </summary>
        public static ErrorItem[] List(string name)
        {
            string module = KRCDirectory.ToLocal(name);
            List<ErrorItem> errors = new List<ErrorItem>();
            bool found = false;
            foreach (string extension in new[] { ".src", ".dat" })
            {
                if (File.Exists(module + extension))
                {
                    found = true;
                    Check(name.Replace('/', '\\') + extension, File.ReadAllLines(module + extension), extension == ".src", errors);
                }
            }
            if (!found)
            {
                throw new FileNotFoundException("Modul nicht gefunden", name);
            }
            return errors.ToArray();
        }

        private static void Check(string file, string[] lines, bool isSrc, List<ErrorItem> errors)
        {
            int first = -1, last = -1;
            for (int i = 0; i < lines.Length; i++)
            {
                string code = lines[i].Split(';')[0];
                string trimmed = code.Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith("&"))
                {
                    continue;
                }
                if (first < 0)
                {
                    first = i;
                }
                last = i;

                Stack<int> opened = new Stack<int>();
                int column = -1;
                for (int c = 0; c < code.Length && column < 0; c++)
                {
                    if (code[c] == '(' || code[c] == '{')
                    {
                        opened.Push(c);
                    }
                    else if (code[c] == ')' || code[c] == '}')
                    {
                        if (opened.Count == 0 || code[opened.Pop()] != (code[c] == ')' ? '(' : '{'))
                        {
                            column = c;
                        }
                    }
                }
                if (column < 0 && opened.Count > 0)
                {
                    column = opened.Peek();
                }
                if (column >= 0)
                {
                    Add(errors, file, lines, i, column, BracketsUnpaired);
                }
            }

            string opening = FirstWord(lines, first, isSrc);
            if (isSrc ? opening != "DEF" && opening != "DEFFCT" : opening != "DEFDAT")
            {
                Add(errors, file, lines, first, -1, NotOpened);
            }
            string closing = FirstWord(lines, last, false);
            if (isSrc ? closing != "END" && closing != "ENDFCT" : closing != "ENDDAT")
            {
                Add(errors, file, lines, last, -1, NotClosed);
            }
        }

        /// <summary>
        /// The line's first word in upper case, past a leading GLOBAL where that is allowed; ""
        /// when there is no such line.
        /// </summary>
        private static string FirstWord(string[] lines, int index, bool skipGlobal)
        {
            if (index < 0)
            {
                return "";
            }
            string[] words = lines[index].Split(';')[0].ToUpperInvariant()
                .Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            return skipGlobal && words[0] == "GLOBAL" && words.Length > 1 ? words[1] : words[0];
        }

        /// <summary>
        /// A column of -1 stands for the line's first non-blank character; a missing line (-1)
        /// for line 1.
        /// </summary>
        private static void Add(List<ErrorItem> errors, string file, string[] lines, int index, int column, int number)
        {
            string text = index < 0 ? "" : lines[index];
            if (column < 0)
            {
                column = text.Length - text.TrimStart().Length;
            }
            errors.Add(new ErrorItem
            {
                KrlModule = file,
                Line = Math.Max(index, 0) + 1,
                Column = column + 1,
                ErrorNumber = number,
                Parameter = text.Trim()
            });
        }
    }
}
