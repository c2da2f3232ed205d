/*
 * Tests a console program that converts text quizzes into XML question files. Most tests launch
 * the built program through RunProgram, answer its prompts on standard input, then check the
 * console text and any File*.xml files it wrote. The last three tests call StringHelper members
 * directly. Each run gets its own temporary folder, and the quiz path is injected into the answers
 * at run time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using ConsoleApp;
using Xunit;

public class QuizTests
{
    // Starts the built program as a user does: input file and answers on standard input, in a fresh folder.
    static (int exitCode, string output, string[] xml) RunProgram(string? quizText, params string[] answers)
    {
        string workDir = Directory.CreateTempSubdirectory("quiz").FullName;
        string quizPath = Path.Combine(workDir, "quiz.txt");
        if (quizText != null)
        {
            File.WriteAllText(quizPath, quizText);
        }
        // The program is the assembly that holds StringHelper, started through the dotnet host so
        // the test runs the same build it references.
        var start = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = workDir,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            StandardOutputEncoding = Encoding.UTF8,
        };
        start.ArgumentList.Add(typeof(StringHelper).Assembly.Location);
        using var process = Process.Start(start)!;
        foreach (string answer in answers)
        {
            // The "{quiz}" token lets a test refer to the quiz file before its temporary path is
            // known.
            process.StandardInput.WriteLine(answer.Replace("{quiz}", quizPath));
        }
        // Closing standard input ends the answer stream, so a program still waiting for input
        // reads end-of-input and does not wait forever.
        process.StandardInput.Close();
        // Output is read fully before waiting for exit, because a child blocked on a full output
        // pipe would never exit.
        string output = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(60000), "the program did not end");
        // Path.Combine returns the second argument alone when it is rooted, as on Windows;
        // otherwise it becomes a folder under workDir.
        string outFolder = Path.Combine(workDir, @"C:\Log\outtext");
        // A missing folder gives an empty array, so tests can assert that no file was written.
        string[] files = Directory.Exists(outFolder) ? Directory.GetFiles(outFolder, "File*.xml") : new string[0];
        Array.Sort(files);
        // Line endings are normalized to "\n" so the expected strings match on every platform.
        return (process.ExitCode, output, Array.ConvertAll(files, file => File.ReadAllText(file).Replace("\r\n", "\n")));
    }

    [Fact]
    public void ConvertsChapterFormatWithCategoryBeforeEachQuestion()
    {
        string quiz = string.Join("\n",
            @"Câu 1: Tính {lim}\below{n\rightarrow\infty} 1/n",
            "https://drive.google.com/file/d/IMG1/view?usp=drivesdk",
            "a. 0", "b. 1", "dòng tiếp", "c. 2", "d. 3",
            "[<O A=`1` C=`3`>]",
            "Câu 2: Thủ đô?",
            "A) Huế", "B) Hà Nội", "- c, Vinh", "-d) Hội An",
            "[<O A=`2` C=`5`>]");
        // The answers convert the file, choose "y" to continue, convert it again, then choose "n",
        // so two identical files are expected.
        var (exitCode, _, xmls) = RunProgram(quiz, "{quiz}", "y", "{quiz}", "n");

        Assert.Equal(0, exitCode);
        Assert.Equal(2, xmls.Length);
        Assert.Equal(xmls[0], xmls[1]);
        string xml = xmls[0];
        // The file starts with a UTF-8 byte order mark, and C=`3` in the first marker line becomes
        // the category "Chương 3".
        Assert.StartsWith("\uFEFF<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<quiz>\n<question type=\"category\">\n  <category>\n     <text>$course$/Chương 3</text>", xml);
        Assert.Contains("<text>Câu 1:</text>", xml);
        // The Drive share link becomes an image URL, and the {lim}\below form is rewritten as a
        // LaTeX limit.
        Assert.Contains(@"<![CDATA[  Tính \lim_{{n \to \infty}} 1/n </br> <img src=""https://lh3.googleusercontent.com/d/IMG1""> ]]>", xml);
        Assert.Contains("<answer fraction=\"100\">\n     <text><![CDATA[0]]>", xml);
        // A line that starts with no answer letter is joined to the answer before it with "<br>".
        Assert.Contains("<answer fraction=\"0\">\n     <text><![CDATA[1 <br> dòng tiếp]]>", xml);
        Assert.Contains("$course$/Chương 5</text>\n  </category>\n</question>\n<question type=\"multichoice\">\n  <name>\n     <text>Câu 2:</text>", xml);
        Assert.Contains("<answer fraction=\"0\">\n     <text><![CDATA[Huế]]>", xml);
        Assert.Contains("<answer fraction=\"100\">\n     <text><![CDATA[Hà Nội]]>", xml);
        Assert.Contains("<![CDATA[Vinh]]>", xml);
        Assert.Contains("<![CDATA[Hội An]]>", xml);
        // The split count minus one counts the matches, so exactly one correct answer is allowed
        // per question.
        Assert.Equal(2, xml.Split("fraction=\"100\"").Length - 1);
        Assert.EndsWith("</question>\n</quiz>\n", xml);
    }

    [Fact]
    public void ConvertsAnswerFormatWithoutCategory()
    {
        string quiz = string.Join("\n",
            "Question 1: What is 2+2?", "Pick one.",
            "A. 3", "B. 4", "C. 5", "D. 6",
            "ANSWER: B",
            "Largest planet?",
            "A. Earth", "B. Mars", "C. Venus", "D. Jupiter",
            "ANSWER: D");
        // In this format "ANSWER: B" marks the correct option, and no category element is
        // expected.
        var (exitCode, _, xmls) = RunProgram(quiz, "{quiz}", "n");

        Assert.Equal(0, exitCode);
        string xml = Assert.Single(xmls);
        Assert.DoesNotContain("category", xml);
        Assert.Contains("<text>Question 1:</text>", xml);
        Assert.Contains("<![CDATA[  What is 2+2? </br> Pick one. ]]>", xml);
        Assert.Contains("<![CDATA[ Largest planet? ]]>", xml);
        Assert.Contains("<answer fraction=\"100\">\n     <text><![CDATA[4]]>", xml);
        Assert.Contains("<answer fraction=\"100\">\n     <text><![CDATA[Jupiter]]>", xml);
        Assert.Equal(2, xml.Split("fraction=\"100\"").Length - 1);
        Assert.Equal(2, xml.Split("<question type=\"multichoice\">").Length - 1);
    }

    [Fact]
    public void TellsTheUserAboutBadInputAndAsksAgain()
    {
        // The empty path, the missing file and a file holding only blanks and "<br>" each produce
        // one error, and a "y" after each asks for a new path.
        var (exitCode, output, xml) = RunProgram(" \n<br> only\n\n", "", "y", "/no/such/file.txt", "y", "{quiz}", "n");

        Assert.Equal(0, exitCode);
        Assert.Empty(xml);
        int empty = output.IndexOf("Đường dẫn file không hợp lệ !");
        int missing = output.IndexOf("File không tồn tại.");
        int noData = output.IndexOf("File lỗi hoặc không có dữ liệu !.");
        // The three messages must appear in input order.
        Assert.True(empty >= 0 && missing > empty && noData > missing, output);
        Assert.Equal(3, output.Split("Nhập đường dẫn file đầu vào (txt):").Length - 1);
    }

    [Fact]
    public void IsAnswerStartAcceptsAnswerPrefixesOnly()
    {
        // A dot, parenthesis or comma may follow the letter, and a leading dash with or without a
        // space is allowed.
        Assert.True(StringHelper.IsAnswerStart("a. x", 'a'));
        Assert.True(StringHelper.IsAnswerStart("B) x", 'b'));
        Assert.True(StringHelper.IsAnswerStart("c, x", 'c'));
        Assert.True(StringHelper.IsAnswerStart("-d. x", 'd'));
        Assert.True(StringHelper.IsAnswerStart("- c, x", 'c'));
        // A question line that happens to contain "c." is not taken as an answer.
        Assert.False(StringHelper.IsAnswerStart("Câu 3: Chọn c.", 'c'));
        Assert.False(StringHelper.IsAnswerStart("b. x", 'a'));
    }

    [Fact]
    public void ReplaceDriveLinkHandlesDriveLinkFormAndLeavesOtherLinks()
    {
        Assert.Equal("Xem <img src=\"https://lh3.googleusercontent.com/d/ID9\"> nhé",
            "Xem https://drive.google.com/file/d/ID9/view?usp=drive_link nhé".ReplaceDriveLink());
        // A Drive link without the view ending is left unchanged.
        string noEnd = "Xem https://drive.google.com/file/d/ID9/edit";
        Assert.Equal(noEnd, noEnd.ReplaceDriveLink());
    }

    [Fact]
    public void AddQuestionSplitsAtDotWithoutColon()
    {
        var output = new StringBuilder();
        // A null third argument gives a question with no category block.
        StringHelper.AddQuestion(output, new List<string> { "Câu 7. Hai cộng hai bằng mấy?" }, null);

        string xml = output.ToString();
        Assert.Contains("<text>Câu 7.</text>", xml);
        Assert.Contains("<![CDATA[  Hai cộng hai bằng mấy? ]]>", xml);
        Assert.DoesNotContain("category", xml);
    }
}
