/*
 * Exercises the library's zip, encryption, XML table, verify-code image, value conversion and Unix
 * time helpers. Each test works inside its own temp folder, which the constructor creates and
 * Dispose deletes. The tests share nothing else except the process-wide current culture, which the
 * conversion test changes and then restores in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using GarlaVan;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace GarlaVan.Tests
{
    // File, data and image helpers. YSFile takes Windows paths ("dir\\name"); MONO_IOMAP=all maps them here.
    public class DataTests : IDisposable
    {
        /// <summary>
        /// A GUID in N format (32 hex digits, no dashes) makes the folder unique per test, since
        /// xUnit builds a new class instance for each test.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "gv-data-" + Guid.NewGuid().ToString("N"));

        public DataTests() { Directory.CreateDirectory(dir); }

        /// <summary>
        /// The recursive delete removes every file and subfolder a test wrote, so no test needs its
        /// own cleanup.
        /// </summary>
        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void ZipThenUnzipRestoresFilesAndFolders()
        {
            // The source tree has one file at its root and one in a subfolder, so the archive has
            // to keep a nested path.
            string src = dir + "\\src";
            Directory.CreateDirectory(src + "\\sub");
            File.WriteAllText(src + "\\a.txt", "alpha");
            File.WriteAllText(src + "\\sub\\b.txt", "beta");
            // A missing path is skipped, not the end of the list.
            YSFile.ZipFile(src, dir + "\\x.zip", new List<string> { src + "\\none.txt", src + "\\a.txt", src + "\\sub\\b.txt" });

            // unZipFile reports through its return string. Here it is expected to name the
            // extracted folder "sub", while the traversal test below expects the code "-3".
            Assert.Equal("sub", YSFile.unZipFile(dir + "\\x.zip", dir + "\\out\\"));
            Assert.Equal("alpha", File.ReadAllText(dir + "\\out\\a.txt"));
            Assert.Equal("beta", File.ReadAllText(dir + "\\out\\sub\\b.txt"));
        }

        [Fact]
        public void UnzipRefusesAnEntryOutsideTheTarget()
        {
            // The archive is built directly with SharpZipLib so that its single entry can carry a
            // ".." name that climbs above the extraction folder. Disposing the stream finishes the
            // zip before unZipFile opens it.
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(dir + "\\evil.zip")))
            {
                zip.PutNextEntry(new ZipEntry("..\\evil.txt"));
                zip.Write(new byte[] { 1, 2 }, 0, 2);
            }
            Assert.Equal("-3", YSFile.unZipFile(dir + "\\evil.zip", dir + "\\out\\"));
            // The entry would have landed one level above out, which is the test folder itself, so
            // its absence shows nothing was written.
            Assert.False(File.Exists(dir + "\\evil.txt"));
        }

        [Fact]
        public void EncryptedFileAndTextRoundTrip()
        {
            File.WriteAllText(dir + "\\plain.txt", "secret text");
            YSFile.EncryptFile(dir + "\\plain.txt", dir + "\\enc.dat", "pw");
            // Reading the ciphertext as text only checks that the plaintext word does not appear
            // in it.
            Assert.DoesNotContain("secret", File.ReadAllText(dir + "\\enc.dat"));
            YSFile.DecryptFile(dir + "\\enc.dat", dir + "\\dec.txt", "pw");
            Assert.Equal("secret text", File.ReadAllText(dir + "\\dec.txt"));

            // writeFileByString with isEncypt stores only ciphertext; readFileToString decrypts it.
            Assert.True(YSFile.writeFileByString(dir + "\\t.dat", "{\"k\":\"值\"}", true, "key16-0123456789"));
            // This is checked after the write as well as after the read, so neither step may leave
            // the .txt copy.
            Assert.False(File.Exists(dir + "\\t.dat.txt"));
            Assert.DoesNotContain("值", File.ReadAllText(dir + "\\t.dat"));
            // The non-ASCII character checks that multi-byte text survives encryption and
            // decryption unchanged.
            Assert.Equal("{\"k\":\"值\"}", YSFile.readFileToString(dir + "\\t.dat", true, "key16-0123456789"));
            Assert.False(File.Exists(dir + "\\t.dat.txt"));   // no plaintext left beside it
        }

        [Fact]
        public void WrongPasswordDoesNotDecrypt()
        {
            YSFile.writeFileByString(dir + "\\t.dat", "some longer secret text", true, "right");
            string got = null;
            // Record.Exception captures whatever the read throws, so both outcomes, an exception
            // or a wrong string, can be checked.
            Exception ex = Record.Exception(() => got = YSFile.readFileToString(dir + "\\t.dat", true, "wrong"));
            // Almost always a padding error; otherwise the text comes out garbled.
            Assert.True(ex is CryptographicException || (ex == null && got != "some longer secret text"));
        }

        [Fact]
        public void VerifyCodesAndImages()
        {
            // CodeSerial is set to three letters so the alphabet of the generated code is known.
            // The other settings feed the image checks below.
            LordaLor lor = new LordaLor
            {
                FontSize = 16, Padding = 4, Chaos = true, ChaosColor = Color.Gray, BackgroundColor = Color.FromArgb(1, 2, 3),
                Fonts = new[] { "Arial", "Verdana" },
                Colors = new[] { Color.Red, Color.Blue, Color.Green },
                CodeSerial = "ABC"
            };
            // There is no current code until CreateVerifyCode runs, so it starts as null.
            Assert.Null(lor.getCurrCode());
            string code = lor.CreateVerifyCode(4);
            Assert.Matches("^[ABC]{4}$", code);
            Assert.Equal(code, lor.getCurrCode());
            // With CodeSerial cleared, the code is drawn from digits and upper-case letters, as
            // the six-character pattern requires.
            lor.CodeSerial = null;
            Assert.Matches("^[0-9A-Z]{6}$", lor.CreateVerifyCode(6));

            using (Bitmap img = lor.CreateImageOnPage(code))
            {
                // 80 by 20 is the size expected for a four-character code at FontSize 16 and
                // Padding 4. Changing those settings changes the expected size.
                Assert.Equal(new Size(80, 20), img.Size);
                // White text over a gradient of the (non-white) Colors.
                Assert.InRange(Count(img, c => c.GetBrightness() > 0.9f), 10, img.Width * img.Height / 2);
                Assert.True(Count(img, c => c.ToArgb() == lor.BackgroundColor.ToArgb()) > 0);   // twisted: rows shifted off an edge
            }
            // This draws a four-digit code on white. The checks below only require dark,
            // grey-toned text and at least one pixel of lor's BackgroundColor.
            using (Bitmap img = lor.ShowValidationCode(1, 4, 20, LordaLor.RandomStringMode.Digital, Color.White))
            {
                Assert.True(Count(img, c => c.GetBrightness() < 0.5f && c.R == c.B) > 20);   // the code is drawn, in black
                Assert.True(Count(img, c => c.ToArgb() == lor.BackgroundColor.ToArgb()) > 0);   // and twisted
            }
            // A 20 by 10 image, red on the left half and blue on the right, makes rotation visible
            // by sampling one pixel in each half.
            using (Bitmap src = new Bitmap(20, 10))
            {
                using (Graphics g = Graphics.FromImage(src)) { g.Clear(Color.Red); g.FillRectangle(Brushes.Blue, 10, 0, 10, 10); }
                using (Bitmap same = lor.KiRotate(src, 0))
                using (Bitmap turned = lor.KiRotate(src, 180))
                {
                    // At 0 degrees, (2,2) stays red and (17,7) stays blue. At 180 degrees, a point
                    // (x,y) takes the pixel from (19-x, 9-y), so the two samples swap colours.
                    Assert.Equal(new[] { Color.Red.ToArgb(), Color.Blue.ToArgb(), Color.Blue.ToArgb(), Color.Red.ToArgb() },
                        new[] { same.GetPixel(2, 2), same.GetPixel(17, 7), turned.GetPixel(2, 2), turned.GetPixel(17, 7) }.Select(c => c.ToArgb()));
                }
            }
            // Fifteen characters drawn from digits and both letter cases.
            Assert.Matches("^[0-9a-zA-Z]{15}$", YSString.getRandomStr(15));
        }

        /// <summary>
        /// Visits every pixel with GetPixel and returns how many satisfy match.
        /// </summary>
        private static int Count(Bitmap img, Func<Color, bool> match)
        {
            int n = 0;
            for (int x = 0; x < img.Width; x++)
                for (int y = 0; y < img.Height; y++)
                    if (match(img.GetPixel(x, y))) n++;
            return n;
        }

        [Fact]
        public void XmlTableWriteThenRead()
        {
            // The second row holds an int id and a null name, to see how non-string values are
            // written and read back.
            var rows = new List<Hashtable>
            {
                new Hashtable { { "id", "1" }, { "name", "张三" } },
                new Hashtable { { "id", 2 }, { "name", null } }
            };
            string path = dir + "\\t.xml";
            Assert.True(SytaDor.WriteXml(path, rows, "Users"));
            Assert.Contains("<Users>", File.ReadAllText(path));
            // Every value reads back as a string: the int 2 becomes "2" and the null name becomes
            // "".
            List<Hashtable> back = SytaDor.readXml(path, "Users");
            Assert.Equal(2, back.Count);
            Assert.Equal("张三", back[0]["name"]);
            Assert.Equal("2", back[1]["id"]);
            Assert.Equal("", back[1]["name"]);

            // Writing again with encryption and key k1 replaces the plain file, and readXml needs
            // the same key to read it.
            Assert.True(SytaDor.WriteXml(path, rows, "Users", true, "k1"));
            Assert.DoesNotContain("张三", File.ReadAllText(path));
            Assert.Equal("张三", SytaDor.readXml(path, "Users", true, "k1")[0]["name"]);

            // CreateEmptyXml returns only the file name of the path it created, and a table with
            // no rows reads back as an empty list.
            Assert.Equal("e.xml", SytaDor.CreateEmptyXml(dir + "\\e.xml", "Empty"));
            Assert.Empty(SytaDor.readXml(dir + "\\e.xml", "Empty"));
        }

        [Fact]
        public void XmlTableRules()
        {
            // The Users table holds an Element with an id, an Element without attributes and an
            // Other element with an id. Groups is an empty table.
            string xml = "<db><Users><Element id=\"1\"/><Element/><Other id=\"2\"/></Users><Groups/></db>";
            // Rows come from child elements whatever their tag name, and the attribute-less
            // Element yields no row, so only 1 and 2 appear.
            Assert.Equal(new[] { "1", "2" }, SytaDor.readXmlStr(xml, "Users").Select(r => (string)r["id"]));
            Assert.Empty(SytaDor.readXmlStr(xml, "Missing"));
            // A path under folders that do not exist makes WriteXml return false rather than
            // throw.
            Assert.False(SytaDor.WriteXml(dir + "\\no\\such\\dir\\x.xml", new List<Hashtable>(), "R"));
        }

        [Fact]
        public void MimeNoConvertsOrFallsBack()
        {
            // Whole-number text parses, but "1.5" falls back to the supplied default, as null does
            // on the next line.
            Assert.Equal(12, MimeNo.Object2Int("12"));
            Assert.Equal(7, MimeNo.Object2Int("1.5", 7));
            Assert.Equal(7, MimeNo.Object2Int(null, 7));
            // 5000000000 is outside the int range, so Object2Long must keep the full 64-bit value.
            Assert.Equal(5000000000L, MimeNo.Object2Long(5000000000L));
            Assert.Equal(-1L, MimeNo.Object2Long("x", -1));
            Assert.Equal(1.5f, MimeNo.Object2Float("1.5"));
            Assert.Equal(2.25d, MimeNo.Object2Double(2.25m));
            Assert.Equal(9d, MimeNo.Object2Double("abc", 9d));
            Assert.Equal("3", MimeNo.Object2String(3));
            // DBNull counts as a missing value and yields the default.
            Assert.Equal("d", MimeNo.Object2String(DBNull.Value, "d"));
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator. The checks below show that values
            // already of the target type come through as 2.5 and 1.5 under this culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(2.5d, MimeNo.Object2Double(2.5d, -1));
                Assert.Equal(1.5f, MimeNo.Object2Float(1.5f, -1));
            }
            finally
            {
                // CurrentCulture belongs to the thread, so it is restored for whatever runs on
                // this thread next.
                CultureInfo.CurrentCulture = culture;
            }

            var list = new List<string> { "a", "b" };
            // The cast shows that the bytes rebuild a List<string> holding equal items.
            Assert.Equal(list, (List<string>)MimeNo.ByteToObject(MimeNo.ObjectToByte(list)));
        }

        [Fact]
        public void UnixTimeConversions()
        {
            // FromDateTime yields milliseconds, keeping the 678 ms part, and FromUnixTime reverses
            // it exactly.
            DateTime d = new DateTime(2020, 1, 2, 3, 4, 5, 678);
            Assert.Equal(1577934245678L, RenroTia.FromDateTime(d));
            Assert.Equal(d, RenroTia.FromUnixTime(1577934245678L));
            // FormatDateTime drops the milliseconds.
            Assert.Equal("2020-01-02 03:04:05", RenroTia.FormatDateTime(d));
            // Counted from the epoch moved to local time.
            DateTime localEpoch = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            // 1234 ms after the local epoch converts to 1234, so the time-zone offset cancels out.
            Assert.Equal(1234L, RenroTia.ConvertDateTimeToLong(localEpoch.AddMilliseconds(1234)));
        }
    }
}
