/*
 * Converts one image file to PDF from the command line and reports the outcome through the process
 * exit code. Main checks the options in a fixed order: source path, supported extension, output
 * path, PDF version, then log options. It stores the results in static fields that Convert and
 * CreateLog read later, so parsing must finish before Convert runs. Convert sets the version and
 * metadata on a PdfConverter, and any exception is printed and passed to CreateLog, which writes
 * only when a log path was set.
 */
#region "Imports"

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

using PdfNET;
using NETCommon;
using NETCommon.App;
using NETCommon.Security;
using NETCommon.Shell;

#endregion

namespace Image2Pdf
{
    class Program
    {
        #region "Definitions"

        /// <summary>
        /// Main returns 0 after a successful conversion, 1 when Convert reports failure, and 2 for
        /// every usage or validation problem, including /?.
        /// </summary>
        const int RetCodeSuccess = 0;
        const int RetCodeFail = 1;
        const int RetCodeInvalidOption = 2;

        /// <summary>
        /// Main fills these from the command line and Convert and CreateLog read them later; an
        /// empty string means the option was not given, and an empty log turns logging off.
        /// </summary>
        static string src = "";
        static string dst = "";
        static string title = "";
        static string subject = "";
        static string author = "";
        static string keywords = "";
        static string log = "";
        static bool appendLog = false;
          
        #endregion

        /// <summary>
        /// Runs once before Main, so the common component policy is set up before any option
        /// parsing or conversion.
        /// </summary>
        static Program()
        {
            CommonComponentPolicy.Current.Init();
        }

        [STAThread]
        static int Main(string[] args)
        {          
            // With no arguments the usage text goes to the console, while /? below shows it in a
            // dialog.
            if (args.Length == 0) // no options
            {
                PrintLine(Properties.Resources.usage);
                return RetCodeInvalidOption;
            }
            
            CommandLine command = new CommandLine(args);

            if (command.IsOptionExists("?")) // /?
            {
                MessageBox.Show(Properties.Resources.usage, "Image2Pdf", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return RetCodeInvalidOption;
            }                
      
            // Conversion mode            

            PdfVersion version = PdfVersion.PDFA_1b;

            // an input file is required            
            if (!command.IsOptionExists("src"))
            {
                PrintLine("Invalid option. No input file was specified");

                return RetCodeInvalidOption;
            }


            src = command.GetString("src", "");

            // an input file is required     
            if (string.IsNullOrEmpty(src))
            {
                PrintLine("Invalid option. No input file was specified");

                return RetCodeInvalidOption;
            }

            // check if source file exists
            if (!FileName.SafeFileExists(src))
            {
                PrintLine("The source file does not exists");
                return RetCodeInvalidOption;
            }

            // check the file extension
            string ext = Path.GetExtension(src).TrimStart('.').ToLower();

            // The extension is compared lower-cased and without its leading dot, so "photo.JPG"
            // gives "jpg" and is accepted, while a file with no extension gives "" and is
            // rejected.
            if (!new List<string>(new string[] { "tif", "tiff", "png", "jpg", "jpeg", "bmp" }).Contains(ext))
            {
                PrintLine("The source file format is not supported");
                return RetCodeInvalidOption;
            }

            // output file
            if (!command.IsOptionExists("dst") || string.IsNullOrEmpty(dst = command.GetString("dst", "")))
            {
                dst = Path.ChangeExtension(src, ".pdf");
            }

            string pdfVer = "pdfa1b";

            if (command.IsOptionExists("v"))
            {                
                // The value is matched against PdfVersion member names ignoring case, so "pdfa_1b"
                // parses to PDFA_1b, and an unknown name throws and ends with exit code 2; without
                // /v the PDF/A-1b default is kept.
                if(!string.IsNullOrEmpty(pdfVer = command.GetString("v", "pdfa1b")))
                {
                    try
                    {
                        version = (PdfVersion)Enum.Parse(typeof(PdfVersion), pdfVer, true);
                    }
                    catch
                    {
                        PrintLine("Invalid option");
                        return RetCodeInvalidOption;
                    }
                }
            }

            // log
            if (command.IsOptionExists("log"))
            {
                log = command.GetString("log", "");

                // An empty /log value takes the log path from the output file, so "scan.pdf" gives
                // "scan.log".
                if(string.IsNullOrEmpty(log))
                {
                    try
                    {
                        log = Path.ChangeExtension(dst, ".log");
                    }
                    catch
                    {
                        PrintLine("Invalid option");
                        return RetCodeInvalidOption;
                    }
                    
                    // Appending is accepted only with an explicit log path, so /la with an empty
                    // /log or with no /log is rejected.
                    if(command.IsOptionExists("la"))
                    {
                        PrintLine("Invalid option");
                        return RetCodeInvalidOption;
                    }
                }

                appendLog = command.IsOptionExists("la");
            }           
            else if (command.IsOptionExists("la"))
            {
                PrintLine("Invalid option");
                return RetCodeInvalidOption;
            }            

            // The metadata options are optional, and missing ones become empty strings.
            title = command.GetString("Title", "");
            subject = command.GetString("Subject", "");
            author = command.GetString("Author", "");
            keywords = command.GetString("Keywords", "");            
            
            // conversion
            if (!Convert(version))
            {
                PrintLine("Conversion failed");
                return RetCodeFail;
            }
            PrintLine("The conversion was successful");

            return RetCodeSuccess;
        }

        static void PrintLine(string line, params object[] args)
        {
            // Arguments are formatted only when given, so a plain message that contains braces is
            // printed as it is.
            Console.WriteLine(args.Length == 0 ? line : string.Format(line, args));
        }

        static bool Test(PdfVersion version)
        {
            try
            {
                // The second argument is 1 for either PDF/A-1 variant and 0 for any other version.
                m1.M1 MyObject = new m1.M1("2IP", ((version == PdfVersion.PDFA_1a || version == PdfVersion.PDFA_1b) ? 1 : 0), 4);
                int result = System.Convert.ToInt32(MyObject.V());

                // Only a result of 2 or 3 passes; any exception, including a result that cannot be
                // converted to an integer, yields false.
                return (result == 2 || result == 3);
            }
            catch
            {
                return false;
            }
        }
          

        static bool Convert(PdfVersion version)
        {
 	        try
            {
                // unlock the PDF library if the check succeeds
                if (Test(version))
                {
                    // Unlock runs only when Test passes; otherwise the conversion still goes ahead
                    // without it.
                    License.Unlock();
                }

                var conv = new PdfConverter();

                // PDF settings
                try
                {
                    // The settings are applied before ImageToPdf, which reads src and writes dst
                    // using them.
                    conv.PdfExportSettings.Version = version;

                    conv.PdfExportSettings.Metadata.Title = title;
                    conv.PdfExportSettings.Metadata.Subject = subject;
                    conv.PdfExportSettings.Metadata.Author = author;
                    conv.PdfExportSettings.Metadata.Keywords = keywords;

                    // Start the conversion
                    conv.ImageToPdf(src, dst);

                    return true;
                }
                catch (Exception ex)
                {
                    // This catch handles errors from the settings or the conversion itself, while
                    // the outer catch covers Test, Unlock and the converter constructor with the
                    // same message.
                    string msg = string.Format("Unknown error. Conversion failed(3). {0}", Utils.GetExceptionMessage(ex));

                    // log error
                    PrintLine(msg);
                    CreateLog(msg);

                    return false;
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("Unknown error. Conversion failed(3). {0}", Utils.GetExceptionMessage(ex));

                // log error
                PrintLine(msg);
                CreateLog(msg);

                return false;
            }      
        }

        static void CreateLog(string withText) 
        {
            try
            {
                // Nothing is written unless Main set a log path.
                if (string.IsNullOrEmpty(log)) return;

                string lineSep = "------------------------------------------------------------------------";
                StringBuilder text = new StringBuilder();
                text.AppendLine(lineSep);
                text.AppendLine(withText);

                 // Without /la an existing log file is overwritten, so it holds only the last
                 // entry: a separator line followed by the message.
                 if (appendLog)
                {
                    File.AppendAllText(log, text.ToString());
                }
                else
                {
                    File.WriteAllText(log, text.ToString());
                }       
            }     
            catch
            {
                // A failed log write is only reported on the console, so Convert still returns its
                // own result.
                PrintLine("Failed to create the log file. {0}", log);
            }     
         }
    }
}
