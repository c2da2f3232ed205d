/*
 * Helper methods that tidy raw input lines and turn parsed question parts into quiz XML text.
 * AddQuestion writes an optional category block and the opening of a multichoice question.
 * CaseNotAnswer or CaseWithAnswer must follow it, since only they append the four answer elements
 * and the closing question tag. Question and answer text pass through ReplaceDriveLink, which
 * swaps Drive file links for image tags, while the marker and value helpers pull pieces out of the
 * input line format. The static tag strings bracket the whole document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ConsoleApp
{
    public static partial class StringHelper
    {
        /// <summary>
        /// The caller writes these once before all questions and once after them; every question is
        /// appended between QUIZ_TAG and END_QUIZ_TAG.
        /// </summary>
        public static string MASTER_TAG = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
        public static string QUIZ_TAG = "<quiz>";
        public static string END_QUIZ_TAG = "</quiz>";
        /// <summary>
        /// Formats the time as the ten digits yyMMddHHmm and parses them as a number, so the value
        /// changes only once a minute; with ispub a leading 1 is prepended, giving eleven digits.
        /// </summary>
        public static long ToOrIdOrExpID(this DateTime d, bool ispub = false)
        {
            return ispub == true ? $"1{d:yyMMddHHmm}".ToLong() : $"{d:yyMMddHHmm}".ToLong();
        }
        /// <summary>
        /// Any parse failure, including null, empty, non-numeric or out-of-range text, returns 0
        /// instead of throwing.
        /// </summary>
        public static long ToLong(this string s)
        {
            try
            {
                return Int64.Parse(s);
            }
            catch
            {
                return 0;
            }
        }
        public static void AddAnswer(string line, List<string> _ansList)
        {
            // The pattern strips an optional "- " or "-", one character and an optional '.', ','
            // or ')' from the start, so "b) cats" becomes "cats" and "- c, dogs" becomes "dogs"
            // after trimming. A marker with nothing after it adds nothing.
            string answerText = AnswerMarkerRegex().Replace(line, "").Trim();
            if (!string.IsNullOrWhiteSpace(answerText) && answerText.Trim().Length > 0)
            {
                _ansList.Add(answerText);
            }
        }
        public static bool IsAnswerStart(string line, char _ansChar)
        {
            // Both sides are compared in lower case, so "A." and "a." both count. The accepted
            // forms are the letter followed by '.', ',' or ')'; a dash, the letter, and '.' or
            // ')'; or a dash, a space and the letter followed by anything.
            string anw = _ansChar.ToString().ToLower();
            string _line = line.ToLower();
            return _line.StartsWith(anw + ".") ||
                _line.StartsWith(anw + ",") ||
                _line.StartsWith(anw + ")") ||
                _line.StartsWith("-" + anw + ".") ||
                _line.StartsWith("-" + anw + ")") ||
                _line.StartsWith("-" + " " + anw + ",") ||
                _line.StartsWith("-" + " " + anw);
        }
        /// <summary>
        /// Returns the text between the first A=` and the next backtick, so A=`3` gives "3". It
        /// returns null when the prefix or the closing backtick is missing, and an empty pair gives
        /// an empty string.
        /// </summary>
        public static string GetValueA(string input)
        {
            string prefix = "A=`";
            int startIndex = input.IndexOf(prefix);
            if (startIndex != -1)
            {
                startIndex += prefix.Length;
                int endIndex = input.IndexOf("`", startIndex);
                if (endIndex != -1)
                {
                    return input.Substring(startIndex, endIndex - startIndex);
                }
            }
            return null;
        }
        /// <summary>
        /// Same extraction for the C=` value, which ToCategory uses as the chapter in the category
        /// path.
        /// </summary>
        public static string GetValueC(string input)
        {
            string prefix = "C=`";
            int startIndex = input.IndexOf(prefix);
            if (startIndex != -1)
            {
                startIndex += prefix.Length;
                int endIndex = input.IndexOf("`", startIndex);
                if (endIndex != -1)
                {
                    return input.Substring(startIndex, endIndex - startIndex);
                }
            }
            return null;
        }
        public static void AddQuestion(StringBuilder output, List<string> question, string? line)
        {
            // Several question parts are joined with a </br> separator, and a single part is used
            // as is. An empty list gives an empty string, which leaves the name empty.
            string? cquestion = question.Count() > 1 ? string.Join(" </br> ", question) : string.Join(" ", question);
            string questionName = "";
            string questionText = cquestion;
            // Splits at the first ':' when it is past position 0, otherwise at the first '.', and
            // keeps the separator in the name. For example "Q1: What is 2+2" gives the name "Q1:"
            // and the text " What is 2+2". With neither character, the name is empty and all of
            // the text goes to the body.
            if (cquestion.IndexOf(":") > 0)
            {
                questionName = cquestion.Substring(0, cquestion.IndexOf(":") + 1);
                questionText = cquestion.Substring(cquestion.IndexOf(":") + 1);
            }
            else
            {
                if (cquestion.IndexOf(".") > 0)
                {
                    questionName = cquestion.Substring(0, cquestion.IndexOf(".") + 1);
                    questionText = cquestion.Substring(cquestion.IndexOf(".") + 1);
                }
            }
            // A category block is written only when a line is passed, which happens for the [<O
            // format; the ANSWER: format passes null.
            ToCategory(output, line);
            // Only the question text has Drive links replaced; the name is changed only by
            // removing [<br>].
            ToMultichoice(output, questionName, questionText.ReplaceDriveLink());
        }
        private static void ToCategory(StringBuilder output, string? line)
        {
            if (line != null)
            {
                string cate = GetValueC(line);
                output.AppendLine("<question type=\"category\">");
                output.AppendLine("  <category>");
                // The C=` value is appended after the fixed category prefix; a null value adds
                // nothing, so the path ends in a space.
                output.AppendLine($"     <text>$course$/Chương {cate}</text>");
                output.AppendLine("  </category>");
                output.AppendLine("</question>");
            }
        }
        private static void ToMultichoice(StringBuilder output, string name, string text)
        {
            // Leaves the question element open for the answer writers to finish. The text sits in
            // a CDATA section so HTML in it needs no escaping, and answer shuffling is turned on.
            output.AppendLine("<question type=\"multichoice\">");
            output.AppendLine("  <name>");
            output.AppendLine($"     <text>{name.Replace("[<br>]", "")}</text>");
            output.AppendLine("  </name>");
            output.AppendLine("  <questiontext format=\"html\">");
            output.AppendLine($"    <text><![CDATA[ {text} ]]></text> ");
            output.AppendLine("  </questiontext>");
            output.AppendLine("  <generalfeedback format = \"html\">");
            output.AppendLine("    <text>Câu hỏi này bản quyền thuộc Example Institute.</text> ");
            output.AppendLine("  </generalfeedback >");
            output.AppendLine("  <shuffleanswers>true</shuffleanswers>");
        }
        /// <summary>
        /// Puts a space before any '&gt;' that directly follows a non-space character, and after
        /// any '&lt;' directly followed by one, so "a&gt;b&lt;c" becomes "a &gt;b&lt; c".
        /// </summary>
        static string FixReplaceQs(string input)
        {
            // Sửa lỗi tìm kiếm >
            input = GreaterThanAfterTextRegex().Replace(input, " >");
            // Sửa lỗi tìm kiếm <
            input = LessThanBeforeTextRegex().Replace(input, "< ");
            return input;
        }
        /// <summary>
        /// Clears the lists in place, so the references the caller holds stay usable for the next
        /// question.
        /// </summary>
        public static void ResetLine(List<string> question, List<string> answersA, List<string> answersB
        , List<string> answersC, List<string> answersD)
        {
            question.Clear();
            answersA.Clear();
            answersB.Clear();
            answersC.Clear();
            answersD.Clear();
        }
        /// <summary>
        /// Tạo thư mục nếu nó chưa tồn tại
        /// </summary>
        public static void CreateFolderPath(string path)
        {
            // Kiểm tra nếu thư mục đã tồn tại
            if (!Directory.Exists(path))
            {
                // Tạo thư mục mới
                Directory.CreateDirectory(path);
                Console.WriteLine(@"Thư mục '" + path + "' đã được tạo.");
            }
        }
        /// <summary>
        /// Writes options A to D in order, joining each option's parts with &lt;br&gt;, and writes
        /// all four even when a list is empty. The caller's fraction scores A; B, C and D score 100
        /// only when valueA is "2", "3" or "4". For example "3" gives 0, 0, 100, 0, while any other
        /// value, including null, leaves B to D at 0.
        /// </summary>
        public static void CaseNotAnswer(StringBuilder output, int fraction, string valueA, List<string> answersA, List<string> answersB
                                , List<string> answersC, List<string> answersD)
        {
            output.AppendLine($"   <answer fraction=\"{fraction}\">");
            output.AppendLine($"     <text><![CDATA[{string.Join(" <br> ", answersA).ReplaceDriveLink()}]]></text>");
            output.AppendLine($"    </answer>");
            fraction = valueA == "2" ? 100 : 0;
            output.AppendLine($"   <answer fraction=\"{fraction}\">");
            output.AppendLine($"     <text><![CDATA[{string.Join(" <br> ", answersB).ReplaceDriveLink()}]]></text>");
            output.AppendLine($"    </answer>");
            fraction = valueA == "3" ? 100 : 0;
            output.AppendLine($"   <answer fraction=\"{fraction}\">");
            output.AppendLine($"     <text><![CDATA[{string.Join(" <br> ", answersC).ReplaceDriveLink()}]]></text>");
            output.AppendLine($"    </answer>");
            fraction = valueA == "4" ? 100 : 0;
            output.AppendLine($"   <answer fraction=\"{fraction}\">");
            output.AppendLine($"     <text><![CDATA[{string.Join(" <br> ", answersD).ReplaceDriveLink()}]]></text>");
            output.AppendLine($"    </answer>");
            output.AppendLine("</question>");
        }
        /// <summary>
        /// Same layout as CaseNotAnswer but keyed on a letter: A takes the caller's fraction, and
        /// B, C or D score 100 only for exactly "B", "C" or "D".
        /// </summary>
        public static void CaseWithAnswer(StringBuilder output, int fraction, string? correctAnswer
            , List<string> answersA, List<string> answersB
            , List<string> answersC, List<string> answersD)
        {
            output.AppendLine($"   <answer fraction=\"{fraction}\">");
            output.AppendLine($"     <text><![CDATA[{string.Join(" <br> ", answersA).ReplaceDriveLink()}]]></text>");
            output.AppendLine($"    </answer>");
            fraction = correctAnswer == "B" ? 100 : 0;
            output.AppendLine($"   <answer fraction=\"{fraction}\">");
            output.AppendLine($"     <text><![CDATA[{string.Join(" <br> ", answersB).ReplaceDriveLink()}]]></text>");
            output.AppendLine($"    </answer>");
            fraction = correctAnswer == "C" ? 100 : 0;
            output.AppendLine($"   <answer fraction=\"{fraction}\">");
            output.AppendLine($"     <text><![CDATA[{string.Join(" <br> ", answersC).ReplaceDriveLink()}]]></text>");
            output.AppendLine($"    </answer>");
            fraction = correctAnswer == "D" ? 100 : 0;
            output.AppendLine($"   <answer fraction=\"{fraction}\">");
            output.AppendLine($"     <text><![CDATA[{string.Join(" <br> ", answersD).ReplaceDriveLink()}]]></text>");
            output.AppendLine($"    </answer>");
            output.AppendLine("</question>");
        }
        /// <summary>
        /// Trims the line and rewrites exactly two limit notations into \lim_{{...}} form; the
        /// verbatim strings are not interpolated, so the doubled braces appear in the output. All
        /// other text is unchanged.
        /// </summary>
        public static string? ReplaceLine(string line) => line.Trim()
                            .Replace("{lim}\\below{n\\rightarrow\\infty}", @"\lim_{{n \to \infty}}")
                            .Replace(@"{lim}\below{\Delta t\rightarrow0}", @"\lim_{{\Delta t \to 0}}");

        /// <summary>
        /// Tìm các https://drive.google.com/file/d/:fileID:/view?usp=drivesdk 
        /// và thay thế bằng <![CDATA[<img src= "https://lh3.googleusercontent.com/d/:fileID:">]]>
        /// </summary>
        public static string ReplaceDriveLink(this string str)
        {
            // Scans from lastIndex. For each Drive file URL it looks for the drivesdk suffix and
            // then the drive_link suffix, takes the trimmed text between prefix and suffix as the
            // file id, and emits an image tag. Text between links is copied as is, and an empty
            // string returns empty.
            var resStr = new StringBuilder();
            int lastIndex = 0;
            while (lastIndex < str.Length)
            {
                int startIndex = str.IndexOf("https://drive.google.com/file/d/", lastIndex);
                if (startIndex == -1)
                {
                    resStr.Append(str.Substring(lastIndex));
                    break;
                }
                // Append the part of the string before the match
                resStr.Append(str.Substring(lastIndex, startIndex - lastIndex));
                // Calculate the start and end indices of the fileID
                int fileIDStartIndex = startIndex + "https://drive.google.com/file/d/".Length;
                int fileIDEndIndex = str.IndexOf("/view?usp=drivesdk", fileIDStartIndex);
                int length = "/view?usp=drivesdk".Length;
                // The second suffix is tried only when the first appears nowhere after the prefix.
                if (fileIDEndIndex == -1)
                {
                    // workspace google
                    fileIDEndIndex = str.IndexOf("/view?usp=drive_link", fileIDStartIndex);
                    length = "/view?usp=drive_link".Length;
                }
                if (fileIDEndIndex != -1)
                {
                    // Extract and trim the fileID
                    string fileId = str.Substring(fileIDStartIndex, fileIDEndIndex - fileIDStartIndex).Trim();
                    // Create the new string with the extracted fileID
                    string newString = "<img src=\"https://lh3.googleusercontent.com/d/" + fileId + "\">";
                    // Append the new string to the result
                    resStr.Append(newString);
                    // Update the last index to continue searching
                    lastIndex = fileIDEndIndex + length;
                }
                else
                {
                    // If no match found, append the remaining part of the string
                    resStr.Append(str.Substring(startIndex));
                    break;
                }
            }
            return resStr.ToString();
        }

        /// <summary>
        /// The lookbehind keeps the preceding character out of the match, so only the '&gt;' is
        /// replaced.
        /// </summary>
        [GeneratedRegex(@"(?<=[^\s])>")]
        private static partial Regex GreaterThanAfterTextRegex();

        /// <summary>
        /// The lookahead leaves the following character in place, so only the '&lt;' is replaced.
        /// </summary>
        [GeneratedRegex(@"<(?=[^\s])")]
        private static partial Regex LessThanBeforeTextRegex();

        // Dấu đáp án: a. A) c, -d. -d) - c, - c
        [GeneratedRegex(@"^(- ?)?.[.,)]?")]
        private static partial Regex AnswerMarkerRegex();
    }
}
