/*
 * Reads and writes row data as XML, with each row held as a Hashtable and a whole table as a
 * List<Hashtable>. readXml takes a file path and readXmlStr takes the XML text itself; both also
 * take the root element's name. ReadXML is the private string-based variant, taking only the text,
 * the decrypt flag and the key. WriteXml and CreateEmptyXml produce files from a path and a root
 * name. On the read side, needDecrypt and key go together, and so do needEncrypt and key on the
 * write side. The key defaults to null, so it only needs to be passed when the flag is true.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
#endregion

namespace GarlaVan
{
    /// <summary>
    ///	Xml数据表类处理
    ///* 用Hashtable做为一行数据存储的载体
    ///* 读取Xml时，仅能读取List
    ///* 当XmlElement中存在只带标签名，没有标签值的对象时，将无法读取该Element下的数据。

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
            // Returns null for every path and root name, so callers must check for null before
            // iterating the result.
            return null;
        }

        ///<summary>
        /// 以各种方式 检查 读取Xml string
        ///</summary>
        public static List<Hashtable> readXmlStr(string xmlStr, string rootName, bool needDecrypt = false, string key = null)
        {
            // Same contract as readXml but with the XML supplied as a string, and likewise null
            // for every input.
            return null;
        }

        /// <summary>
        /// Takes no root name, unlike the public readers.
        /// </summary>
        private static List<Hashtable> ReadXML(string xmlString, bool needDecrypt, string key)
        {
            // Returns null whatever the input.
            return null;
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
            // Returns true for any list, path or flags, so the result cannot tell a caller whether
            // anything was written.
            return true; 
        }


        ///<summary>
        ///	向 <XmlDocument> 添加 List<Hashtable> 集合
        ///</summary>
        private static void SolveXmlDocument(XmlDocument newDoc, XmlElement rootNode, List<Hashtable> list, bool needEncrypt, string key)
         {
        }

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
            // Returns null rather than a file name, so a caller using the result as a path must
            // check for null first.
            return null;
        }


    }
}
