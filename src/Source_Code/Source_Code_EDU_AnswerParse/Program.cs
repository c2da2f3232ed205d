/*
 * Repeatedly asks for a text file of quiz questions, converts it line by line into a quiz XML
 * document, and writes that document under a fixed output folder with a timestamped name. Main
 * runs a small state machine over the filtered lines. Question text builds up until an answer
 * marker, marker lines and continuation lines fill four answer lists, and a terminator line ("[<O"
 * with "A=", or "ANSWER:") makes the StringHelper methods emit one question before all shared
 * lists are cleared. The header is appended before the loop and the closing quiz tag after it,
 * because each question writer appends only its own question.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using static ConsoleApp.StringHelper;

class Program
{
    static void Main(string[] args)
    {
        // Tạo danh sách chứa các câu hỏi và đáp án
        List<string> currentQuestion = new List<string>();
        // These lists and currentQuestion persist across lines and are emptied only by ResetLine
        // after a terminator line, so text after the last terminator is never written.
        List<string> currentAnswersA = new List<string>();
        List<string> currentAnswersB = new List<string>();
        List<string> currentAnswersC = new List<string>();
        List<string> currentAnswersD = new List<string>();
        // Points at the answer list that receives continuation lines and stays null until the
        // first answer marker.
        List<string> currentAnsInList = null;

        Console.OutputEncoding = Encoding.UTF8;
        char currentAnswerChar = '\0';
        // Only the 'a' marker sets this to false; the b, c and d markers just switch the target
        // list.
        bool isReadingQuestion = true;
        string pathFileInput = string.Empty;
        string pathFolderOut = @"C:\Log\outtext";
        // Computed once from the minute-precision timestamp; the loop before writing adds a
        // numeric suffix when that name already exists.
        string pathFileOutput = Path.Combine(pathFolderOut, $"File{DateTime.Now.ToOrIdOrExpID()}.xml");
        Console.WriteLine("FILE ĐẦU RA :" + pathFolderOut);
        while (true)
        {
            // Đọc dữ liệu từ file đầu vào .txt
            Console.WriteLine("Nhập đường dẫn file đầu vào (txt):");
            pathFileInput = Console.ReadLine() ?? "";
            Console.WriteLine("################################");
            if (!string.IsNullOrWhiteSpace(pathFileInput))
            {
                // The output folder is created as soon as a non-blank path is entered, even if the
                // input file does not exist.
                CreateFolderPath(pathFolderOut);
                if (File.Exists(pathFileInput))
                {
                    // Blank lines and any line containing <br> are dropped before parsing.
                    // ReadLines is lazy, so Count() reads the file once to reject empty input and
                    // the foreach reads it again.
                    var lines = File.ReadLines(pathFileInput).Where(line => !string.IsNullOrWhiteSpace(line) && !line.Contains("<br>"));
                    if (lines.Count() > 0)
                    {
                        StringBuilder outputQuiz = new StringBuilder();
                        outputQuiz.AppendLine(MASTER_TAG);
                        outputQuiz.AppendLine(QUIZ_TAG);
                        foreach (var l in lines)
                        {
                            // ReplaceLine trims the line, so the prefix tests below see it without
                            // leading spaces.
                            string line = ReplaceLine(l);
                            // [<O]
                            if (line.StartsWith("[<O") && line.Contains("A="))
                            {
                                // add text to case 1
                                AddQuestion(outputQuiz, currentQuestion, line);
                                // add anwsers
                                string valueA = GetValueA(line);
                                // The A= value is a digit from 1 to 4 naming the correct option,
                                // and only "1" scores option A. A missing value yields null, which
                                // leaves every option at 0.
                                int fractionA = valueA == "1" ? 100 : 0;
                                CaseNotAnswer(outputQuiz, fractionA, valueA, currentAnswersA, currentAnswersB, currentAnswersC, currentAnswersD);
                                // reset ans
                                ResetLine(currentQuestion, currentAnswersA, currentAnswersB, currentAnswersC, currentAnswersD);
                                isReadingQuestion = true;
                                currentAnswerChar = '\0';
                                currentAnsInList = null;
                            }
                            // case 2 ANSWER:
                            else if (line.StartsWith("ANSWER:"))
                            {
                                // add text to case 2
                                AddQuestion(outputQuiz, currentQuestion, null);
                                // add anwsers 
                                string correctAnswer = line.Substring("ANSWER:".Length).Trim();
                                // The comparison is case-sensitive, and CaseWithAnswer tests "B",
                                // "C" and "D" the same way, so a lowercase letter leaves every
                                // fraction at 0.
                                int fractionA = correctAnswer == "A" ? 100 : 0;
                                CaseWithAnswer(outputQuiz, fractionA, correctAnswer, currentAnswersA, currentAnswersB, currentAnswersC, currentAnswersD);
                                ResetLine(currentQuestion, currentAnswersA, currentAnswersB, currentAnswersC, currentAnswersD);
                                isReadingQuestion = true;
                                currentAnswerChar = '\0';
                                currentAnsInList = null;
                            }
                            // Check start answers format .a. .b. .c. .d.
                            else if (IsAnswerStart(line, 'a'))
                            {
                                // From here on, unmarked lines go to the current answer list
                                // instead of the question.
                                currentAnswerChar = 'A';
                                currentAnsInList = currentAnswersA;
                                isReadingQuestion = false;
                                AddAnswer(line, currentAnswersA);
                            }
                            else if (IsAnswerStart(line, 'b'))
                            {
                                currentAnswerChar = 'B';
                                currentAnsInList = currentAnswersB;
                                AddAnswer(line, currentAnswersB);
                            }
                            else if (IsAnswerStart(line, 'c'))
                            {
                                currentAnswerChar = 'C';
                                currentAnsInList = currentAnswersC;
                                AddAnswer(line, currentAnswersC);
                            }
                            else if (IsAnswerStart(line, 'd'))
                            {
                                currentAnswerChar = 'D';
                                currentAnsInList = currentAnswersD;
                                AddAnswer(line, currentAnswersD);
                            }
                            else
                            {
                                // Before the 'a' marker, each unmarked line is a separate question
                                // part; AddQuestion later joins the parts.
                                if (isReadingQuestion && !string.IsNullOrWhiteSpace(line))
                                {
                                    // Thêm từng phần của câu hỏi
                                    currentQuestion.Add(line.Trim());
                                }
                                // After the 'a' marker, an unmarked line continues the option
                                // chosen by the last marker.
                                if (currentAnsInList != null && !string.IsNullOrWhiteSpace(line)
                                    && !line.StartsWith("ANSWER:") && isReadingQuestion == false)
                                {
                                    currentAnsInList.Add(line.Trim());
                                }
                            }
                        }
                        // Closes the quiz element opened before the loop; each question was
                        // already closed by its answer writer.
                        outputQuiz.AppendLine(END_QUIZ_TAG);
                        // Không ghi đè file đã tạo trước đó
                        for (int i = 1; File.Exists(pathFileOutput); i++)
                        {
                            // Each pass rebuilds the name from the current time with suffix i, for
                            // example File<stamp>_1.xml and then _2, until an unused name is
                            // found.
                            pathFileOutput = Path.Combine(pathFolderOut, $"File{DateTime.Now.ToOrIdOrExpID()}_{i}.xml");
                        }
                        File.WriteAllText(pathFileOutput, outputQuiz.ToString(), Encoding.UTF8);
                        outputQuiz = null;
                        Console.WriteLine(@"File trong Thư mục đã được tạo.'" + pathFileOutput + "' ");
                        Console.WriteLine("################################");
                    }
                    else
                    {
                        Console.WriteLine("File lỗi hoặc không có dữ liệu !.");
                    }
                }
                else
                {
                    Console.WriteLine("File không tồn tại.");
                }
            }
            else
            {
                Console.WriteLine("Đường dẫn file không hợp lệ !");
            }
            Console.WriteLine("Tiếp tục!? ==== y/n");
            string retry = Console.ReadLine() ?? "";
            if (retry == "y")
            {
                continue;
            }
            else if (retry == "n")
            {
                // Only "n" ends the program; "y" or any other reply starts another round.
                Environment.Exit(0);
            }
        }
    }
}
