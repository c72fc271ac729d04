// Stand-in for Syncfusion's DocIO library: WordDocument hands the conversion on to LibreOffice
// Writer, run as "soffice --headless --convert-to".
using System;
using System.Diagnostics;
using System.IO;
namespace Syncfusion.DocIO.DLS
{
    public class WordDocument
    {
        string Source;
        FormatType SourceType;
        public void Open(string path, FormatType type)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("Source file does not exist.", path);
            Source = Path.GetFullPath(path);
            SourceType = type;
        }
        public void Save(string path, FormatType type)
        {
            // Each run gets a folder of its own for its output and its soffice profile: two runs
            // sharing the default profile lose one conversion silently.
            string Work = Path.Combine(Path.GetTempPath(), "docio-" + Guid.NewGuid().ToString("N"));
            string OutDir = Path.Combine(Work, "out");
            try
            {
                ProcessStartInfo Info = new ProcessStartInfo("soffice");
                Info.ArgumentList.Add("-env:UserInstallation=" + new Uri(Path.Combine(Work, "profile")).AbsoluteUri);
                Info.ArgumentList.Add("--headless");
                Info.ArgumentList.Add("--infilter=" + Filter(SourceType));
                Info.ArgumentList.Add("--convert-to");
                Info.ArgumentList.Add(Extension(type) + ":" + Filter(type));
                Info.ArgumentList.Add("--outdir");
                Info.ArgumentList.Add(OutDir);
                Info.ArgumentList.Add(Source);
                Info.RedirectStandardOutput = true;
                Info.RedirectStandardError = true;
                string Output;
                using (Process Soffice = Process.Start(Info))
                {
                    var Errors = Soffice.StandardError.ReadToEndAsync();
                    Output = Soffice.StandardOutput.ReadToEnd() + Errors.Result;
                    Soffice.WaitForExit();
                }
                // soffice exits 0 even when it cannot load the source, so the result file is the
                // only sign of success.
                string Result = Path.Combine(OutDir, Path.GetFileNameWithoutExtension(Source) + "." + Extension(type));
                if (!File.Exists(Result))
                    throw new IOException("soffice wrote no file: " + Output.Trim());
                File.Move(Result, path, true);
            }
            finally
            {
                if (Directory.Exists(Work))
                    Directory.Delete(Work, true);
            }
        }
        public void Close()
        {
            Source = null;
        }
        static string Filter(FormatType type)
        {
            return type == FormatType.Docx ? "MS Word 2007 XML" : "MS Word 97";
        }
        static string Extension(FormatType type)
        {
            return type == FormatType.Docx ? "docx" : "doc";
        }
    }
}
