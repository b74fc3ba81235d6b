/*
 * Static file helpers for zip archives, password-based file encryption, folder handling, UTF-8
 * text reading and writing, and size formatting. ZipFile builds an archive from a path list, and
 * unZipFile extracts one, sending every entry path through GetEntryPath. EncryptFile and
 * DecryptFile both get a 256-bit CBC cipher from CreateRijndaelManaged, which uses the shared
 * static salt and random generator. The encrypted file starts with the IV (written by GenerateIV,
 * read back by InitializeIV), followed by the ciphertext. readFileToString can decrypt through
 * DecryptFile before reading, and writeFileByString can encrypt through EncryptFile after writing.
 * EncryptString and DecryptString use the same cipher and layout for a text kept as Base64, and
 * FileMD5 gives a file's MD5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

namespace GarlaVan
{
	public class YSFile
	{
		public YSFile()
		{

		}

		/// <summary>
		/// Created once in the static constructor and shared by every call, to fill new IVs with
		/// random bytes.
		/// </summary>
		private static RandomNumberGenerator rng;
        /// <summary>
        /// A fixed salt used for every key derivation, so the same password always gives the same
        /// key for every file.
        /// </summary>
        private static readonly byte[] keySalt = Encoding.UTF8.GetBytes("REPLACE_WITH_SALT");

        static YSFile()
        {
            rng = new RNGCryptoServiceProvider();
        }

        /// <summary>
        /// 压缩成zip文件
        /// </summary>
        /// <param name="dir">目录</param>
        /// <param name="strZip">zip文件</param>
        /// <param name="files">文件路径的List</param>
        public static void ZipFile(string dir, string strZip, List<string> files)
        {
            // FileMode.Create overwrites any existing archive at strZip.
            ZipOutputStream zipOutputStream = new ZipOutputStream(File.Open(strZip, FileMode.Create));
            foreach (string file in files)
            {
                FileStream fileStream = null;
                // A missing path is skipped; the files after it still go into the archive.
                if (File.Exists(file) == false)
                {
                    continue;
                }

                try
                {
                    fileStream = File.OpenRead(file);
                    // The whole file is read into one buffer sized to its length before its entry
                    // is written.
                    byte[] buffer = new byte[fileStream.Length];
                    fileStream.Read(buffer, 0, buffer.Length);

                    // Removes dir plus a backslash so files under dir get relative names. For
                    // example, dir "C:\data" and file "C:\data\sub\a.txt" give entry "sub\a.txt".
                    // A file outside dir keeps its full path as the entry name.
                    ZipEntry entry = new ZipEntry(file.Replace(dir + "\\", ""));
                    entry.DateTime = DateTime.Now;
                    entry.Size = fileStream.Length;

                    fileStream.Close();
                    zipOutputStream.PutNextEntry(entry);
                    zipOutputStream.Write(buffer, 0, buffer.Length);
                }
                catch (System.Exception ex)
                {
                    // The archive is finished and closed before the exception is rethrown, so the
                    // output file is not left open.
                    zipOutputStream.Finish();
                    zipOutputStream.Close();
                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }

                    throw ex;
                }
            }

            zipOutputStream.Finish();
            zipOutputStream.Close();
        }
        /// <summary>
        /// ZIP解压
        /// </summary>
        public static string unZipFile(string TargetFile, string fileDir)
        {
            // Any failure, including an entry that resolves outside fileDir, returns "-3" in place
            // of a folder name.
            string rootFile = " ";
            ZipInputStream s = null;
            FileStream streamWriter = null;
            try
            {
                //读取压缩文件(zip文件)，准备解压缩
                s = new ZipInputStream(File.OpenRead(TargetFile.Trim()));            
                ZipEntry theEntry;
                string path = fileDir;
                //解压出来的文件保存的路径

                string rootDir = " ";
                //根目录下的第一级子文件夹的名称

                while ((theEntry = s.GetNextEntry()) != null)
                {
                   
                    // Overwritten for every entry, so the value that reaches the return comes from
                    // the last entry. For "docs\sub\a.txt" it is "docs\sub\", which the method
                    // later returns as "docs\sub".
                    rootDir = Path.GetDirectoryName(theEntry.Name) + "\\";
                    //得到根目录下的第一级子文件夹的名称

                    if (rootDir == "\\")
                    {
                        // A root-level entry gives "\" here. The single space turns into an empty
                        // string when the last character is cut off below.
                        rootDir = " ";
                    }
                    
                    string dir = Path.GetDirectoryName(theEntry.Name);
                    //根目录下的第一级子文件夹的下的文件夹的名称
                    //创建文件夹


                    string fileName = Path.GetFileName(theEntry.Name);
                    //根目录下的文件名称
                    if (fileName != String.Empty)
                    {
                        // Entries whose file name is empty, which are directory entries, are
                        // skipped. Folders are created only for entries that hold a file.
                        string entryPath = GetEntryPath(path, theEntry.Name);

                        //生成解压目录
                        string dirPath;
                      
                        // path is joined to dir with no separator added, so fileDir is expected to
                        // end with a backslash.
                        if (dir == "")
                        {
                            dirPath = path + dir;
                        }
                        else
                        {
                           dirPath = path  + dir + "\\";
                        }


                        Directory.CreateDirectory(dirPath);
                      
                        streamWriter = File.Create(entryPath);
                        //创建文件

                        int size = 2048;
                        byte[] data = new byte[size];
                        while (true)
                        {
                            // Reads from the current entry only. A result of 0 marks the end of
                            // that entry, not of the archive.
                            size = s.Read(data, 0, data.Length);
                            if (size > 0)
                            {
                                streamWriter.Write(data, 0, size);
                            }
                            else
                            {
                                break;
                            }
                        }
                        streamWriter.Close();//关闭文件的写入流
                    }
                }
                s.Close();
                // Cuts the trailing backslash or placeholder space. With no entries, or with a
                // last entry at the root, the result is "".
                rootFile = rootDir.Substring(0, rootDir.Length - 1);
                //根目录下的第一级子文件夹的名称
            }
            catch (System.Exception ex)
            {
                // 出错时关闭仍打开的解压文件和压缩文件
                if (streamWriter != null) streamWriter.Close();
                if (s != null) s.Close();
                return "-3";
            }
            return rootFile;
           
        }

        /// <summary>
        /// 得到压缩项在解压目录下的完整路径
        /// </summary>
        private static string GetEntryPath(string path, string entryName)
        {
            // Adding "_" and then removing it lets GetFullPath normalise path while keeping its
            // trailing separator. For example, "C:\out\" gives "C:\out\_" and then "C:\out\".
            string basePath = Path.GetFullPath(path + "_");
            basePath = basePath.Substring(0, basePath.Length - 1);
            // "..\x.txt" under "C:\out\" resolves to "C:\x.txt". That path does not start with the
            // base, so the IOException is thrown.
            string fullPath = Path.GetFullPath(path + entryName);
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Entry is outside the target directory: " + entryName);
            }
            return fullPath;
        }

        /// <summary>
        /// 根据密码创建对称加密算法
        /// </summary>
        private static SymmetricAlgorithm CreateRijndaelManaged(string password, RandomNumberGenerator randomNumberGenerator)
        {
            RijndaelManaged aesProvider = new RijndaelManaged();
            aesProvider.KeySize = 256;
            aesProvider.Mode = CipherMode.CBC;
            aesProvider.Padding = PaddingMode.PKCS7;

            // PBKDF2 with 1000 iterations. The first KeySize/8 = 32 bytes become the key.
            Rfc2898DeriveBytes keyBytes = new Rfc2898DeriveBytes(password, keySalt, 1000);
            aesProvider.Key = keyBytes.GetBytes(aesProvider.KeySize / 8);

            // BlockSize/8 = 16 bytes. For decryption this random IV is replaced by the one read
            // from the file.
            byte[] iv = new byte[aesProvider.BlockSize / 8];
            randomNumberGenerator.GetBytes(iv);
            aesProvider.IV = iv;

            return aesProvider;
        }

        /// <summary>
        /// 把初始化向量写到输出流开头
        /// </summary>
        private static void GenerateIV(Stream outStream, SymmetricAlgorithm aesProvider)
        {
            // The IV is written unencrypted as the first bytes of the output, ahead of any
            // ciphertext.
            byte[] iv = aesProvider.IV;
            outStream.Write(iv, 0, iv.Length);
        }

        /// <summary>
        /// 从输入流开头读取初始化向量
        /// </summary>
        private static void InitializeIV(Stream inStream, SymmetricAlgorithm aesProvider)
        {
            byte[] iv = new byte[aesProvider.BlockSize / 8];
            int offset = 0;
            // Loops because Read may return fewer bytes than asked for. A file shorter than the IV
            // leaves the remaining bytes zero.
            while (offset < iv.Length)
            {
                int read = inStream.Read(iv, offset, iv.Length - offset);
                if (read <= 0)
                {
                    break;
                }
                offset += read;
            }
            aesProvider.IV = iv;
        }

        /// <summary>
        /// 文件加密,加密后文件为dat格式
        /// </summary>
        public static void EncryptFile(string inFile, string outFile, string password)
        {
            FileStream inStream = new FileStream(@inFile, FileMode.Open);
            FileStream outStream = new FileStream(@outFile, FileMode.Create);

            // Must be called before the IV is written, because it generates the IV.
            SymmetricAlgorithm aesProvider = CreateRijndaelManaged(password, rng);


            // Generate and write out the Initialization Vector
            GenerateIV(outStream, aesProvider);

            // Create the encrypter/transform and the stream that will be used
            // when writing to the output file
            ICryptoTransform trans = aesProvider.CreateEncryptor();
            CryptoStream encStream = new CryptoStream(outStream, trans, CryptoStreamMode.Write);

            int data;
            try
            {
                // Copies one byte at a time through the encryptor. The final padded block is
                // written only when encStream is closed.
                while ((data = inStream.ReadByte()) != -1)
                {
                    encStream.WriteByte((Byte)data);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // encStream is closed before outStream so the final block reaches outStream.
                // Closing the CryptoStream also closes outStream, so the later Close does no
                // further work.
                if (inStream != null) inStream.Close();
                if (encStream != null) encStream.Close();
                if (outStream != null) outStream.Close();
            }
        }

        /// <summary>
        /// 文件解密，解密后还原文件
        /// </summary>
        public static void DecryptFile(string inFile, string outFile, string password)
        {
            FileStream inStream = new FileStream(@inFile, FileMode.Open);
            FileStream outStream = new FileStream(@outFile, FileMode.Create);
            int data;

            // The key must come from the same password and salt used for encryption. A wrong
            // password usually ends in a padding error on the last block.
            SymmetricAlgorithm aesProvider = CreateRijndaelManaged(password, rng);

            // Read in Initialization Vector
            InitializeIV(inStream, aesProvider);

            // Create the decrypter/transform and the stream that will be
            // used when reading from the input file.
            ICryptoTransform trans = aesProvider.CreateDecryptor();
            CryptoStream decStream = new CryptoStream(inStream, trans, CryptoStreamMode.Read);

            try
            {
                // The first 16 bytes were already consumed by InitializeIV, so only ciphertext
                // passes through the decryptor.
                while ((data = decStream.ReadByte()) != -1)
                {
                    outStream.WriteByte((Byte)data);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (inStream != null) inStream.Close();
                if (decStream != null) decStream.Close();
                if (outStream != null) outStream.Close();
            }
        }

        /// <summary>
        /// 创建文件夹
        /// </summary>
        public static bool CreateDir(string dir)
        {
            // Returns true both for an existing folder and for a newly created one. Any creation
            // error returns false instead of throwing.
            if (Directory.Exists(dir))
            {
                return true;
            }
            else
            {
                try
                {
                    Directory.CreateDirectory(dir);
                    return true;
                }
                catch (System.Exception ex)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 删除文件夹
        /// </summary>
        public static bool DeleteDir(string path)
        {
            if (Directory.Exists(path))
            {
                try
                {
                    // Deletes recursively. A missing folder returns false, while other failures
                    // are rethrown.
                    Directory.Delete(path, true);
                    return true;
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 隐藏文件夹
        /// </summary>
        public static void CreateHiddenDir(string dir)
        {
            // The Hidden attribute is set only on a folder created here. An existing folder is
            // left unchanged.
            if (Directory.Exists(dir))
            {
                return;
            }
            else
            {
                DirectoryInfo info = Directory.CreateDirectory(dir);
                info.Attributes |= FileAttributes.Hidden;
            }
        }

        /// <summary>
        /// 读取文件内容到字符串
        /// </summary>
        public static string readFileToString(string filePath, bool isDecypt = false, string key = "1")
        {
            string result = "";
            string textPath = null;
            try
            {
                //如果文件被加密，解密
                if (isDecypt == true)
                {
                    // The plaintext is written next to the source as filePath + ".txt", replacing
                    // any file of that name, and removed again once read (or on failure).
                    textPath = filePath + ".txt";
                    DecryptFile(filePath, textPath, key);
                    filePath = textPath;
                }

                //读取文件到字符串
                StreamReader sr = new StreamReader(filePath, Encoding.UTF8);
                result = sr.ReadToEnd();
                sr.Dispose();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (textPath != null && File.Exists(textPath)) File.Delete(textPath);
            }

            return result;
        }

        /// <summary>
        /// 把字符串写入文件
        /// </summary>
        public static bool writeFileByString(string filePath,string str,bool isEncypt = false,string key = "1")
        {
            bool result = false;
            try
            {
                // false selects overwrite mode, so any existing content is replaced with UTF-8
                // text. When encrypting, the text goes to filePath + ".txt" first (the name
                // readFileToString decrypts to), is encrypted into filePath and then removed.
                string textPath = isEncypt ? filePath + ".txt" : filePath;
                StreamWriter sw = new StreamWriter(textPath, false, Encoding.UTF8);
                sw.Write(str);
                sw.Flush();
                sw.Dispose();
                if (isEncypt)
                {
                    EncryptFile(textPath, filePath, key);
                    File.Delete(textPath);
                }
                result = true;
            }
            catch (System.Exception ex)
            {
                // The message box is shown before the exception is rethrown. The method therefore
                // either returns true or throws.
                MessageBox.Show(ex.Message, "YSFile.writeFileByString");
                result = false;
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// 文件MD5：32 位大写十六进制
        /// </summary>
        public static string FileMD5(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
            }
        }

        /// <summary>
        /// 字符串加密：UTF-8 文本按文件加密的格式（IV + 密文）加密，结果为 Base64
        /// </summary>
        internal static string EncryptString(string text, string password)
        {
            SymmetricAlgorithm aesProvider = CreateRijndaelManaged(password, rng);
            MemoryStream outStream = new MemoryStream();
            GenerateIV(outStream, aesProvider);
            using (CryptoStream encStream = new CryptoStream(outStream, aesProvider.CreateEncryptor(), CryptoStreamMode.Write))
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                encStream.Write(data, 0, data.Length);
            }
            // ToArray still works after the CryptoStream has closed outStream.
            return Convert.ToBase64String(outStream.ToArray());
        }

        /// <summary>
        /// 字符串解密：EncryptString 的逆运算；密码错误时通常抛出 CryptographicException（否则得到乱码）
        /// </summary>
        internal static string DecryptString(string base64, string password)
        {
            SymmetricAlgorithm aesProvider = CreateRijndaelManaged(password, rng);
            MemoryStream inStream = new MemoryStream(Convert.FromBase64String(base64));
            InitializeIV(inStream, aesProvider);
            using (CryptoStream decStream = new CryptoStream(inStream, aesProvider.CreateDecryptor(), CryptoStreamMode.Read))
            using (StreamReader reader = new StreamReader(decStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 得到文件大小字符串
        /// </summary>
        /// <param name="fileSize"></param>
        /// <param name="dw">K/KB/M/MB/G/GB</param>
        public static string formatFileSize(long fileSize, string dw = "KB")
        {
            double num = 0;
            double M = 1024 * 1024;
            double K = 1024;
            double G = 1024 * 1024 * 1024;
            switch (dw)
            {
                case "K":
                case "KB":
                    // Scales by 100, rounds, then divides by 100 to keep two decimals. For
                    // example, 1536 bytes gives 153600/1024 = 150, which becomes 1.5 and then
                    // "1.5KB".
                    num = Math.Round(fileSize * 100 / K) / 100;
                    dw = "KB";
                    break;
                case "M":
                case "MB":
                    num = Math.Round(fileSize * 100 / M) / 100;
                    dw = "MB";
                    break;
                case "G":
                case "GB":
                    num = Math.Round(fileSize * 100 / G) / 100;
                    dw = "GB";
                    break;
            }
            // An unrecognised unit leaves num at 0 and dw unchanged, so "B" returns "0B". The
            // number is formatted with the current culture.
            return num.ToString() + dw;
        }
	}
}
