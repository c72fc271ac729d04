/*
 * Tests the convertdocx program end to end by running its built assembly as a child process and
 * checking what it prints and which files it leaves. Each test builds small .docx packages by hand
 * inside a temp folder owned by the test instance. xUnit makes a new instance for every test, so
 * every test gets its own folder, and Dispose removes it. Holds then looks for paragraph text
 * inside the converted bytes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;
namespace CMD.Tests
{
    // Each test runs the built program as its own process: Program keeps its file list in a static
    // array that is never cleared, so it converts once per process.
    public class ProgramTests : IDisposable
    {
        // Lower case, since the program lowercases the paths it is given.
        readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "convertdocx-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            // The delete is recursive, so it also removes subfolders that conversions create, such
            // as "new".
            Directory.Delete(Folder, true);
        }

        string Run(params string[] args)
        {
            // Only standard output is captured, because every assertion reads the program's
            // printed messages from it.
            ProcessStartInfo Info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = Folder };
            Info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "convertdocx.dll"));
            foreach (string arg in args)
                Info.ArgumentList.Add(arg);
            using (Process Program = Process.Start(Info))
            {
                // Output is read to the end before WaitForExit, so the child cannot stall on a
                // full output pipe while the test waits for it to exit.
                string Output = Program.StandardOutput.ReadToEnd();
                Program.WaitForExit();
                return Output;
            }
        }

        /// <summary>
        /// Writes the three parts a minimal Word package needs: content types, a package
        /// relationship pointing at word/document.xml, and the body. For example, ("letter.docx",
        /// "First paragraph", "Second paragraph") yields a body with two w:p elements. Paragraph
        /// text is inserted without escaping, so callers pass text free of XML special characters.
        /// </summary>
        string WriteDocx(string name, params string[] paragraphs)
        {
            string Docx = Path.Combine(Folder, name);
            using (ZipArchive Zip = ZipFile.Open(Docx, ZipArchiveMode.Create))
            {
                Add(Zip, "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
                Add(Zip, "_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
                StringBuilder Body = new StringBuilder();
                foreach (string paragraph in paragraphs)
                    Body.Append("<w:p><w:r><w:t>" + paragraph + "</w:t></w:r></w:p>");
                Add(Zip, "word/document.xml", "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>" + Body + "</w:body></w:document>");
            }
            return Docx;
        }

        static void Add(ZipArchive zip, string name, string text)
        {
            // Disposing the writer closes the entry stream before the next entry is created,
            // because a ZipArchive in Create mode allows only one open entry at a time.
            using (StreamWriter Writer = new StreamWriter(zip.CreateEntry(name).Open()))
                Writer.Write(text);
        }

        static bool Holds(byte[] data, string text)
        {
            // Word 97 keeps a piece's text either as 8-bit or as UTF-16 characters.
            string Data = Convert.ToHexString(data);
            // The bytes are compared as hex strings, so String.Contains can serve as the byte
            // search. For "Report", the 8-bit form is 5265706F7274 and the UTF-16 form is
            // 520065007000...
            return Data.Contains(Convert.ToHexString(Encoding.Latin1.GetBytes(text))) || Data.Contains(Convert.ToHexString(Encoding.Unicode.GetBytes(text)));
        }

        [Fact]
        public void FewerThanThreeArgumentsPrintsUsage()
        {
            // Two arguments are one short of the three the program requires.
            Assert.Contains("Usage: convertdocx.exe /f filename.docx filename.doc", Run("/f", "a.docx"));
        }

        [Fact]
        public void ConvertsOneFileIntoANewFolder()
        {
            string Source = WriteDocx("letter.docx", "First paragraph", "Second paragraph");
            // The "new" folder does not exist yet, so the program must create it.
            string Target = Path.Combine(Folder, "new", "letter.doc");

            Assert.Contains("Conversion complete!", Run("/f", Source, Target));

            byte[] Doc = File.ReadAllBytes(Target);
            // D0 CF 11 E0 begins the compound file signature that Word 97 .doc files start with.
            Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, Doc[..4]);
            Assert.True(Holds(Doc, "First paragraph") && Holds(Doc, "Second paragraph"));
        }

        [Fact]
        public void RefusalsAndFailuresLeaveNoTarget()
        {
            string Source = WriteDocx("good.docx", "Text");
            string Target = Path.Combine(Folder, "out.doc");
            string NotWord = Path.Combine(Folder, "notword.docx");
            File.WriteAllText(NotWord, "plain text, not a Word file");

            Assert.Contains("Source file does not exist!", Run("/f", Path.Combine(Folder, "missing.docx"), Target));
            Assert.Contains("Invalid target file name!", Run("/f", Source, Path.Combine(Folder, "out.txt")));
            Assert.Contains("Invalid Parameter name.", Run("/x", Source, Target));
            // A fourth argument with a value other than 0 or 1 is refused as a parameter.
            Assert.Contains("Invalid Parameter name.", Run("/f", Source, Target, "/OVERWRITETABLE=2"));
            // The message names the source without its extension.
            Assert.Contains("notword file failed to convert!", Run("/f", NotWord, Target));
            // None of the refused or failed runs may leave out.doc or any other out.* file.
            Assert.Empty(Directory.GetFiles(Folder, "out.*"));
        }

        [Fact]
        public void OverwriteTableKeepsOrReplacesAnExistingTarget()
        {
            string Source = WriteDocx("report.docx", "Report");
            string Target = Path.Combine(Folder, "report.doc");
            File.WriteAllText(Target, "old");

            Run("/f", Source, Target, "/OVERWRITETABLE=0");
            Assert.Equal("old", File.ReadAllText(Target));
            // An extra fifth argument does not change the keep decision.
            Run("/f", Source, Target, "/OVERWRITETABLE=0", "extra");
            Assert.Equal("old", File.ReadAllText(Target));
            Run("/f", Source, Target, "/OVERWRITETABLE=1");
            Assert.True(Holds(File.ReadAllBytes(Target), "Report"));
        }

        [Fact]
        public void FolderModeIsRefusedWithoutRegistration()
        {
            WriteDocx("a.docx", "A");
            string Output = Run("/d", Folder, Path.Combine(Folder, "out"));

            Assert.Contains("The trial version can not convert all Word Files in folder", Output);
            // Refusing folder mode must happen before the output folder is created.
            Assert.False(Directory.Exists(Path.Combine(Folder, "out")));
        }
    }
}
