// Stand-in for PdfFileWriter (Uzi Granot, 1.x API): the members the program calls, writing a real PDF file.
// The standard PDF fonts (Helvetica, Times, Courier; not embedded) stand for Arial, Times New Roman and Comic Sans MS.
// Text, lines and shapes do not touch GDI+; only images made from a System.Drawing.Image (or a non-JPEG file) use it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;

namespace PdfFileWriter
{
    public enum PaperType { A4 }
    public enum UnitOfMeasure { Millimeter }
    public enum TextJustify { Left, Center, Right }
    public enum TextBoxJustify { Left }
    public enum PaintOp { Fill, Stroke, CloseFillStroke, ClipPathEor }
    public enum ArcType { SmallClockWise, SmallCounterClockWise }
    public enum BezierPointOne { MoveTo, LineTo }

    public struct PointD
    {
        public double X, Y;
        public PointD(double X, double Y) { this.X = X; this.Y = Y; }
    }

    public struct SizeD
    {
        public double Width, Height;
        public SizeD(double Width, double Height) { this.Width = Width; this.Height = Height; }
    }

    public class PdfRectangle
    {
        public double Left, Bottom, Width, Height;
    }

    public class PdfTilingPattern { }

    public class PdfDocument
    {
        /// <summary>
        /// Debug is never read in this stub, which writes every stream uncompressed anyway; in
        /// PdfFileWriter it switches stream compression off.
        /// </summary>
        public bool Debug;
        internal const double Scale = 72.0 / 25.4;   // points per mm
        internal double PageWidth, PageHeight;       // points
        internal string FileName;
        internal List<byte[]> Objects = new List<byte[]>();   // object n is Objects[n - 1]
        internal List<PdfPage> Pages = new List<PdfPage>();
        internal string FontRes = "", ImageRes = "";
        internal string InfoText = "";

        public PdfDocument(PaperType Paper, bool Landscape, UnitOfMeasure Unit, string FileName)
        {
            this.FileName = FileName;
            PageWidth = 595.28; PageHeight = 841.89;
            if (Landscape) { PageWidth = 841.89; PageHeight = 595.28; }
            AddObject(null);    // 1 catalog
            AddObject(null);    // 2 pages
            AddObject(null);    // 3 info
            AddObject(null);    // 4 resources
        }

        internal int AddObject(byte[] Data)
        {
            Objects.Add(Data);
            return Objects.Count;
        }

        internal static string Num(double Value)
        {
            return Math.Round(Value, 4).ToString("0.####", CultureInfo.InvariantCulture);
        }

        public void CreateFile()
        {
            StringBuilder Kids = new StringBuilder();
            foreach (PdfPage Page in Pages)
            {
                StringBuilder Cont = new StringBuilder();
                foreach (PdfContents C in Page.Contents)   // in mm; line width 1 point as in PDF's default
                {
                    byte[] Ops = Encoding.GetEncoding(28591).GetBytes("q " + Num(Scale) + " 0 0 " + Num(Scale) + " 0 0 cm " + Num(1 / Scale) + " w\n" + C.Ops + "Q\n");
                    Objects[C.ObjNo - 1] = Stream("", Ops);
                    Cont.Append(C.ObjNo + " 0 R ");
                }
                Objects[Page.ObjNo - 1] = Ascii("<</Type/Page/Parent 2 0 R/MediaBox[0 0 " + Num(PageWidth) + " " + Num(PageHeight) +
                    "]/Resources 4 0 R/Contents[" + Cont + "]>>");
                Kids.Append(Page.ObjNo + " 0 R ");
            }
            Objects[0] = Ascii("<</Type/Catalog/Pages 2 0 R>>");
            Objects[1] = Ascii("<</Type/Pages/Kids[" + Kids + "]/Count " + Pages.Count + ">>");
            Objects[2] = Encoding.GetEncoding(28591).GetBytes("<<" + InfoText + "/Producer(PdfFileWriter stand-in)>>");
            Objects[3] = Ascii("<</Font<<" + FontRes + ">>/XObject<<" + ImageRes + ">>>>");

            using (FileStream F = new FileStream(FileName, FileMode.Create))
            {
                List<long> Offsets = new List<long>();
                Write(F, "%PDF-1.4\n%\xE2\xE3\xCF\xD3\n");
                for (int i = 0; i < Objects.Count; i++)
                {
                    Offsets.Add(F.Position);
                    Write(F, (i + 1) + " 0 obj\n");
                    F.Write(Objects[i], 0, Objects[i].Length);
                    Write(F, "\nendobj\n");
                }
                long XRef = F.Position;
                Write(F, "xref\n0 " + (Objects.Count + 1) + "\n0000000000 65535 f \n");
                foreach (long Pos in Offsets) Write(F, Pos.ToString("0000000000") + " 00000 n \n");
                Write(F, "trailer\n<</Size " + (Objects.Count + 1) + "/Root 1 0 R/Info 3 0 R>>\nstartxref\n" + XRef + "\n%%EOF\n");
            }
        }

        internal static byte[] Ascii(string Text)
        {
            return Encoding.ASCII.GetBytes(Text);
        }

        internal static byte[] Stream(string Dict, byte[] Data)
        {
            MemoryStream M = new MemoryStream();
            Write(M, "<<" + Dict + "/Length " + Data.Length + ">>\nstream\n");
            M.Write(Data, 0, Data.Length);
            Write(M, "\nendstream");
            return M.ToArray();
        }

        static void Write(Stream S, string Text)
        {
            byte[] B = Encoding.GetEncoding(28591).GetBytes(Text);
            S.Write(B, 0, B.Length);
        }

        // PDF literal string: ( ) \ escaped, Latin-1 characters as octal, others as '?'
        internal static string PdfString(string Text)
        {
            StringBuilder S = new StringBuilder("(");
            foreach (char C in Text)
            {
                if (C == '(' || C == ')' || C == '\\') S.Append('\\').Append(C);
                else if (C >= 32 && C < 127) S.Append(C);
                else if (C >= 160 && C <= 255) S.Append('\\').Append(Convert.ToString(C, 8));
                else S.Append('?');
            }
            return S.Append(')').ToString();
        }
    }

    public class PdfInfo
    {
        PdfDocument Doc;

        public static PdfInfo CreatePdfInfo(PdfDocument Document)
        {
            return new PdfInfo { Doc = Document };
        }

        public void Title(string Text) { Doc.InfoText += "/Title" + PdfDocument.PdfString(Text); }
        public void Author(string Text) { Doc.InfoText += "/Author" + PdfDocument.PdfString(Text); }
        public void Subject(string Text) { Doc.InfoText += "/Subject" + PdfDocument.PdfString(Text); }
        public void Keywords(string Text) { Doc.InfoText += "/Keywords" + PdfDocument.PdfString(Text); }
    }

    public class PdfFont
    {
        internal string ResName;
        bool Mono;

        // Helvetica widths (1/1000 em) of the characters 32..126; other characters count as 556
        static readonly short[] Widths = {
            278,278,355,556,556,889,667,191,333,333,389,584,278,333,278,278,556,556,556,556,556,556,556,556,556,556,
            278,278,584,584,584,556,1015,667,667,722,722,667,611,778,722,278,500,667,556,833,722,778,667,778,722,667,
            611,722,667,944,667,667,611,278,278,278,469,556,333,556,556,500,556,556,278,556,556,222,222,500,222,833,
            556,556,556,556,333,500,278,556,500,722,500,500,500,334,260,334,584 };

        /// <summary>
        /// Only the prefix of the family name counts in this stub: any family that does not start
        /// with Times or Courier becomes Helvetica, and EmbeddedFont is ignored. PdfFileWriter
        /// builds the font from the named Windows font itself.
        /// </summary>
        public static PdfFont CreatePdfFont(PdfDocument Document, string FontFamilyName, FontStyle FontStyle, bool EmbeddedFont)
        {
            bool Bold = (FontStyle & FontStyle.Bold) != 0, Italic = (FontStyle & FontStyle.Italic) != 0;
            string Name;
            if (FontFamilyName.StartsWith("Times"))
                Name = Bold ? (Italic ? "Times-BoldItalic" : "Times-Bold") : (Italic ? "Times-Italic" : "Times-Roman");
            else
            {
                Name = FontFamilyName.StartsWith("Courier") ? "Courier" : "Helvetica";
                if (Bold || Italic) Name += "-" + (Bold ? "Bold" : "") + (Italic ? "Oblique" : "");
            }
            PdfFont Font = new PdfFont();
            Font.Mono = Name.StartsWith("Courier");
            int No = Document.AddObject(PdfDocument.Ascii("<</Type/Font/Subtype/Type1/BaseFont/" + Name + "/Encoding/WinAnsiEncoding>>"));
            Font.ResName = "/F" + No;
            Document.FontRes += Font.ResName + " " + No + " 0 R";
            return Font;
        }

        // width in mm of Text at FontSize points
        internal double TextWidth(double FontSize, string Text)
        {
            double W = 0;
            foreach (char C in Text) W += Mono ? 600 : C >= 32 && C <= 126 ? Widths[C - 32] : 556;
            return W * FontSize / 1000 / PdfDocument.Scale;
        }
    }

    public class PdfPage
    {
        internal int ObjNo;
        internal PdfDocument Document;
        internal List<PdfContents> Contents = new List<PdfContents>();

        public PdfPage(PdfDocument Document)
        {
            this.Document = Document;
            ObjNo = Document.AddObject(null);
            Document.Pages.Add(this);
        }
    }

    public class PdfImageControl
    {
        /// <summary>
        /// Resolution is never read in this stub, so images keep their pixel size; PdfFileWriter
        /// resamples the image to this resolution.
        /// </summary>
        public double Resolution;
        public int ImageQuality = -1;
    }

    public class PdfImage
    {
        internal string ResName;
        int WidthPix, HeightPix;

        public PdfImage(PdfDocument Document, string ImageFileName, PdfImageControl ImageControl)
        {
            byte[] Data = File.ReadAllBytes(ImageFileName);
            if (Data.Length < 2 || Data[0] != 0xFF || Data[1] != 0xD8)
                using (Image Img = Image.FromFile(ImageFileName)) Data = ToJpeg(Img, ImageControl);
            Create(Document, Data);
        }

        public PdfImage(PdfDocument Document, Image Image, PdfImageControl ImageControl)
        {
            Create(Document, ToJpeg(Image, ImageControl));
        }

        static byte[] ToJpeg(Image Img, PdfImageControl ImageControl)
        {
            MemoryStream M = new MemoryStream();
            ImageCodecInfo Codec = Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid);
            EncoderParameters Par = new EncoderParameters(1);
            Par.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)(ImageControl.ImageQuality < 0 ? 75 : ImageControl.ImageQuality));
            using (Bitmap Bmp = new Bitmap(Img.Width, Img.Height))
            {
                using (Graphics G = Graphics.FromImage(Bmp))
                {
                    G.Clear(Color.White);   // JPEG has no alpha: transparent parts become white
                    G.DrawImage(Img, 0, 0, Img.Width, Img.Height);
                }
                Bmp.Save(M, Codec, Par);
            }
            return M.ToArray();
        }

        // JPEG bytes go into the PDF unchanged (DCTDecode); size and colour components from the SOF marker
        void Create(PdfDocument Document, byte[] Jpeg)
        {
            int Pos = 2, Comps = 3;
            while (Pos + 9 < Jpeg.Length)
            {
                int Marker = Jpeg[Pos + 1], Len = Jpeg[Pos + 2] << 8 | Jpeg[Pos + 3];
                if (Marker >= 0xC0 && Marker <= 0xCF && Marker != 0xC4 && Marker != 0xC8 && Marker != 0xCC)
                {
                    HeightPix = Jpeg[Pos + 5] << 8 | Jpeg[Pos + 6];
                    WidthPix = Jpeg[Pos + 7] << 8 | Jpeg[Pos + 8];
                    Comps = Jpeg[Pos + 9];
                    break;
                }
                Pos += 2 + Len;
            }
            string Space = Comps == 1 ? "/DeviceGray" : Comps == 4 ? "/DeviceCMYK/Decode[1 0 1 0 1 0 1 0]" : "/DeviceRGB";
            int No = Document.AddObject(PdfDocument.Stream("/Type/XObject/Subtype/Image/Width " + WidthPix + "/Height " + HeightPix +
                "/ColorSpace" + Space + "/BitsPerComponent 8/Filter/DCTDecode", Jpeg));
            ResName = "/I" + No;
            Document.ImageRes += ResName + " " + No + " 0 R";
        }

        // largest rectangle of the image's aspect ratio inside Width x Height, aligned within it
        public PdfRectangle ImageSizePosition(double Width, double Height, ContentAlignment Alignment)
        {
            PdfRectangle R = new PdfRectangle { Width = Width, Height = Height };
            if (Width * HeightPix > Height * WidthPix) R.Width = Height * WidthPix / HeightPix;
            else R.Height = Width * HeightPix / WidthPix;
            int A = (int)Alignment;   // TopLeft 1, TopCenter 2, TopRight 4, Middle* 16..64, Bottom* 256..1024
            if ((A & 0x444) != 0) R.Left = Width - R.Width;
            else if ((A & 0x222) != 0) R.Left = (Width - R.Width) / 2;
            if ((A & 0x7) != 0) R.Bottom = Height - R.Height;
            else if ((A & 0x70) != 0) R.Bottom = (Height - R.Height) / 2;
            return R;
        }
    }

    public class TextBoxSeg
    {
        internal PdfFont Font;
        internal double FontSize;
        public string Text;
    }

    public class TextBoxLine
    {
        public TextBoxSeg[] SegArray;
        internal double Indent;
    }

    public class TextBox
    {
        double Width, FirstIndent, LineBreakFactor;
        List<TextBoxSeg> Input = new List<TextBoxSeg>();
        List<TextBoxLine> Lines;

        public TextBox(double Width, double FirstLineIndent, double LineBreakFactor)
        {
            this.Width = Width;
            FirstIndent = FirstLineIndent;
            this.LineBreakFactor = LineBreakFactor;
        }

        public void AddText(PdfFont Font, double FontSize, string Text)
        {
            Input.Add(new TextBoxSeg { Font = Font, FontSize = FontSize, Text = Text });
            Lines = null;
        }

        // breaks the text into lines of at most Width: at the last blank that fits, or inside the word
        // when that blank is before LineBreakFactor of the width; "\n" starts a new paragraph
        public void Terminate()
        {
            if (Lines != null) return;
            Lines = new List<TextBoxLine>();
            // Each AddText segment starts on a new line here, and no line mixes segments;
            // PdfFileWriter lets consecutive segments with different fonts flow on the same line.
            foreach (TextBoxSeg In in Input)
                foreach (string Para in In.Text.Replace("\r\n", "\n").Split('\n'))
                {
                    string Rest = Para;
                    bool First = true;
                    do
                    {
                        double Avail = Width - (First ? FirstIndent : 0);
                        int Len = 1;
                        while (Len < Rest.Length && In.Font.TextWidth(In.FontSize, Rest.Substring(0, Len + 1)) <= Avail) Len++;
                        if (Len < Rest.Length)
                        {
                            int Blank = Rest.LastIndexOf(' ', Len);
                            if (Blank > 0 && In.Font.TextWidth(In.FontSize, Rest.Substring(0, Blank)) >= LineBreakFactor * Avail) Len = Blank + 1;
                        }
                        if (Rest.Length == 0) Len = 0;
                        TextBoxSeg Seg = new TextBoxSeg { Font = In.Font, FontSize = In.FontSize, Text = Rest.Substring(0, Len).TrimEnd(' ') };
                        Lines.Add(new TextBoxLine { SegArray = new TextBoxSeg[] { Seg }, Indent = First ? FirstIndent : 0 });
                        Rest = Rest.Substring(Len);
                        First = false;
                    }
                    while (Rest.Length > 0);
                }
        }

        public int LineCount { get { Terminate(); return Lines.Count; } }

        public TextBoxLine this[int Index] { get { Terminate(); return Lines[Index]; } }
    }

    public class PdfContents
    {
        internal int ObjNo;
        internal StringBuilder Ops = new StringBuilder();

        public PdfContents(PdfPage Page)
        {
            ObjNo = Page.Document.AddObject(null);
            Page.Contents.Add(this);
        }

        void Op(string Text) { Ops.Append(Text).Append('\n'); }
        static string N(double Value) { return PdfDocument.Num(Value); }
        static string Rgb(Color C) { return N(C.R / 255.0) + " " + N(C.G / 255.0) + " " + N(C.B / 255.0); }

        public void SaveGraphicsState() { Op("q"); }
        public void RestoreGraphicsState() { Op("Q"); }
        public void SetColorStroking(Color Color) { Op(Rgb(Color) + " RG"); }
        public void SetColorNonStroking(Color Color) { Op(Rgb(Color) + " rg"); }
        public void SetLineWidth(double Width) { Op(N(Width) + " w"); }
        public void SetDashLine(double[] DashArray, double DashPhase)
        {
            Op("[" + string.Join(" ", Array.ConvertAll(DashArray, N)) + "] " + N(DashPhase) + " d");
        }

        public void SetPaintOp(PaintOp PP)
        {
            Op(PP == PaintOp.Fill ? "f" : PP == PaintOp.Stroke ? "S" : PP == PaintOp.CloseFillStroke ? "b" : "W* n");
        }

        public void Translate(double X, double Y) { Op("1 0 0 1 " + N(X) + " " + N(Y) + " cm"); }
        public void MoveTo(double X, double Y) { Op(N(X) + " " + N(Y) + " m"); }
        public void LineTo(double X, double Y) { Op(N(X) + " " + N(Y) + " l"); }

        public void DrawLine(double X1, double Y1, double X2, double Y2)
        {
            MoveTo(X1, Y1);
            LineTo(X2, Y2);
            Op("S");
        }

        public void DrawLine(double X1, double Y1, double X2, double Y2, double LineWidth)
        {
            SaveGraphicsState();
            SetLineWidth(LineWidth);
            DrawLine(X1, Y1, X2, Y2);
            RestoreGraphicsState();
        }

        public void DrawRectangle(double OriginX, double OriginY, double Width, double Height, PaintOp PP)
        {
            Op(N(OriginX) + " " + N(OriginY) + " " + N(Width) + " " + N(Height) + " re");
            SetPaintOp(PP);
        }

        public void DrawOval(double OriginX, double OriginY, double Width, double Height, PaintOp PP)
        {
            double Rx = Width / 2, Ry = Height / 2, Cx = OriginX + Rx, Cy = OriginY + Ry, K = 0.5523;
            MoveTo(Cx + Rx, Cy);
            Curve(Cx + Rx, Cy + K * Ry, Cx + K * Rx, Cy + Ry, Cx, Cy + Ry);
            Curve(Cx - K * Rx, Cy + Ry, Cx - Rx, Cy + K * Ry, Cx - Rx, Cy);
            Curve(Cx - Rx, Cy - K * Ry, Cx - K * Rx, Cy - Ry, Cx, Cy - Ry);
            Curve(Cx + K * Rx, Cy - Ry, Cx + Rx, Cy - K * Ry, Cx + Rx, Cy);
            SetPaintOp(PP);
        }

        void Curve(double X1, double Y1, double X2, double Y2, double X3, double Y3)
        {
            Op(N(X1) + " " + N(Y1) + " " + N(X2) + " " + N(Y2) + " " + N(X3) + " " + N(Y3) + " c");
        }

        public void DrawPolygon(PointF[] PathArray, PaintOp PP)
        {
            MoveTo(PathArray[0].X, PathArray[0].Y);
            for (int i = 1; i < PathArray.Length; i++) LineTo(PathArray[i].X, PathArray[i].Y);
            SetPaintOp(PP);
        }

        // elliptical arc from ArcStart to ArcEnd (the smaller of the two possible arcs), as Bezier curves;
        // the start point is a MoveTo or a LineTo; the caller paints the path
        public void DrawArc(PointD ArcStart, PointD ArcEnd, SizeD Radius, double Rotate, ArcType Type, BezierPointOne OutputStartPoint)
        {
            if (OutputStartPoint == BezierPointOne.MoveTo) MoveTo(ArcStart.X, ArcStart.Y);
            else LineTo(ArcStart.X, ArcStart.Y);
            double Rx = Math.Abs(Radius.Width), Ry = Math.Abs(Radius.Height), Cos = Math.Cos(Rotate), Sin = Math.Sin(Rotate);
            double Dx = (ArcStart.X - ArcEnd.X) / 2, Dy = (ArcStart.Y - ArcEnd.Y) / 2;
            double X1 = Cos * Dx + Sin * Dy, Y1 = -Sin * Dx + Cos * Dy;
            double Lambda = X1 * X1 / (Rx * Rx) + Y1 * Y1 / (Ry * Ry);
            if (Lambda > 1) { Rx *= Math.Sqrt(Lambda); Ry *= Math.Sqrt(Lambda); }
            bool Ccw = Type == ArcType.SmallCounterClockWise;
            double Den = Rx * Rx * Y1 * Y1 + Ry * Ry * X1 * X1;
            double Coef = (Ccw ? 1 : -1) * Math.Sqrt(Math.Max(0, (Rx * Rx * Ry * Ry - Den) / Den));
            double Cxp = Coef * Rx * Y1 / Ry, Cyp = -Coef * Ry * X1 / Rx;
            double Cx = Cos * Cxp - Sin * Cyp + (ArcStart.X + ArcEnd.X) / 2, Cy = Sin * Cxp + Cos * Cyp + (ArcStart.Y + ArcEnd.Y) / 2;
            double T1 = Math.Atan2((Y1 - Cyp) / Ry, (X1 - Cxp) / Rx), DT = Math.Atan2((-Y1 - Cyp) / Ry, (-X1 - Cxp) / Rx) - T1;
            if (Ccw && DT < 0) DT += 2 * Math.PI;
            if (!Ccw && DT > 0) DT -= 2 * Math.PI;
            int Segs = Math.Max(1, (int)Math.Ceiling(Math.Abs(DT) / (Math.PI / 2) - 1e-9));
            double D = DT / Segs, K = 4.0 / 3 * Math.Tan(D / 4);
            for (int i = 0; i < Segs; i++)
            {
                double A = T1 + i * D, B = A + D;
                Curve(Cx + Rx * Cos * Math.Cos(A) - Ry * Sin * Math.Sin(A) - K * (Rx * Cos * Math.Sin(A) + Ry * Sin * Math.Cos(A)),
                      Cy + Rx * Sin * Math.Cos(A) + Ry * Cos * Math.Sin(A) + K * (-Rx * Sin * Math.Sin(A) + Ry * Cos * Math.Cos(A)),
                      Cx + Rx * Cos * Math.Cos(B) - Ry * Sin * Math.Sin(B) + K * (Rx * Cos * Math.Sin(B) + Ry * Sin * Math.Cos(B)),
                      Cy + Rx * Sin * Math.Cos(B) + Ry * Cos * Math.Sin(B) - K * (-Rx * Sin * Math.Sin(B) + Ry * Cos * Math.Cos(B)),
                      Cx + Rx * Cos * Math.Cos(B) - Ry * Sin * Math.Sin(B), Cy + Rx * Sin * Math.Cos(B) + Ry * Cos * Math.Sin(B));
            }
        }

        public void DrawImage(PdfImage Image, double OriginX, double OriginY, double Width, double Height)
        {
            Op("q " + N(Width) + " 0 0 " + N(Height) + " " + N(OriginX) + " " + N(OriginY) + " cm " + Image.ResName + " Do Q");
        }

        // text at (X, Y) on the base line; FontSize in points; returns the text width
        public double DrawText(PdfFont Font, double FontSize, double PosX, double PosY, TextJustify Justify, string Text)
        {
            double Width = Font.TextWidth(FontSize, Text);
            if (Justify == TextJustify.Center) PosX -= Width / 2;
            else if (Justify == TextJustify.Right) PosX -= Width;
            Op("BT " + Font.ResName + " " + N(FontSize / PdfDocument.Scale) + " Tf " + N(PosX) + " " + N(PosY) + " Td " +
                PdfDocument.PdfString(Text) + " Tj ET");
            return Width;
        }

        // text filled with NonStrokingColor and outlined with a line of width OutlineWidth in StrokingColor
        public double DrawText(PdfFont Font, double FontSize, double PosX, double PosY, TextJustify Justify,
            double OutlineWidth, Color StrokingColor, Color NonStrokingColor, string Text)
        {
            SaveGraphicsState();
            SetLineWidth(OutlineWidth);
            SetColorStroking(StrokingColor);
            SetColorNonStroking(NonStrokingColor);
            Op("2 Tr");
            double Width = DrawText(Font, FontSize, PosX, PosY, Justify, Text);
            RestoreGraphicsState();
            return Width;
        }

        // the lines of TextBox from LineNo on, from PosYTop downwards while they fit above PosYBottom;
        // PosYTop is moved below the last line drawn; returns the number of the next line not drawn
        public int DrawText(double PosX, ref double PosYTop, double PosYBottom, int LineNo, double LineExtraSpace,
            double ParagraphExtraSpace, TextBoxJustify Justify, TextBox TextBox, PdfPage Page)
        {
            // ParagraphExtraSpace, Justify and Page are not used in this stub, so a paragraph
            // break adds only LineExtraSpace; PdfFileWriter adds ParagraphExtraSpace after each
            // paragraph's last line.
            for (; LineNo < TextBox.LineCount; LineNo++)
            {
                TextBoxLine Line = TextBox[LineNo];
                TextBoxSeg Seg = Line.SegArray[0];
                double LineHeight = 1.15 * Seg.FontSize / PdfDocument.Scale;
                if (PosYTop - LineHeight < PosYBottom) break;
                DrawText(Seg.Font, Seg.FontSize, PosX + Line.Indent, PosYTop - 0.905 * Seg.FontSize / PdfDocument.Scale, TextJustify.Left, Seg.Text);
                PosYTop -= LineHeight + LineExtraSpace;
            }
            return LineNo;
        }
    }
}
