/*
 * Runs the built Image2Pdf.exe under mono as a child process, each test in a fresh temporary
 * folder, and checks its exit code, its standard output and the PDFs read back with PDFsharp.
 * xUnit builds a new instance for each test, so the constructor makes the folder and Dispose
 * deletes it with its contents. Start sets the child's working directory to that folder, so
 * relative /src, /dst and /log paths resolve inside it. The tests expect exit code 0 on success, 1
 * on a failed conversion and 2 for usage or invalid options.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Image2Pdf.Tests
{
    /// <summary>Runs the built Image2Pdf.exe with mono, as a user does, in a folder of its own.</summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The test assembly's output folder, where the exe must sit beside it.
        /// </summary>
        static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Image2Pdf.exe");
        /// <summary>
        /// The GUID keeps tests that run at the same time from sharing files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "Image2PdfTests-" + Guid.NewGuid());

        public ProgramTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        Process Start(string file, string args)
        {
            // UseShellExecute must be false to redirect output; standard error is not captured, so
            // checked messages must come on standard output.
            var info = new ProcessStartInfo(file, args)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            return Process.Start(info);
        }

        (int exit, string output) Run(string args)
        {
            // The exe path is quoted so a folder with spaces stays one argument; args are passed
            // on unchanged.
            using (Process process = Start("mono", "\"" + Exe + "\" " + args))
            {
                // Reading to the end before WaitForExit keeps the child from blocking on a full
                // output pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        void Image(string name, ImageFormat format)
        {
            // A 40 by 30 single-colour bitmap is enough to give a real, decodable file in each
            // format.
            using (var bitmap = new Bitmap(40, 30))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.SteelBlue);
                }
                bitmap.Save(Path.Combine(dir, name), format);
            }
        }

        PdfDocument Pdf(string name)
        {
            return PdfReader.Open(Path.Combine(dir, name), PdfDocumentOpenMode.Import);
        }

        [Fact]
        public void NoOptionsPrintsUsage()
        {
            var (exit, output) = Run("");

            Assert.Equal(2, exit);
            Assert.Contains("/src:", output);
        }

        [Fact]
        public void HelpOptionShowsDialogUntilClosed()
        {
            // xdotool waits for a window titled Image2Pdf and presses Return in the first one
            // found; this needs an X display.
            using (Process program = Start("mono", "\"" + Exe + "\" /?"))
            using (Process xdotool = Start("xdotool", "search --sync --name Image2Pdf key --window %1 Return"))
            {
                Assert.True(xdotool.WaitForExit(60000), "no Image2Pdf dialog");
                Assert.True(program.WaitForExit(30000), "the dialog stayed open");
                Assert.Equal(2, program.ExitCode);
            }
        }

        [Fact]
        public void ConvertsWithDstAndMetadataWhileLocked()
        {
            Image("photo.png", ImageFormat.Png);

            var (exit, output) = Run("/src:photo.png /dst:out.pdf /Title:Holiday /Subject:Sea /Author:Ann /Keywords:beach");

            Assert.Equal(0, exit);
            Assert.Contains("The conversion was successful", output);
            using (PdfDocument pdf = Pdf("out.pdf"))
            {
                Assert.Equal(1, pdf.PageCount);
                Assert.Equal("Holiday", pdf.Info.Title);
                Assert.Equal("Sea", pdf.Info.Subject);
                Assert.Equal("Ann", pdf.Info.Author);
                Assert.Equal("beach", pdf.Info.Keywords);
                // the licence check refuses, so the library stays locked
                Assert.Contains("evaluation copy", pdf.Info.Creator);
            }
        }

        [Fact]
        public void ConvertsEachFormatBesideTheImage()
        {
            // Upper and mixed case extensions check that the format is recognised ignoring case.
            Image("a.TIF", ImageFormat.Tiff);
            Image("b.Jpg", ImageFormat.Jpeg);
            Image("c.bmp", ImageFormat.Bmp);
            Image("d.tiff", ImageFormat.Tiff);
            Image("e.JPEG", ImageFormat.Jpeg);

            Assert.Equal(0, Run("/src:a.TIF").exit);
            // An empty /dst: is expected to still write b.pdf beside the image.
            Assert.Equal(0, Run("/src:b.Jpg /dst:").exit);
            Assert.Equal(0, Run("/src:c.bmp").exit);
            Assert.Equal(0, Run("/src:d.tiff").exit);
            Assert.Equal(0, Run("/src:e.JPEG").exit);

            foreach (string pdf in new[] { "a.pdf", "b.pdf", "c.pdf", "d.pdf", "e.pdf" })
            {
                using (PdfDocument document = Pdf(pdf))
                {
                    Assert.Equal(1, document.PageCount);
                }
            }
        }

        [Fact]
        public void VersionOption()
        {
            Image("photo.png", ImageFormat.Png);

            // The lower-case version name is expected to be accepted, and an empty /v: to give the
            // default.
            Assert.Equal(0, Run("/src:photo.png /dst:v15.pdf /v:pdf_1_5").exit);
            Assert.Equal(0, Run("/src:photo.png /dst:default.pdf /v:").exit);
            var (exit, output) = Run("/src:photo.png /v:PDF_9");

            // PDF_1_5 is the second enum member, so the version is 14 + 1 = 15 and the header
            // reads %PDF-1.5.
            Assert.StartsWith("%PDF-1.5", File.ReadAllText(Path.Combine(dir, "v15.pdf")));
            string pdfA = File.ReadAllText(Path.Combine(dir, "default.pdf"));
            Assert.StartsWith("%PDF-1.4", pdfA);
            // The default output is expected to be PDF/A-1, based on PDF 1.4.
            Assert.Contains("<pdfaid:part>1</pdfaid:part>", pdfA);
            Assert.Equal(2, exit);
            Assert.Contains("Invalid option", output);
        }

        [Fact]
        public void FailedConversionIsLogged()
        {
            // Text under a .png name passes the existence and extension checks but fails decoding,
            // giving exit 1.
            File.WriteAllText(Path.Combine(dir, "bad.png"), "not an image");
            string log = Path.Combine(dir, "errors.log");
            // Old content shows whether the first run overwrites the log rather than appending.
            File.WriteAllText(log, "old");

            var (exit, output) = Run("/src:bad.png /log:errors.log");
            Assert.Equal(1, Run("/src:bad.png /log:errors.log /la").exit);
            // /log with no value is expected to write a log named after the destination, out.log.
            Assert.Equal(1, Run("/src:bad.png /dst:out.pdf /log").exit);

            Assert.Equal(1, exit);
            Assert.Contains("Conversion failed", output);
            string text = File.ReadAllText(log);
            Assert.DoesNotContain("old", text);
            // Splitting on the message and subtracting one counts its occurrences: the overwritten
            // first entry plus the one appended with /la.
            Assert.Equal(2, text.Split(new[] { "Conversion failed(3)" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("Conversion failed(3)", File.ReadAllText(Path.Combine(dir, "out.log")));
        }

        [Theory]
        [InlineData("/dst:x.pdf", "No input file was specified")]
        [InlineData("/src:", "No input file was specified")]
        [InlineData("/src:missing.png", "The source file does not exists")]
        [InlineData("/src:photo.gif", "The source file format is not supported")]
        [InlineData("/src:photo.png /la", "Invalid option")]
        [InlineData("/src:photo.png /log /la", "Invalid option")]
        public void InvalidOptionsExitWithTwo(string args, string message)
        {
            Image("photo.png", ImageFormat.Png);
            // The GIF decodes fine, so only its format can cause the expected rejection.
            Image("photo.gif", ImageFormat.Gif);

            var (exit, output) = Run(args);

            Assert.Equal(2, exit);
            Assert.Contains(message, output);
        }
    }
}
