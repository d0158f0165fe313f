/*
 * Builds a one-page report through Pdf with a logo, a translated label, a title, a header line,
 * body text, a line and a footer, then saves it and searches the raw file for PDF markers and
 * text-show operators. The static D settings and the Translate language table are set before the
 * Pdf object is created, and the assertions show that their values end up in the saved file.
 */
using System;
using System.IO;
using System.Text;
using PdfFileWriter;
using Xunit;

namespace _817_WPF.Tests
{
    public class PdfReportTests
    {
        // a 1 x 1 pixel JPEG as the user logo
        const string LogoJpg = "/9j/4AAQSkZJRgABAQEACgAKAAD/2wBDAAgGBgcGBQgHBwcJCQgKDBQNDAsLDBkSEw8UHRofHh0aHBwgJC4nICIsIxwcKDcpLDAxNDQ0Hyc5PTgyPC4zNDL/2wBDAQkJCQwLDBgNDRgyIRwhMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjL/wAARCAABAAEDASIAAhEBAxEB/8QAHwAAAQUBAQEBAQEAAAAAAAAAAAECAwQFBgcICQoL/8QAtRAAAgEDAwIEAwUFBAQAAAF9AQIDAAQRBRIhMUEGE1FhByJxFDKBkaEII0KxwRVS0fAkM2JyggkKFhcYGRolJicoKSo0NTY3ODk6Q0RFRkdISUpTVFVWV1hZWmNkZWZnaGlqc3R1dnd4eXqDhIWGh4iJipKTlJWWl5iZmqKjpKWmp6ipqrKztLW2t7i5usLDxMXGx8jJytLT1NXW19jZ2uHi4+Tl5ufo6erx8vP09fb3+Pn6/8QAHwEAAwEBAQEBAQEBAQAAAAAAAAECAwQFBgcICQoL/8QAtREAAgECBAQDBAcFBAQAAQJ3AAECAxEEBSExBhJBUQdhcRMiMoEIFEKRobHBCSMzUvAVYnLRChYkNOEl8RcYGRomJygpKjU2Nzg5OkNERUZHSElKU1RVVldYWVpjZGVmZ2hpanN0dXZ3eHl6goOEhYaHiImKkpOUlZaXmJmaoqOkpaanqKmqsrO0tba3uLm6wsPExcbHyMnK0tPU1dbX2Nna4uPk5ebn6Onq8vP09fb3+Pn6/9oADAMBAAIRAxEAPwD3+iiigD//2Q==";

        [Fact]
        public void ReportBuiltWithPdfHoldsItsText()
        {
            // The folder is deleted and recreated so that files left by earlier runs cannot make
            // the assertions pass.
            string dir = Path.Combine(Path.GetTempPath(), "817_WPF.Tests.Pdf");
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "Protokoll.pdf");
            D.CommonDataPath = dir;
            D.LogoSelected = 1;    // user logo, file <CommonDataPath>\<Logo[1]>.jpg as KopfSeite1 builds the name
            // Writing the decoded logo bytes under this name is what lets the "/Subtype/Image"
            // check below succeed.
            File.WriteAllBytes(D.CommonDataPath + "\\" + D.Logo[1] + ".jpg", Convert.FromBase64String(LogoJpg));
            // the language file that Translate.Init would open (Init itself translates the WPF window)
            File.WriteAllText(Path.Combine(dir, "English.LLNG"), "[_]\r\n~Erstelldatum:=Date:\r\n");
            // The private static LngIni field is set by reflection to a one-entry table that maps
            // "~Erstelldatum:" to "Date:", which the last assertion looks for; if the field is
            // renamed, GetField returns null and SetValue throws.
            typeof(Translate).GetField("LngIni", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, new IniFileLib.IniFile(Path.Combine(dir, "English.LLNG")));
            D.PdfTitle = "Messprotokoll";
            D.ProtHeader1 = "Hoehenmessgeraet HG1";

            Pdf pdf = new Pdf();
            // The created document is added to LstContents before any page content is drawn.
            pdf.LstContents.Add(pdf.CreateDocument(false, file));
            pdf.KopfSeite1("Pruefprotokoll");
            pdf.DrawText(Pdf.XRandLinks + 2, 200, 10, pdf.FontNormal, System.Drawing.Color.Black, TextJustify.Left, "Messwert 25,004 mm");
            pdf.DrawLine(Pdf.XRandLinks, 195, Pdf.XRandRechts, 195);
            // This footer call with page 1 is where the "(1 / 1)" text checked below comes from.
            pdf.RandPlusFussZeile("Pruefprotokoll", 1);
            pdf.SaveDocument();

            // Latin1 maps each byte to exactly one char, so the binary JPEG data cannot break
            // decoding and the literal strings can be matched as written.
            string text = File.ReadAllText(file, Encoding.Latin1);
            Assert.StartsWith("%PDF-", text);
            // The file must end with "%%EOF" followed by a single LF, not CRLF.
            Assert.EndsWith("%%EOF\n", text);
            Assert.Contains("/Title(Messprotokoll)", text);
            Assert.Contains("(Hoehenmessgeraet HG1) Tj", text);
            Assert.Contains("(Pruefprotokoll) Tj", text);
            Assert.Contains("(Messwert 25,004 mm) Tj", text);
            Assert.Contains("(1 / 1) Tj", text);
            Assert.Contains("/Subtype/Image", text);
            Assert.Contains("(Date:) Tj", text);
        }
    }
}
