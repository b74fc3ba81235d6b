/*
 * Reads and writes row data as XML, with each row held as a Hashtable and a whole table as a
 * List<Hashtable>. A row is one child element of the root, its fields are the element's attributes.
 * readXml takes a file path and readXmlStr takes the XML text itself; both find the element named
 * rootName (an empty list when there is none) and read its rows through ReadXML, the private
 * variant that reads the rows under the document element. WriteXml and CreateEmptyXml write a
 * UTF-8 file from a path and a root name. With needEncrypt every attribute value is encrypted with
 * key through YSFile.EncryptString (Base64 text); needDecrypt with the same key reverses it. The key
 * defaults to null, so it only needs to be passed when the flag is true.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
#endregion

namespace GarlaVan
{
    /// <summary>
    ///	Xml数据表类处理
    ///* 用Hashtable做为一行数据存储的载体
    ///* 读取Xml时，仅能读取List
    ///* 当XmlElement中存在只带标签名，没有标签值（属性）的对象时，该Element不算一行，跳过。

    /// PS. 标准构造的Xml内容
    /// <RootName>
    ///     <Element field1="1" field2="2"/>
    ///     <Element field1="1" field2="2"/>
    ///     <Element field1="1" field2="2"/>
    /// </RootName>
    /// </summary>
    public class SytaDor
    {
        #region Class Functions


        /*****************************************************************************
        * 函数名     : readXml
        * 输入参数   : string xmlPath  (xml文件地址)，string rootName (根节点名), bool needDecrypt (是否需要解密)
        * 输出参数   : 无 
        * 返回值     : List<Hashtable> (读取的数据)
        * 函数功能   : 读取数据表：根据一个XML文件路径，一个根节点的名称，读取该节点下的内容  
        * ***************************************************************************/
        /// <summary>
        /// 需要解密才传入key
        /// </summary>
        /// <param name="xmlPath">The XML path.</param>
        /// <param name="rootName">Name of the root.</param>
        /// <param name="needDecrypt">if set to <c>true</c> [need decrypt].</param>
        /// <param name="key">The key.</param>
        /// <returns>List&lt;Hashtable&gt;.</returns>
        public static List<Hashtable> readXml(string xmlPath, string rootName, bool needDecrypt = false, string key = null)
        {
            // A missing file or malformed XML throws.
            return readXmlStr(File.ReadAllText(xmlPath, Encoding.UTF8), rootName, needDecrypt, key);
        }

        ///<summary>
        /// 以各种方式 检查 读取Xml string
        ///</summary>
        public static List<Hashtable> readXmlStr(string xmlStr, string rootName, bool needDecrypt = false, string key = null)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlStr);
            XmlNode root = doc.GetElementsByTagName(rootName)[0];
            if (root == null)
            {
                return new List<Hashtable>();
            }
            return ReadXML(root.OuterXml, needDecrypt, key);
        }

        /// <summary>
        /// Takes no root name, unlike the public readers.
        /// </summary>
        private static List<Hashtable> ReadXML(string xmlString, bool needDecrypt, string key)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlString);
            List<Hashtable> list = new List<Hashtable>();
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (!(node is XmlElement) || node.Attributes.Count == 0)
                {
                    continue;
                }
                Hashtable row = new Hashtable();
                foreach (XmlAttribute attr in node.Attributes)
                {
                    // A wrong key ends in a CryptographicException.
                    row[attr.Name] = needDecrypt ? YSFile.DecryptString(attr.Value, key) : attr.Value;
                }
                list.Add(row);
            }
            return list;
        }

        #endregion

        #region WriteXml

        /*****************************************************************************
        * 函数名     : writeXml
        * 输入参数   : string xmlPath(写入路径)，List<Hashtable> , string rootName (写入的根节点名), 
        *              bool needEncrypt = false, string key = null (是否需要加密
        * 输出参数   : 无 
        * 返回值     : bool (是否写入成功)
        * 函数功能   : 写入数据 将一个list数据写进一个(新的）xml文件
        * ***************************************************************************/
        /// <summary>
        ///  需要加密才传入key
        /// </summary>
        /// <param name="xmlPath">The XML path.</param>
        /// <param name="list">The list.</param>
        /// <param name="rootName">Name of the root.</param>
        /// <param name="needEncrypt">if set to <c>true</c> [need encrypt].</param>
        /// <param name="key">The key.</param>
        /// <returns><c>true</c> if XXXX, <c>false</c> otherwise.</returns>
        public static bool WriteXml(string xmlPath, List<Hashtable> list, string rootName, bool needEncrypt = false, string key = null)
        {
            // Replaces any file at xmlPath; false when writing fails (e.g. a missing folder, a field
            // name that is no XML name, or needEncrypt without a key).
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement rootNode = doc.CreateElement(rootName);
                doc.AppendChild(rootNode);
                SolveXmlDocument(doc, rootNode, list, needEncrypt, key);
                doc.Save(xmlPath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        ///<summary>
        ///	向 <XmlDocument> 添加 List<Hashtable> 集合：每行一个 RowName 元素，字段为属性（null 值写成空串）
        ///</summary>
        private static void SolveXmlDocument(XmlDocument newDoc, XmlElement rootNode, List<Hashtable> list, bool needEncrypt, string key)
         {
            foreach (Hashtable row in list)
            {
                XmlElement element = newDoc.CreateElement(RowName);
                foreach (DictionaryEntry field in row)
                {
                    string value = field.Value == null ? "" : field.Value.ToString();
                    element.SetAttribute(field.Key.ToString(), needEncrypt ? YSFile.EncryptString(value, key) : value);
                }
                rootNode.AppendChild(element);
            }
        }

        /// <summary>
        /// 写入时每行元素的标签名（见类注释的标准格式）；读取时不看标签名
        /// </summary>
        private const string RowName = "Element";

        #endregion

        /*****************************************************************************
        * 函数名     : CreateEmptyXml
        * 输入参数   : string xmlPath  文件路径， string rootName   根结点名 
        * 输出参数   : 无 
        * 返回值     : string (创建的xml文件名称)
        * 函数功能   : 创建数据表：在路径中创建一个新的空的数据表,
        * ***************************************************************************/
        /// <summary>
        /// 创建空的Xml文件
        /// </summary>
        /// <param name="xmlPath">The XML path.</param>
        /// <param name="rootName">Name of the root.</param>
        /// <returns>System.String.</returns>
        public static string CreateEmptyXml(string xmlPath, string rootName)
        {
            // The file name (without folder) of the new table, or null when it can't be written.
            return WriteXml(xmlPath, new List<Hashtable>(), rootName) ? Path.GetFileName(xmlPath) : null;
        }


    }
}
