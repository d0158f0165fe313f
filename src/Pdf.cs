/*
 * Builds an A4 PDF report in millimetres on top of the PdfFileWriter library and draws lines,
 * shapes, images and text onto its current page. CreateDocument must run first: it creates the
 * document, its info and fonts, the first page and the Contents stream that the drawing methods
 * write to. AddPage swaps in a new page and stream, and SaveDocument writes the file. Text whose
 * characters all fit in Latin-1 is written with the embedded Arial font; other text is rasterised
 * with GDI+ into bitmaps and placed as images. KopfSeite1 and RandPlusFussZeile combine these
 * helpers into a page header and a bordered footer laid out with the margin constants.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Diagnostics;

using PdfFileWriter;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using WPFMessageBox;
using Color = System.Drawing.Color;


namespace _817_WPF
{
    public class Pdf
    {
        #region Fonts

        /// <summary>
        /// These fonts are created on the current Document by DefineFontResources and stay null
        /// until CreateDocument has run.
        /// </summary>
        private PdfFont StdFont;
        private PdfFont ArialBold;
        private PdfFont ArialItalic;
        private PdfFont ArialBoldItalic;
        private PdfFont TimesNormal;
        private PdfFont Comic;
        #endregion

        /// <summary>
        /// Default values passed as Thickness to DrawText, where they become the glyph outline
        /// width, so FontBold at 0.1 gives heavier lettering than FontNormal at 0.02.
        /// </summary>
        public double FontNormal=0.02;
        public double FontBold=0.1;

        #region Tilings

        private PdfTilingPattern WaterMark;
        #endregion

        #region Page Content
        /// <summary>
        /// Set by CreateDocument; every method that reaches Document, directly or through images
        /// and fonts, needs it to have run first.
        /// </summary>
        private PdfFileWriter.PdfDocument Document;
        private PdfPage Page;
        /// <summary>
        /// Replaced by CreateDocument and AddPage, so each drawing call goes to the page created
        /// most recently.
        /// </summary>
        public PdfContents Contents;        // Current contents stream
        /// <summary>
        /// Last colour passed to SetStrokeColor; restoring a saved graphics state changes the
        /// stream colour back but not this field.
        /// </summary>
        private Color StrokeColor = Color.White;

        public List<PdfContents> LstContents = new List<PdfContents>();
        #endregion

        #region "Document"
        /// <summary>
        /// Order matters: the document must exist before the info dictionary and fonts are attached
        /// to it, and fonts must be defined before any text uses StdFont. PageCnt restarts at 1 for
        /// the first page, and the returned stream is the object stored in Contents.
        /// </summary>
        public PdfContents CreateDocument(bool Debug,string FileName)
        {

            // A4 portrait (false) in millimetres, so the constants below are millimetres with the
            // origin at the bottom left and Y growing upwards.
            Document = new PdfDocument(PaperType.A4, false, UnitOfMeasure.Millimeter, FileName);

            Document.Debug = Debug;
            PdfInfo Info = PdfInfo.CreatePdfInfo(Document);
            D.LogDebug("C 1");
            Info.Title(D.PdfTitle);
            Info.Author(D.PdfAuthor);
            Info.Keywords("PDF, .NET, C#, Library, Document Creator");
            Info.Subject("PDF File Writer C# Class Library (Version 1.21.0)");
            D.LogDebug("C 2");
            DefineFontResources();
            D.LogDebug("C 3");
            Page = new PdfPage(Document);
            D.LogDebug("C 4");

            PageCnt = 1;
            Contents = new PdfContents(Page);
            D.LogDebug("C 5");
            return Contents;

        }

        /// <summary>
        /// Needs CreateDocument first. The previous page's stream is no longer held here, and
        /// PageCnt counts pages created so far, so a footer drawn before the last AddPage shows a
        /// smaller total.
        /// </summary>
        public PdfContents AddPage(bool Debug)
        {

            Page = new PdfPage(Document);
            PageCnt++;
            Contents = new PdfContents(Page);
            return Contents;

        }

        /// <summary>
        /// Writes the whole document to the file name given to CreateDocument, so all pages must be
        /// drawn before this call.
        /// </summary>
        public void SaveDocument()
        {
            Document.CreateFile();
        }
        #endregion


        /// <summary>
        /// Page edges of A4: 210 mm wide, 297 mm high, Y measured up from the bottom edge.
        /// </summary>
        public const double XLinks = 0.0;
        public const double XRechts = 210;
        public const double YOben = 297;
        public const double YUnten = 0;

        /// <summary>
        /// Border frame used by RandPlusFussZeile: 5 mm above the bottom, 5 mm below the top, and
        /// from 10 mm to 205 mm horizontally; XRandMitte is the X of the centre column divider and
        /// of centred texts.
        /// </summary>
        public const double YRandOben = 292;
        public const double YRandUnten = 5;
        public const double XRandLinks = 10;
        public const double XRandRechts = XRandLinks + 195;
        public const double XRandMitte = 108.5;

        /// <summary>
        /// Each font is created with embedding enabled (last argument true) and registered with
        /// Document, which must already exist.
        /// </summary>
        private void DefineFontResources()
        {
            string ArialFont = "Arial";
            string TimesFont = "Times New Roman";

            // Create fonts
            StdFont = PdfFont.CreatePdfFont(Document, "Arial", FontStyle.Regular, true);
            ArialBold = PdfFont.CreatePdfFont(Document, ArialFont, FontStyle.Bold, true);
            ArialItalic = PdfFont.CreatePdfFont(Document, ArialFont, FontStyle.Italic, true);
            ArialBoldItalic = PdfFont.CreatePdfFont(Document, ArialFont, FontStyle.Bold | FontStyle.Italic, true);
            TimesNormal = PdfFont.CreatePdfFont(Document, TimesFont, FontStyle.Regular, true);
            Comic = PdfFont.CreatePdfFont(Document, "Comic Sans MS", FontStyle.Bold, true);
        }

        #region Draw
        /// <summary>
        /// The first line is outlined in one colour and filled in another; the second is filled
        /// purple inside a saved state so the fill colour does not carry over to later drawing.
        /// </summary>
        private void DrawTwoLinesOfHeading()
        {

            Contents.DrawText(Comic, 40, 4.25, 9.25, TextJustify.Center, 0.02,
                                                              Color.FromArgb(128, 0, 255), 
                                                              Color.FromArgb(255, 0, 128), "PDF FILE WRITER");

            Contents.SaveGraphicsState();
            Contents.SetColorNonStroking(Color.Purple); // Switch to non-stroking colour space

            Contents.DrawText(Comic, 30, 4.25, 8.75, TextJustify.Center, "Example");
            Contents.RestoreGraphicsState();
        }

 

        /// <summary>
        /// Loads the file at 192 dpi and quality 100, then places the image with its lower-left
        /// corner at X,Y, scaled to width by height millimetres.
        /// </summary>
        public void DrawImagefromFile(double X, double Y,double width,double height, String FileName)
        {
            PdfImageControl IC = new PdfImageControl();
            IC.Resolution = 192;              // Change the default resolution to 192 dpi
            IC.ImageQuality = 100;             // Some compression at higher jpeg quality

            PdfImage Image = new PdfImage(Document, FileName, IC);

            Contents.SaveGraphicsState();

 

            Contents.DrawImage(Image, X, Y, width, height);

            Contents.RestoreGraphicsState();

        }

        /// <summary>
        /// Loads the image through the Uri from D.UriResource, re-encodes it as PNG into memory and
        /// reads that back as a GDI+ Bitmap, since PdfImage is built here from a System.Drawing
        /// image rather than a WPF one. Any exception in this chain is swallowed, and then nothing
        /// is drawn.
        /// </summary>
        public void DrawImagefromUri(double X, double Y, double width, double height, String FileName)
        {
            try
            {
                BitmapImage bitmapImage = new BitmapImage(D.UriResource(FileName));
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                
                MemoryStream stream = new MemoryStream();
                encoder.Save(stream);
                stream.Flush();

                Bitmap bmp = new Bitmap(stream);

                PdfImageControl IC = new PdfImageControl();
                IC.Resolution = 192;              // Change the default resolution to 192 dpi
                IC.ImageQuality = 100;             // Some compression at higher jpeg quality

                PdfImage Image = new PdfImage(Document, bmp, IC);
                // The bitmap and stream are disposed only after PdfImage has been built from them.
                bmp.Dispose();
                stream.Dispose();

                Contents.SaveGraphicsState();



                Contents.DrawImage(Image, X, Y, width, height);

                Contents.RestoreGraphicsState();

            }
            catch
            {
                

            }
        }

        /// <summary>
        /// Shared end point of the text-as-image helpers: converts a GDI+ image to a PdfImage and
        /// draws it with its lower-left corner at X,Y, sized width by height in millimetres.
        /// </summary>
        public void DrawImage(double X, double Y, double width, double height, System.Drawing.Image Img)
        {
            PdfImageControl IC = new PdfImageControl();
            IC.Resolution = 192;              // Change the default resolution to 192 dpi
            IC.ImageQuality = 100;             // Some compression at higher jpeg quality

            PdfImage Image = new PdfImage(Document, Img, IC);

            Contents.SaveGraphicsState();



            Contents.DrawImage(Image, X, Y, width, height);

            Contents.RestoreGraphicsState();

        }

        /// <summary>
        /// Encodes the WPF image as BMP into memory and reads it as a GDI+ Bitmap; the second
        /// Bitmap copies the pixels so the result no longer needs outStream, which the using block
        /// disposes on return.
        /// </summary>
        private Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(outStream);

                return new System.Drawing.Bitmap(bitmap);
            }
        }


		/// <summary>
		/// Measures text in pixels; the 1x1 bitmap exists only to obtain a Graphics object for
		/// MeasureString.
		/// </summary>
		public static SizeF TextSize(string text, Font f)

		{

			using (Bitmap image = new Bitmap(1, 1))

			{

				using (Graphics g = Graphics.FromImage(image))

				{

					return g.MeasureString(text, f);

				}

			}

		}

		/// <summary>
		/// Renders txt in fcolor on bgcolor into a bitmap sized to the measured text; fontsize is
		/// truncated to whole points, so 10.9 becomes 10. The caller owns the returned bitmap.
		/// </summary>
		public Bitmap ConvertTextToBitmap(string txt, string fontname, double fontsize, Color bgcolor, Color fcolor, int width, int Height)

		{


            Font f = new Font(fontname, (int)fontsize);
            SizeF textSize = TextSize(txt, f);

            Bitmap bmp = new Bitmap((int)textSize.Width, (int)textSize.Height);
            using (Graphics g = Graphics.FromImage(bmp))
            {

                g.FillRectangle(new System.Drawing.SolidBrush(bgcolor), 0, 0, bmp.Width, bmp.Height);

                g.DrawString(txt, f, new System.Drawing.SolidBrush(fcolor), 0,0);


                g.Flush();

                f.Dispose();

                g.Dispose();

            }


            return bmp;

		}

		public Image ConvertTextToImage(string txt, string fontname, double fontsize, Color bgcolor, Color fcolor, int width, int Height)

		{

			return ConvertTextToBitmap(txt, fontname, fontsize, bgcolor, fcolor, width, Height);

		}


        /// <summary>
        /// Rasterises Text in Arial at Size points, black on white, and places it as a 100 by 20 mm
        /// image at X,Y.
        /// </summary>
        public void DrawTextImage_(double X, double Y, double Size,double Thickness, Color Color, TextJustify TJ, String Text)
        {


            Image img = ConvertTextToImage(Text, "Arial", Size, Color.White,Color.Black, 10000, 2000);


            DrawImage(X, Y, 100, 20, img);

        }







        /// <summary>
        /// Draws TestImage1.jpg from the executable's folder clipped to an oval: the origin is
        /// shifted by 3.75, 5.0, ImageSizePosition fits the image into a 1.75 by 1.5 area centred
        /// there, and the oval path set with ClipPathEor limits the following DrawImage. Restoring
        /// the state removes both the shift and the clip.
        /// </summary>
        private void DrawImageExcample()
        {
            PdfImageControl IC = new PdfImageControl();
            IC.Resolution = 96;              // Change the default resolution to 96 dpi
            IC.ImageQuality = 50;             // Some compression at higher jpeg quality


            string Folder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            PdfImage Image = new PdfImage(Document, Folder + @"\TestImage1.jpg", IC);

            Contents.SaveGraphicsState();
            Contents.Translate(3.75, 5.0);

            PdfRectangle Rect = Image.ImageSizePosition(1.75, 1.5, ContentAlignment.MiddleCenter);
            Contents.DrawOval(Rect.Left, Rect.Bottom, Rect.Width, Rect.Height, PaintOp.ClipPathEor);
            Contents.DrawImage(Image, Rect.Left, Rect.Bottom, Rect.Width, Rect.Height);

            Contents.RestoreGraphicsState();
            
        }

        /// <summary>
        /// Parses the brush's ToString text with ColorTranslator.FromHtml, so the result depends on
        /// that text being a colour code FromHtml accepts.
        /// </summary>
        public Color  WpfBrushToDrawingColor(System.Windows.Media.Brush br)
        {
            return ColorTranslator.FromHtml(br.ToString());

        }

        /// <summary>
        /// Changes the stroke colour in the current stream and records it in StrokeColor.
        /// </summary>
        public void SetStrokeColor(Color Color)
        {
            Contents.SetColorStroking(Color);
            StrokeColor = Color;
        }

        public void SetBrushColor(Color Color)
        {
              Contents.SetColorNonStroking(Color);

        }

        /// <summary>
        /// Uses whatever stroke colour, width and dash pattern the stream currently holds.
        /// </summary>
        public void DrawLine(double X1, double Y1, double X2, double Y2)
        {
            Contents.DrawLine(X1, Y1, X2, Y2);
        }

        /// <summary>
        /// Changes the current state without saving it, so the settings last until the caller
        /// restores a state, as RandPlusFussZeile does. For Dc only emptiness matters: any
        /// non-empty list gives the same 2.5 mm on, 1.25 mm off dash.
        /// </summary>
        public void SetLinePars(double StrokeThickness,Color Color,IList<double> Dc)
        {


            if (Color != null) SetStrokeColor(Color);

            if (Dc != null) if (Dc.Count > 0) Contents.SetDashLine(new double[] { 2.5, 1.25 }, 0);


            Contents.SetLineWidth(StrokeThickness);


        }


        /// <summary>
        /// Colour, width and optional dash apply inside a saved state, so none of them carry over
        /// to later drawing; the dash rule is the same as in SetLinePars.
        /// </summary>
        public void DrawLine(double X1,double Y1, double X2 , double Y2,double StrokeThickness, Color Color, IList<double> Dc)
        {
           
            Contents.SaveGraphicsState();

            SetStrokeColor(Color);

            if (Dc!=null) if (Dc.Count > 0) Contents.SetDashLine(new double[] { 2.5 , 1.25 }, 0);

           
            Contents.DrawLine(X1, Y1, X2, Y2,StrokeThickness);

            Contents.RestoreGraphicsState();

        }



        /// <summary>
        /// Vertical line at X from Y1 to Y2; the three-argument form uses the current line
        /// settings, the longer one sets its own.
        /// </summary>
        public void DrawSenkr(double X, double Y1, double Y2)
        {
           DrawLine( X , Y1, X ,Y2);
        }

        public void DrawSenkr(double X, double Y1, double Y2, double StrokeThickness, Color Color, IList<double> Dc = null)
        {
            DrawLine(X, Y1, X, Y2, StrokeThickness, Color, Dc);

        }

        /// <summary>
        /// Horizontal counterpart of DrawSenkr at height Y, with the same split between current and
        /// own line settings.
        /// </summary>
        public void DrawWaagr(double X1, double X2, double Y)
        {
            DrawLine(X1, Y, X2, Y);
        }

        public void DrawWaagr(double X1, double X2, double Y, double StrokeThickness, Color Color, IList<double> Dc = null)
        {

            DrawLine(X1, Y, X2, Y, StrokeThickness, Color, Dc);
        }
        /// <summary>
        /// Returns false at the first character above 255; an empty string returns true.
        /// </summary>
        public bool TextIsAnsi(string text)
        {
            for (int n = 0; n < text.Length; n++)
                if (text[n] > 255) return false;
            // this means the value of the character is greater than the 255 range in the ISO 8859-1 encoding standard
            return true;
		}

        /// <summary>
        /// Latin-1 text is drawn with StdFont, using Color as both outline and fill and Thickness
        /// as outline width; any other text goes to DrawTextImage as a bitmap.
        /// </summary>
        public void DrawText(double X, double Y,double Size,double Thickness, Color Color,TextJustify TJ, string Text)
        {

            if (TextIsAnsi(Text))
                Contents.DrawText(StdFont, Size, X, Y, TJ, Thickness, Color, Color, Text);
            else
                DrawTextImage(X, Y, Size, Thickness, Color, TJ, Text);

		}
        /// <summary>
        /// Rasterises Text black on white at (int)Size*10 points, where the cast binds to Size
        /// only, so 10.5 gives 100 points. The image is scaled to Size/2.15 mm high with the
        /// measured aspect ratio: Size 10 and a 300 by 50 pixel bitmap give an image 4.65 mm high
        /// and 27.9 mm wide.
        /// </summary>
        public void DrawTextImage(double X, double Y, double Size,double Thickness, Color Color,TextJustify TJ, String Text)
        {

            Font f = new Font("Arial", (int)Size*10);

            SizeF textSize = TextSize(Text, f);
            Bitmap bmp = new Bitmap((int)textSize.Width, (int)textSize.Height);
            Image img;

            using (Graphics g = Graphics.FromImage(bmp))
            {

                g.FillRectangle(new System.Drawing.SolidBrush(Color.White), 0, 0, bmp.Width, bmp.Height);

                g.DrawString(Text, f, new System.Drawing.SolidBrush(Color.Black), 0,0);

                g.Flush();

                f.Dispose();

                g.Dispose();

            }

            img = bmp;

            Y -= 1.5;

            // Centre and right justification move X left by half or all of the image width so X
            // keeps the meaning of the text anchor; in the example above, centring moves it by
            // about 13.95 mm, while left justification moves it only 0.2 mm.
            if (TJ == TextJustify.Center)
            {
                X -= Size*textSize.Width/textSize.Height/2.15 / 2;
            }
            else if (TJ == TextJustify.Right)
            {
                X -= Size * textSize.Width / textSize.Height / 2.15;
            }
            else
            {
                X -= 0.2;
            }

            DrawImage(X, Y, Size * textSize.Width / textSize.Height / 2.15, Size / 2.15,  img);

        }

        /// <summary>
        /// Latin-1 text is word-wrapped by TextBox to the column X2-X1 wide using StdFont at
        /// Size*1.1, and Contents.DrawText lays the lines from Y1 down towards Y2; other text goes
        /// to DrawTextInBoxImage.
        /// </summary>
        public void DrawTextInBox(double X1,double X2, double Y1, double Y2, double Size, double Thickness, Color Color,string Text)
        {

            if (TextIsAnsi(Text))
            {
                TextBox TxtBox = new TextBox(X2 - X1, 0.25, 0.5);
                TxtBox.AddText(StdFont, Size * 1.1, Text);
                Contents.DrawText(X1 - 0.2, ref Y1, Y2, 0, 0.2, 0, TextBoxJustify.Left, TxtBox, null);
            }
            else
            {
                DrawTextInBoxImage(X1, X2, Y1, Y2, Size, Thickness, Color, Text);
            }

        }

        /// <summary>
        /// TextBox does the word wrapping with StdFont metrics, then the first segment of each
        /// wrapped line is rasterised black on white as its own bitmap. Each line steps Y1 down by
        /// Size/2.15 before drawing, so with Size 10 the first line's bottom lies 4.65 mm below Y1
        /// and every later one 4.65 mm lower.
        /// </summary>
        public void DrawTextInBoxImage(double X1, double X2, double Y1, double Y2, double Size, double Thickness, Color Color, string Text)
        {

            // Text box will wordwrap (wordfit) to fit in the box
            TextBox TxtBox = new TextBox(X2 - X1, 0.25, 0.5);
            TxtBox.AddText(StdFont, Size * 1.1, Text); // Add the text data and font
            // Terminate closes the text box after the last AddText, before its lines are read.
            TxtBox.Terminate();

            Font f = new Font("Arial", (int)Size * 10);

            for (int n = 0; n < TxtBox.LineCount; n++)
            {
                TextBoxLine Line = TxtBox[n];

                SizeF textSize = TextSize(Line.SegArray[0].Text, f);
                Bitmap bmp = new Bitmap((int)textSize.Width, (int)textSize.Height);
                Image img;

                using (Graphics g = Graphics.FromImage(bmp))
                {

                    g.FillRectangle(System.Drawing.Brushes.White, 0, 0, bmp.Width, bmp.Height);

                    g.DrawString(Line.SegArray[0].Text, f, System.Drawing.Brushes.Black, 0, 0);

                    g.Flush();


                    g.Dispose();

                }

                img = bmp;

                Y1 -= Size / 2.15;

                DrawImage(X1 - 0.4, Y1 , Size*textSize.Width/textSize.Height/2.15, Size/2.15, img);
                // The bitmap can be disposed here because DrawImage has already turned it into a
                // PdfImage.
                bmp.Dispose();


            }

            f.Dispose();

        }


        /// <summary>
        /// Width, fill, stroke colour and optional dash are set inside a saved state; PP chooses
        /// whether the polygon is stroked, filled or both.
        /// </summary>
        public void DrawPolygon(PointF[] PathArray, PaintOp PP, double StrokeThickness, Color Color,Color BrushColor, IList<double> Dc)
        {

            Contents.SaveGraphicsState();

            Contents.SetLineWidth(StrokeThickness);
            Contents.SetColorNonStroking(BrushColor);
            Contents.SetColorStroking(Color);
            if (Dc != null) if (Dc.Count > 0) Contents.SetDashLine(new double[] { 2.5, 1.25 }, 0);

            Contents.DrawPolygon(PathArray, PP);

            Contents.RestoreGraphicsState();

        }


        /// <summary>
        /// Only the dash is set here; colour and width come from the current state, and the saved
        /// state is restored after the arc.
        /// </summary>
        public void DrawArc(PdfFileWriter.PointD ArcStart, PdfFileWriter.PointD ArcEnd, PdfFileWriter.SizeD Radius, double Rotate, PdfFileWriter.ArcType Type,PdfFileWriter.BezierPointOne OutputStartPoint,IList<double> Dc)
        {

            Contents.SaveGraphicsState();

            if (Dc!=null) if (Dc.Count > 0)   Contents.SetDashLine (new double[] { 2.5, 1.25 },0);

            Contents.DrawArc(ArcStart, ArcEnd, Radius, Rotate, Type ,OutputStartPoint); 

            Contents.RestoreGraphicsState();

        }

        /// <summary>
        /// Both colours end with the rectangle because of the saved state, though StrokeColor keeps
        /// the new stroke value.
        /// </summary>
        public void DrawRectangle(double OriginX, double OriginY, double Width, double Height,Color StrokeColor,Color BrushColor, PaintOp PP)
        {

             Contents.SaveGraphicsState();

            SetStrokeColor(StrokeColor);
            SetBrushColor( BrushColor );


            Contents.DrawRectangle( OriginX,  OriginY, Width, Height ,  PP);


             Contents.RestoreGraphicsState();

       }



        /// <summary>
        /// Uses the current colours and line width.
        /// </summary>
        public void DrawRectangle(double OriginX, double OriginY, double Width, double Height, PaintOp PP)
        {

            Contents.DrawRectangle(OriginX, OriginY, Width, Height, PP);


        }


        /// <summary>
        /// The dash, if any, lasts only for this oval; colours and width are the current ones.
        /// </summary>
        public void DrawOval(double OriginX, double OriginY, double Width, double Height,  PaintOp PP,IList<double> Dc)
        {


            Contents.SaveGraphicsState();

            if (Dc != null) if (Dc.Count > 0) Contents.SetDashLine(new double[] { 2.5, 1.25 }, 0);


            Contents.DrawOval(OriginX, OriginY, Width, Height, PP);


            Contents.RestoreGraphicsState();

        }



        #endregion

        #region Allgemeine Felder

        /// <summary>
        /// Draws the frame from the margin constants, a rule 10 mm above the bottom, and the footer
        /// row at Y 6.3 below it: today's date on the left, D.sPrtFusszeile with Title in the
        /// middle, and "Page / PageCnt" on the right. The parameter Page hides the Page field here.
        /// Line width and colour come from SetLinePars and are undone by the final restore.
        /// </summary>
        public void RandPlusFussZeile(string Title,int Page)
        {
            Contents.SaveGraphicsState();
            SetLinePars(0.2, Color.Black, null);
            DrawSenkr(XRandLinks, YRandOben, YRandUnten);
            DrawWaagr(XRandLinks, XRandRechts, YRandOben);

            DrawSenkr(XRandRechts, YRandOben, YRandUnten);
            DrawWaagr(XRandLinks, XRandRechts, YRandUnten);




            DateTime dt = DateTime.Now;
            String s = dt.ToString("yyyy-MM-dd");

            DrawWaagr(XRandLinks, XRandRechts, 10);

            DrawText(13, 6.3, 10, FontNormal, Color.Black, TextJustify.Left, s);
            DrawText(XRandMitte, 6.3, 10, FontNormal, Color.Black, TextJustify.Center, D.sPrtFusszeile +" - "+ Title);
            DrawText(XRandRechts-3, 6.3, 10, FontNormal, Color.Black, TextJustify.Right, Page.ToString() + " / " + PageCnt.ToString());

            Contents.RestoreGraphicsState();
        }

        #endregion

        #region Seite1

        /// <summary>
        /// Lays out the first-page header and protocol table from YOben down, so each offset is
        /// millimetres below the top edge. A 25 mm band is split by dividers 35 mm inside each
        /// border into a logo cell, three centred header lines and two lines on the right; below it
        /// come the title row, the label/value rows and the comment box. It draws into the current
        /// Contents, so it belongs after CreateDocument.
        /// </summary>
        public void KopfSeite1(string Title)
        {
            D.LogDebug("1 1");
            DrawWaagr(XRandLinks, XRandRechts, YOben - 25, 0.2, Color.Black, null);
            DrawSenkr(XRandLinks + 35, YRandOben, YOben - 25, 0.2, Color.Black, null);
            DrawSenkr(XRandRechts - 35, YRandOben, YOben - 25, 0.2, Color.Black, null);

            D.LogDebug("1 2");
            // Logo index 0 is loaded through DrawImagefromUri, any other from a .jpg under
            // D.CommonDataPath; a missing file only shows a message and leaves the logo cell
            // empty.
            if (D.LogoSelected == 0)
                DrawImagefromUri(1.7 + XRandLinks, YOben - 24.5, 31.6, 19, @"\Symbole/" + D.Logo[D.LogoSelected] + ".jpg");
            else
            {
                string PicFile = D.CommonDataPath + "\\"+ D.Logo[D.LogoSelected] + ".jpg";
                if (File.Exists(PicFile))
                    DrawImagefromFile(1.7 + XRandLinks, YOben - 24.5, 31.6, 19, PicFile);
                else
                    LogoFehlt();

            }




            D.LogDebug("1 3");
            DrawText(XRandMitte, YOben - 10.5, 12, FontNormal, Color.Black, TextJustify.Center, D.ProtHeader1);
            DrawText(XRandMitte, YOben - 16.5, 12, FontNormal, Color.Black, TextJustify.Center, D.ProtHeader2);
            DrawText(XRandMitte, YOben - 22.5, 12, FontNormal, Color.Black, TextJustify.Center, D.ProtHeader3);

            DrawText(XRandRechts - 20,          YOben - 14, 16, FontBold, Color.Black, TextJustify.Center, D.sPrtObenRechts1);
            DrawText(XRandRechts - 20,          YOben - 20, 16, FontBold, Color.Black, TextJustify.Center, D.sPrtObenRechts2);

            DrawWaagr(XRandLinks, XRandRechts, YOben - 32, 0.2, Color.Black, null);
            DrawText(XRandMitte, YOben - 30, 15, FontBold, Color.Black, TextJustify.Center, Title);
  

            D.LogDebug("1 4");

            #region Protokoll
            DateTime dt = DateTime.Now;
            String s = dt.ToString("yyyy-MM-dd");
            String s2 = dt.ToString("HH:mm");



            DrawText(XRandLinks + 2, YOben - 35.7, 10, FontNormal, Color.Black, TextJustify.Left, Translate.TranslateString("~Erstelldatum:"));
            DrawText(XRandMitte - 2, YOben - 35.7, 10, FontNormal, Color.Black, TextJustify.Right, s + "  " + s2);

            DrawText(XRandLinks + 2, YOben - 42, 10, FontNormal, Color.Black, TextJustify.Left, Translate.TranslateString("~Gerät:"));
            DrawText(XRandMitte - 2, YOben - 42, 10, FontNormal, Color.Black, TextJustify.Right, D.aArticleNo[(int)D.ArticleNo].Name);
            DrawText(XRandLinks + 2, YOben - 46, 10, FontNormal, Color.Black, TextJustify.Left, Translate.TranslateString("~Artikelnummer") + ":");
            // The custom format pads to nine digits and inserts a literal underscore, so 123456789
            // prints as 123456_789; the serial number below is padded to eight digits.
            DrawText(XRandMitte - 2, YOben - 46, 10, FontNormal, Color.Black, TextJustify.Right, D.aArticleNo[(int)D.ArticleNo].uiNumber.ToString("000000_000"));
            DrawText(XRandLinks + 2, YOben - 50, 10, FontNormal, Color.Black, TextJustify.Left, Translate.TranslateString("~Seriennummer") + ":");
            DrawText(XRandMitte - 2, YOben - 50, 10, FontNormal, Color.Black, TextJustify.Right, D.SerialNo.ToString("00000000"));




            #endregion
            #region Ergebniss

            

            DrawWaagr(XRandLinks, XRandRechts, YOben - 66, 0.2, Color.Black, null);
            DrawText(XRandLinks + 2, YOben - 69.7, 10, FontNormal, Color.Black, TextJustify.Left, D.ProtArtikel);
            DrawText(XRandMitte + 2, YOben - 69.7, 10, FontNormal, Color.Black, TextJustify.Left, D.ProtBezeichnung);

            DrawWaagr(XRandLinks, XRandRechts, YOben - 71, 0.2, Color.Black, null);
            DrawText(XRandLinks + 2,YOben - 74.7, 10, FontNormal, Color.Black, TextJustify.Left, D.ProtText1);
            DrawText(XRandMitte + 2, YOben - 74.7, 10, FontNormal, Color.Black, TextJustify.Left, D.ProtText2);
            DrawWaagr(XRandLinks, XRandRechts, YOben - 76, 0.2, Color.Black, null);
            // The comment is wrapped between the side borders in the 13.5 mm band from YOben-76.5
            // down to YOben-90.
            DrawTextInBox(XRandLinks + 2, XRandRechts -2, YOben - 76.5, YOben - 90, 10, FontNormal, Color.Black, D.ProtKommentar);
            DrawWaagr(XRandLinks, XRandRechts, YOben - 90, 0.2, Color.Black, null);

            
            // Centre divider from the title rule down to the rule above the comment box,
            // separating the left label/value column from the right one.
            DrawSenkr(XRandMitte, YOben - 32.0, YOben - 76, 0.2, Color.Black, null);

            DrawText(XRandMitte + 2, YOben - 35.7, 10, FontNormal, Color.Black, TextJustify.Left, Translate.TranslateString("~Einheit") + " :");
            DrawText(XRandRechts - 2, YOben - 35.7, 10, FontNormal, Color.Black, TextJustify.Right, D.aLabelEinheit[(int)D.Einheit]);

            #endregion
        
  
            D.LogDebug("1 5");
 
        }

        #endregion

        /// <summary>
        /// Reports the missing logo file through WPFMessageBox with an OK button and a hand icon;
        /// the header is then drawn without a logo.
        /// </summary>
        private void LogoFehlt()
        {
            WPFMessageBox.MessageBox.Show(Translate.ButtonContents, "Logo not found!", "", WPFMessageBox.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        }

        /// <summary>
        /// Total shown in the footer; set to 1 by CreateDocument and raised by each AddPage.
        /// </summary>
        public int PageCnt = 0;
    }


}
