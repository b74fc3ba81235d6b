/*
 * Produces verification-code images and the random strings they show. CreateVerifyCode or
 * GenerateRandomString makes the text. CreateImageCode paints it over a random two-colour gradient
 * with optional random lines, and CreateImageOnPage passes the result through TwistImage's sine
 * shift and outlines an ellipse on it. KiRotate turns a bitmap about its centre, and
 * ShowValidationCode draws a random string in black on white and twists it. getCurrCode returns the
 * last code CreateVerifyCode made. Every drawing method reads the shared settings in the fields, so
 * Fonts, Colors and BackgroundColor must be set before any image method is called.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Text;
namespace GarlaVan
{
    public class LordaLor
    {
        /// <summary>
        /// Chooses the character set for GenerateRandomString: Letter mixes both cases, and Mix
        /// adds digits. The group is picked separately for each character.
        /// </summary>
        public enum RandomStringMode
        {
            LowerLetter,
            UpperLetter,
            Letter,
            Digital,
            Mix
        }
        /// <summary>
        /// Read by the parameterless CreateVerifyCode as the number of characters; left at 0 it
        /// yields an empty code.
        /// </summary>
        private int length;
        private int fontSize;
        /// <summary>
        /// Added to fontSize to give each character's cell width and the image height in
        /// CreateImageCode.
        /// </summary>
        private int padding;
        /// <summary>
        /// When true, CreateImageCode draws one random line in chaosColor after each character.
        /// </summary>
        private bool chaos;
        private bool boxing;
        private bool xie;
        private Color chaosColor;
        /// <summary>
        /// Fills the destination bitmaps in TwistImage and KiRotate before pixels are copied, so it
        /// shows wherever nothing lands.
        /// </summary>
        private Color backgroundColor;
        /// <summary>
        /// Gradient end colours are drawn from here at random, and the first entry outlines the
        /// ellipse in CreateImageOnPage, so it must not be empty.
        /// </summary>
        private Color[] colors;
        private string[] fonts;
        /// <summary>
        /// Alphabet for CreateVerifyCode; when null or empty, a digit-or-letter rule is used
        /// instead.
        /// </summary>
        private string codeSerial;
        public int Length
        {
            get { return length; }
            set { length = value; }
        }
        public int FontSize
        {
            get { return fontSize; }
            set { fontSize = value; }
        }
        public int Padding
        {
            get { return padding; }
            set { padding = value; }
        }
        public bool Chaos
        {
            get { return chaos; }
            set { chaos = value; }
        }
        public bool Boxing
        {
            get { return boxing; }
            set { boxing = value; }
        }
        public bool Xie
        {
            get { return xie; }
            set { xie = value; }
        }
        public Color ChaosColor
        {
            get { return chaosColor; }
            set { chaosColor = value; }
        }
        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; }
        }
        public Color[] Colors
        {
            get { return colors; }
            set { colors = value; }
        }
        public string[] Fonts
        {
            get { return fonts; }
            set { fonts = value; }
        }
        public string CodeSerial
        {
            get { return codeSerial; }
            set { codeSerial = value; }
        }

        /// <summary>
        /// Moves each source pixel along one axis by a sine of its position on the other axis and
        /// returns a new bitmap, leaving the source unchanged. With bXDir true, row j shifts by
        /// (int)(sin(2πj/height + dPhase) * dMultValue). For example, with height 20, j 5, phase 0
        /// and multiplier 3, the pixel moves 3 to the right.
        /// </summary>
        public Bitmap TwistImage(Bitmap srcBmp, bool bXDir, double dMultValue, double dPhase)
        {
            Bitmap destBmp = new Bitmap(srcBmp.Width, srcBmp.Height);

            Graphics graph = Graphics.FromImage(destBmp);
            using (SolidBrush brush = new SolidBrush(this.backgroundColor))
            {
                graph.FillRectangle(brush, 0, 0, destBmp.Width, destBmp.Height);
            }
            graph.Dispose();

            // One full sine period spans this length, which is the axis the position is measured
            // along, not the axis the pixel moves on.
            double dBaseAxisLen = bXDir ? destBmp.Height : destBmp.Width;

            for (int i = 0; i < destBmp.Width; i++)
            {
                for (int j = 0; j < destBmp.Height; j++)
                {
                    double dx = bXDir ? (Math.PI * 2 * j) / dBaseAxisLen : (Math.PI * 2 * i) / dBaseAxisLen;
                    dx += dPhase;
                    double dy = Math.Sin(dx);

                    // The cast truncates toward zero, so any offset smaller than one pixel becomes
                    // no shift.
                    int nOldX = bXDir ? i + (int)(dy * dMultValue) : i;
                    int nOldY = bXDir ? j : j + (int)(dy * dMultValue);

                    Color color = srcBmp.GetPixel(i, j);
                    // Pixels pushed past an edge are dropped, and spots that no pixel reaches keep
                    // the background colour.
                    if (nOldX >= 0 && nOldX < destBmp.Width
                     && nOldY >= 0 && nOldY < destBmp.Height)
                    {
                        destBmp.SetPixel(nOldX, nOldY, color);
                    }
                }
            }

            return destBmp;
        }
        /// <summary>
        /// Draws code in white over a gradient between two random Colors at a random angle, using a
        /// randomly chosen font for each character. Each character gets a cell fontSize+padding
        /// wide. For example, 4 characters at size 16 with padding 4 give an 80 by 20 image, and
        /// the third character starts at x 40.
        /// </summary>
        public Bitmap CreateImageCode(string code)
        {
            int codeSize = (this.fontSize + this.padding) * code.Length;

            Bitmap baseMap = new Bitmap(codeSize, this.fontSize + this.padding);
            Graphics g = Graphics.FromImage(baseMap);
            // Set before any drawing, so the gradient, text and lines below use them.
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.InterpolationMode = InterpolationMode.Bicubic;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            // Time-seeded, so calls made within the same clock tick repeat the same fonts, colours
            // and angle.
            Random r = new Random();

            //创建字体：Fonts 中每个名称一种
            Font[] fts = new Font[this.fonts.Length];
            for (int i = 0; i < fts.Length; i++)
            {
                fts[i] = new Font(this.fonts[i], fontSize, FontStyle.Bold);
            }

            LinearGradientBrush lgbrsh = new LinearGradientBrush(new Rectangle(0,0,
                baseMap.Width, baseMap.Height),
                this.colors[r.Next(this.colors.Length)],
                this.colors[r.Next(this.colors.Length)],
                r.Next(360),
                true);

            g.FillRectangle(lgbrsh, new Rectangle(0, 0, baseMap.Width, baseMap.Height));

            for (int i = 0; i < code.Length; i++)
            {
                // Index into fts, which holds one font for each name in Fonts.
                int fontIndex = r.Next(fonts.Length);
                g.DrawString(code[i].ToString(),
                    fts[fontIndex],
                    Brushes.White,
                    i * (fontSize + padding),
                    0f);

                if (chaos)
                {
                    // A zero-width pen draws a one-pixel line between two random points inside the
                    // image.
                    using (Pen chaosPen = new Pen(chaosColor, 0))
                    {
                        g.DrawLine(chaosPen, new Point(r.Next(baseMap.Width), r.Next(baseMap.Height)), new Point(r.Next(baseMap.Width), r.Next(baseMap.Height)));
                    }
                }
            }
            lgbrsh.Dispose();
            foreach (Font ft in fts)
            {
                ft.Dispose();
            }
            g.Dispose();

            return baseMap;
        }
        /// <summary>
        /// Renders code through CreateImageCode and twists it horizontally, with an amplitude of 2
        /// to 4 pixels and a phase of up to 1 radian, each with a random sign. It then outlines, in
        /// Colors[0], an ellipse touching all four edges.
        /// </summary>
        public Bitmap CreateImageOnPage(string code)
        {
            Bitmap image = CreateImageCode(code);
            Random rand = new Random();
            Bitmap bitmap = TwistImage(image, true, (2 + rand.NextDouble() * 2) * (rand.Next() % 2 == 0 ? -1 : 1), rand.NextDouble() * (rand.Next() % 2 == 0 ? -1 : 1));
            image.Dispose();
            GraphicsPath path = new GraphicsPath();
            Graphics g = Graphics.FromImage(bitmap);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            GraphicsUnit units = GraphicsUnit.Pixel;
            // In pixel units the bounds are the bitmap's full size, so the ellipse is inscribed in
            // the image.
            RectangleF rectF = bitmap.GetBounds(ref units);
            path.AddEllipse(0f, 0f, rectF.Width, rectF.Height);
            Pen pen = new Pen(this.colors[0]);
            g.DrawPath(pen, path);
            path.CloseAllFigures();
            pen.Dispose();
            path.Dispose();
            g.Dispose();
            return bitmap;
        }
        /// <summary>
        /// Builds codeLen characters from a cryptographic generator; a codeLen of 0 or less gives
        /// an empty string. The code is kept for getCurrCode.
        /// </summary>
        public string CreateVerifyCode(int codeLen)
        {
            int number;
            char code;

            string checkCode = String.Empty;

            RandomNumberGenerator random = RandomNumberGenerator.Create();
            byte[] buffer = new byte[4];
            // Returns a value in [0, max) by reducing four random bytes modulo max; max must be
            // positive.
            Func<int, int> next = max =>
            {
                random.GetBytes(buffer);
                return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)max);
            };

            if (codeSerial == null || codeSerial.Length == 0)
            {
                for (int i = 0; i < codeLen; i++)
                {
                    number = next(int.MaxValue);

                    // An even draw yields a digit from number / 2 % 10, and an odd draw a capital
                    // letter from number / 2 % 26. For example, 1234 gives '7' and 27 gives 'N'.
                    if (number % 2 == 0)
                        code = (char)('0' + number / 2 % 10);
                    else
                        code = (char)('A' + number / 2 % 26);

                    checkCode += code.ToString();
                }
            }
            else
            {
                for (int i = 0; i < codeLen; i++)
                {
                    // Each character is picked on its own, so characters may repeat.
                    checkCode += codeSerial[next(codeSerial.Length)];
                }
            }
            currCode = checkCode;
            return checkCode;
        }
        public string CreateVerifyCode()
        {
            return this.CreateVerifyCode(this.length);
        }


        /// <summary>
        /// Draws bmp rotated by angle degrees onto a new bitmap that has the source's size and is
        /// prefilled with BackgroundColor.
        /// </summary>
        public Bitmap KiRotate(Bitmap bmp, float angle)
        {
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            Point center = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);

            // Matrix operations prepend by default, so each point is first moved so that center is
            // at the origin, then rotated, then moved back to center.
            Matrix mtrx = new Matrix();

            // a canvas of the source's size

            Bitmap destBmp = new Bitmap(bmp.Width, bmp.Height);

            // The pivot is the source's centre, which is also the centre of the same-size canvas.
            Graphics graph = Graphics.FromImage(destBmp);

            graph.FillRectangle(new SolidBrush(backgroundColor), 0, 0, destBmp.Width, destBmp.Height);
            // now rotate and draw our image

            // reset our matrix

            mtrx.Reset();

            // translate to center of image

            mtrx.Translate(center.X, center.Y);

            // rotate image

            mtrx.Rotate(angle);

            // translate back to original center

            mtrx.Translate(-center.X, -center.Y);

            // set matrix

            graph.Transform = mtrx;

            // draw rotated image

            graph.DrawImage(bmp, rect, rect, GraphicsUnit.Pixel);

            // cleanup

            graph.Dispose();
            return destBmp;
        }


        /// <summary>
        /// Fills length characters from the ASCII range of the chosen mode. Next's upper bound is
        /// exclusive, so 97–122 are 'a' to 'z', 65–90 are 'A' to 'Z' and 48–57 are '0' to '9'.
        /// </summary>
        public string GenerateRandomString(int length, RandomStringMode mode)
        {

            char[] code = new char[length];

            Random rnd = new Random();

            // The generator above is time-seeded; the pause keeps a call made right afterwards
            // from reading the same tick and repeating this string.
            System.Threading.Thread.Sleep(100);

            for (int i = 0; i < length; i++)
            {

                switch (mode)
                {
                    case RandomStringMode.LowerLetter:
                        code[i] = (char)rnd.Next(97, 123);
                        break;
                    case RandomStringMode.UpperLetter:
                        code[i] = (char)rnd.Next(65, 91);
                        break;
                    case RandomStringMode.Letter:
                        {
                            // The case is chosen first and then the letter, so each case appears
                            // half the time.
                            int type = rnd.Next(2);
                            switch (type)
                            {
                                case 0:
                                    code[i] = (char)rnd.Next(97, 123);
                                    break;
                                case 1:
                                    code[i] = (char)rnd.Next(65, 91);
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    case RandomStringMode.Digital:
                        code[i] = (char)rnd.Next(48, 58);
                        break;
                    case RandomStringMode.Mix:
                        {
                            // Each of the three groups is chosen a third of the time, so any
                            // single digit is likelier than any single letter.
                            int type = rnd.Next(3);
                            switch (type)
                            {
                                case 0:
                                    code[i] = (char)rnd.Next(97, 123);
                                    break;
                                case 1:
                                    code[i] = (char)rnd.Next(65, 91);
                                    break;
                                case 2:
                                    code[i] = (char)rnd.Next(48, 58);
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    default:
                        break;
                }


            }
            return new string(code);
        }

        //产生波形滤镜效果
        public Bitmap ShowValidationCode(int seed, int strLen, int fontSize, RandomStringMode mode, Color clrBg)
        {
            // Only the gradient angle and the twist amplitude come from seed; the string comes
            // from GenerateRandomString's own time-seeded generator.
            Random rnd = new Random(seed);

            int left = 5;
            int top = 5;
            Bitmap originalBmp = null;

            Graphics graph = null;

            Bitmap fixedSizeBmp = null;

            Graphics fixedGraph = null;

            string randomString = GenerateRandomString(strLen, mode);
            // Allows 1.2 font sizes per character plus a 5-pixel margin; for example, font size 20
            // and 4 characters give 101 by 25.
            int width = (int)(fontSize * 1.2 * strLen) + left;
            int height = fontSize + top;

            // The body ends with break, so it always runs exactly once.
            while (true)
            {
                //产生原始位图图像

                originalBmp = new Bitmap(width, height);
                //创建图形

                graph = Graphics.FromImage(originalBmp);
                graph.Clear(Color.White);
                using (Pen pen = new Pen(Color.White, 1.6f))
                {
                    pen.DashCap = System.Drawing.Drawing2D.DashCap.Triangle;
                }
                //绘制验证码文字
                using (Font font = new Font(FontFamily.GenericSansSerif, fontSize, FontStyle.Bold, GraphicsUnit.Pixel))
                {
                    graph.DrawString(randomString, font, Brushes.Black, 0, 0);
                }

                //创建按规定大小位图（24 位：Mono 的 GDI+ 不能在 16 位位图上绘图）

                fixedSizeBmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                //创建图形
                fixedGraph = Graphics.FromImage(fixedSizeBmp);
                //绘制原始图像

                fixedGraph.DrawImage(originalBmp, 0, 0, new Rectangle(0, 0, originalBmp.Width, originalBmp.Height), GraphicsUnit.Pixel);
                fixedGraph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                // The gradient reaches past the bitmap by a tenth of the width plus one and by a
                // fifth of the height, which is 11 and 5 for a 101 by 25 image.
                int iOffset = width / 10 + 1;
                int iOffsetY = height / 5;
                // Both stops are white, so the fill is plain white at any angle rnd picks.
                LinearGradientBrush brush2 = new LinearGradientBrush(
                                    new Rectangle(0, 0, fixedSizeBmp.Width + iOffset, fixedSizeBmp.Height + iOffsetY),
                           Color.White,
                        Color.White,
                         rnd.Next(60, 120));
                fixedGraph.FillRectangle(brush2, new Rectangle(0, 0, fixedSizeBmp.Width + iOffset, fixedSizeBmp.Height + iOffsetY));
                // The original image, with the text, goes over the fill and is then twisted.
                fixedGraph.DrawImage(originalBmp, new Point(0, 0));
                Bitmap twistedBmp = TwistImage(fixedSizeBmp, true, (2 + rnd.NextDouble() * 2) * (rnd.Next() % 2 == 0 ? -1 : 1), 0);
                brush2.Dispose();
                fixedGraph.Dispose();
                fixedSizeBmp.Dispose();
                fixedSizeBmp = twistedBmp;
                graph.Dispose();
                originalBmp.Dispose();
                break;
            }
            return fixedSizeBmp;
        }

        /// <summary>  
        /// 获取当前验证码：最近一次 CreateVerifyCode 生成的验证码（之前为 null）.  
        /// </summary>  
        public string getCurrCode()
        {
            return currCode;
        }
        private string currCode;
    }
}
