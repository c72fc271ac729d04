/*
 * Converts .docx Word files to the older .doc format from the command line, either one file (/f)
 * or every .docx in a folder (/d). Main runs a fixed sequence: read a license value from the
 * current user's registry, then validate and lower-case the arguments into static fields. It then
 * collects source paths into the shared Path array, creates the target folder and converts each
 * path with DocIO. The steps share data only through the static fields, so each depends on the
 * earlier ones having run. Folder mode is refused unless the registry value matches a fixed
 * string.
 */
using System;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIO;
namespace CMD
{
    class Program
    {
        /// <summary>
        /// Filled by CheckRegister from the registry, and left empty when the key or value is
        /// absent, which CheckArguments treats as the trial case.
        /// </summary>
        public static string License = "";
        /// <summary>
        /// Source paths are stored contiguously from index 0, because Convert stops at the first
        /// null slot.
        /// </summary>
        static string[] Path = new string[100000];
        /// <summary>
        /// Para1 to Para4 hold the lower-cased arguments: mode, source, target and the optional
        /// overwrite switch, which is empty when not given.
        /// </summary>
        static string Para1;
        static string Para2;
        static string Para3;
        static string Para4;
        static void Main(string[] args)
        {
            // With fewer than three arguments the program only prints usage; a fourth argument is
            // optional.
            if (args.Length < 3)
            {
                InvalidArguments();
            }
            else
            {
                // The registry read must come before CheckArguments, which reads License when
                // checking /d.
                CheckRegister();
                if(!CheckArguments(args))return;
                GetFiles();
                if (!CreateDirectory()) return;
                Convert();
                System.Console.WriteLine("Conversion complete!");
            }
        }
        /// <summary>
        /// Opens Software under the current user, then a tool subkey, then a product subkey, and
        /// copies its Setup value into License. Any exception is swallowed and leaves License
        /// unchanged, including the one from calling ToString on a missing value.
        /// </summary>
        private static void CheckRegister()
        {
            try
            {
                Microsoft.Win32.RegistryKey Regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true);
                Microsoft.Win32.RegistryKey TempRegkey = Regkey.OpenSubKey("Excel-Tool", true);
                if (TempRegkey != null)
                {
                    TempRegkey = TempRegkey.OpenSubKey("Convert Docx to Doc");
                    if (TempRegkey != null)
                        License = TempRegkey.GetValue("Setup").ToString();
                }
            }
            catch (Exception) { }
        }
        private static void InvalidArguments()
        {
            System.Console.WriteLine("");
            System.Console.WriteLine("Usage: convertdocx.exe /f filename.docx filename.doc");
            System.Console.WriteLine("");
            System.Console.WriteLine("Parameter:");
            System.Console.WriteLine("/f             \t  Convert one Word File.");
            System.Console.WriteLine("/d             \t  Convert all Word Files in folder.");
            System.Console.WriteLine("filename.docx  \t  Source Docx file.");
            System.Console.WriteLine("filename.doc   \t  Target Doc file.");            
            System.Console.WriteLine("/OVERWRITETABLE=1 Overwrite existing Word File.");
            System.Console.WriteLine("/OVERWRITETABLE=0 Do not overwrite existing Word File.");
            System.Console.WriteLine("");
            System.Console.WriteLine("Examples:");
            System.Console.WriteLine("convertdocx.exe /f C:\\Downloads\\Word2007.docx D:\\test.doc");
            System.Console.WriteLine("Annotation: Convert Word2007.docx TO test.doc");
            System.Console.WriteLine("");
            System.Console.WriteLine("convertdocx.exe /d C:\\Downloads\\ D:\\File /OVERWRITETABLE=0");
            System.Console.WriteLine("Annotation: Convert all Word Files in 'C:\\Downloads' folder To 'D:\\File' folder.");
        }
        private static bool CheckArguments(string[] args)
        {
            // Paths are stored lower-cased here, and every later file operation uses them in that
            // form.
            Para1 = args[0];
            Para2 = args[1];
            Para3 = args[2];
            Para1 = Para1.ToLower();
            Para2 = Para2.ToLower();
            Para3 = Para3.ToLower();
            Para4 = "";
            if (args.Length >= 4)
            {
                Para4 = args[3];
                Para4 = Para4.ToLower();
            }

            if (Para1 != "/f" & Para1 != "/d")
            {
                System.Console.WriteLine("Invalid Parameter name.");
                System.Console.WriteLine("Examples: ");
                System.Console.WriteLine("/f                     Convert one Word File.");
                System.Console.WriteLine("/d                     Convert all Word Files in folder.");
                return false;
            }

            if (Para1 == "/f")
            {
                if (!System.IO.File.Exists(Para2))
                {
                    System.Console.WriteLine("Source file does not exist!");
                    return false;
                }

                // In /f mode only the target's extension is checked, so out.DOC passes but
                // out.docx fails.
                if (System.IO.Path.GetExtension(Para3).ToLower() != ".doc")
                {
                    System.Console.WriteLine("Invalid target file name!");
                    return false;
                }
            }
            else
            {
                // Folder mode needs License to equal this exact string; otherwise the trial
                // message is printed and the run stops.
                if (License != "LICENSE_KEY_PLACEHOLDER")
                {
                    System.Console.WriteLine("The trial version can not convert all Word Files in folder, and the registered ones unlimited.");
                    return false;
                }
                if (!System.IO.Directory.Exists(Para2))
                {
                    System.Console.WriteLine("Source Folder does not exist!");
                    return false;
                }
            }

            // Any fourth argument other than the two overwrite forms aborts the run. When it is
            // absent, existing targets are overwritten, since Convert skips them only for =0.
            if (Para4 != "")
            {
                if (Para4 != "/overwritetable=1" & Para4 != "/overwritetable=0")
                {
                    System.Console.WriteLine("Invalid Parameter name.");
                    System.Console.WriteLine("Examples: ");
                    System.Console.WriteLine("/OVERWRITETABLE=1      Overwrite existing Word File.");
                    System.Console.WriteLine("/OVERWRITETABLE=0      Do not overwrite existing Word File.");
                    return false;
                }
            }
            return true;
        }
        private static void GetFiles()
        {
            if (Para1 == "/f")
            {
                Path[0]=Para2;
            }
            else
            {
                // n counts the .docx files found directly in the folder (not subfolders) and is
                // the next free slot in Path.
                long n=0;
                System.IO.DirectoryInfo SourceFolderInfo = new System.IO.DirectoryInfo(Para2);
                foreach (System.IO.FileInfo fileInfo in SourceFolderInfo.GetFiles("*.docx"))
                {
                    Path[n] = fileInfo.FullName;
                    n++;
                }
            }
        }
        private static bool CreateDirectory()
        {
            try
            {
                if (Para1 == "/d")
                {
                    if (!System.IO.Directory.Exists(Para3))
                        System.IO.Directory.CreateDirectory(Para3);
                }
                if (Para1 == "/f")
                {
                    // GetDirectoryName gives an empty string for a bare name like out.doc, so
                    // nothing is created and the file is written relative to the current
                    // directory.
                    string Tempath = System.IO.Path.GetDirectoryName(Para3);
                    if (!string.IsNullOrEmpty(Tempath) && !System.IO.Directory.Exists(Tempath))
                        System.IO.Directory.CreateDirectory(Tempath);
                }
            }
            catch (Exception)
            {
                System.Console.WriteLine("Failed to create target folder!");
                return false;
            }
            return true;
        }
        private static bool Convert()
        {
            string TempTitle = "";
            string FailInfo = "";
            string ToFile = Para3;
            // A single WordDocument is reused, and each iteration closes it before the next Open.
            WordDocument document = new WordDocument();
            for (int i = 0; Path[i] != null; i++)
            {
                try
                {
                    // FailInfo is set before Open so a failure in Open, Save or Close still
                    // reports the source file name; it is reset after printing so the next failure
                    // starts fresh.
                    FailInfo = TempTitle = System.IO.Path.GetFileNameWithoutExtension(Path[i]);
                    document.Open(Path[i], FormatType.Docx);
                    // In /d mode the target is rebuilt per file, so c:\in\report.docx with target
                    // d:\out becomes d:\out\report.doc. In /f mode ToFile stays Para3.
                    if (Para1 == "/d")
                    {
                        ToFile = Para3;
                        ToFile += "\\";
                        ToFile += TempTitle;
                        ToFile += ".doc";
                    }
                    // With =0, an existing target is skipped after closing the opened document,
                    // and nothing is printed for it.
                    if (Para4 == "/overwritetable=0" && System.IO.File.Exists(ToFile))
                    {
                        document.Close();
                        continue;
                    }
                    document.Save(ToFile, FormatType.Doc);
                    document.Close();
                }
                catch (Exception)
                {
                    // A failure is reported for that file only, and the loop moves on to the next
                    // path.
                    FailInfo += " file failed to convert!";
                    System.Console.WriteLine(FailInfo);
                    FailInfo = "";
                }
            }
            return true;
        }
    }
}
