// Stand-in for Star Micronics StarIOExtension.dll: the StarPRNT command builder Star.cs uses,
// building the StarPRNT command bytes (document control, code page, international set, character space,
// alignment, line feed, raw bytes, raster graphics).
using System.Collections.Generic;
using System.Drawing;

namespace StarMicronics.StarIOExtension
{
    public enum Emulation { StarPRNT }
    public enum CodePageType { CP437 }
    public enum InternationalType { USA }
    public enum AlignmentPosition { Left }
    public enum BitmapConverterRotation { Normal, Right90 }

    public interface ICommandBuilder
    {
        byte[] Commands { get; }
        void Clear();
        void BeginDocument();
        void EndDocument();
        void Append(byte[] data);
        void AppendCodePage(CodePageType codePage);
        void AppendInternational(InternationalType international);
        void AppendCharacterSpace(int space);
        void AppendAlignment(AlignmentPosition position);
        void AppendLineFeed();
        void AppendBitmap(Bitmap bitmap, bool diffusion, int width, bool bothScale, BitmapConverterRotation rotation);
    }

    public static class StarIoExt
    {
        public static ICommandBuilder CreateCommandBuilder(Emulation emulation)
        {
            return new StarPrntBuilder();
        }
    }

    internal class StarPrntBuilder : ICommandBuilder
    {
        private readonly List<byte> Buff = new List<byte>();

        public byte[] Commands { get { return Buff.ToArray(); } }

        public void Clear() { Buff.Clear(); }

        public void BeginDocument() { Append(new byte[] { 0x1B, 0x1D, 0x03, 0x03, 0x00, 0x00 }); }   // ESC GS ETX 3: start document

        public void EndDocument() { Append(new byte[] { 0x1B, 0x1D, 0x03, 0x04, 0x00, 0x00 }); }     // ESC GS ETX 4: end document

        public void Append(byte[] data) { Buff.AddRange(data); }

        public void AppendCodePage(CodePageType codePage) { Append(new byte[] { 0x1B, 0x1D, 0x74, 0x01 }); }   // ESC GS t 1: CP437

        public void AppendInternational(InternationalType international) { Append(new byte[] { 0x1B, 0x52, 0x00 }); }   // ESC R 0: USA

        public void AppendCharacterSpace(int space) { Append(new byte[] { 0x1B, 0x20, (byte)space }); }   // ESC SP n

        public void AppendAlignment(AlignmentPosition position) { Append(new byte[] { 0x1B, 0x1D, 0x61, 0x00 }); }   // ESC GS a 0: left

        public void AppendLineFeed() { Append(new byte[] { 0x0A }); }

        // Raster graphics ESC GS S 1 xL xH yL yH 0 data: width in dots (height scaled along when bothScale),
        // a pixel prints when it is darker than half; diffusion is not done.
        public void AppendBitmap(Bitmap bitmap, bool diffusion, int width, bool bothScale, BitmapConverterRotation rotation)
        {
            Bitmap src = new Bitmap(bitmap);
            if (rotation == BitmapConverterRotation.Right90) src.RotateFlip(RotateFlipType.Rotate90FlipNone);
            int height = bothScale ? src.Height * width / src.Width : src.Height;
            Bitmap bmp = new Bitmap(src, new Size(width, height));
            int bytesPerLine = (width + 7) / 8;
            Append(new byte[] { 0x1B, 0x1D, 0x53, 0x01, (byte)bytesPerLine, (byte)(bytesPerLine >> 8), (byte)height, (byte)(height >> 8), 0x00 });
            for (int y = 0; y < height; y++)
                for (int xb = 0; xb < bytesPerLine; xb++)
                {
                    byte b = 0;
                    for (int bit = 0; bit < 8; bit++)
                    {
                        int x = xb * 8 + bit;
                        if (x >= width) continue;
                        Color c = bmp.GetPixel(x, y);
                        if (c.A > 127 && c.R * 30 + c.G * 59 + c.B * 11 < 12800) b |= (byte)(0x80 >> bit);
                    }
                    Buff.Add(b);
                }
            bmp.Dispose();
            src.Dispose();
        }
    }
}
