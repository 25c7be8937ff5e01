/*
 * Reads one XML record file, copies the text of five known elements into public fields, and
 * derives the name of the matching PDF from the record's file name. doDecode does all the work and
 * must be called after construction, before the fields are read. When reading or parsing fails, it
 * logs the error and returns false.
 */
using ZenteDor.General.Core;
using System;
using System.Xml;

namespace ZenteDor.Barcode.DetectBatch.Core
{
    public class XMLRecordDecode
    {
        public String strFilename;
        public String strFilenamePDF;
        public String fieldName1;
        public String fieldValue1;
        public String fieldName2;
        public String fieldValue2;
        public String fieldName3;
        public String fieldValue3;
        public String fieldName4;
        public String fieldValue4;
        public String fieldName5;
        public String fieldValue5;

        Logger logger;
        public XMLRecordDecode(String strFilename, Logger logger)
        {
            this.strFilename = strFilename;
            this.logger = logger;
        }

        public bool doDecode()
        {
            try
            {
                string xmlContent = System.IO.File.ReadAllText(strFilename);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlContent);
                XmlElement root = doc.DocumentElement;
                // Keeps the part after the last backslash. When there is no backslash, LastIndexOf
                // returns -1, adding 1 gives 0, and the whole name is kept.
                this.strFilenamePDF = this.strFilename.Substring(this.strFilename.LastIndexOf("\\") + 1);
                // Cuts at the first dot, not the last: scan.001.xml becomes scan.pdf. A name
                // without any dot makes IndexOf return -1 and Substring throw, so doDecode returns
                // false.
                this.strFilenamePDF = this.strFilenamePDF.Substring(0, this.strFilenamePDF.IndexOf(".")) + ".pdf";
                this.logger.Write("this.strFilenamePDF :" + this.strFilenamePDF);

                // An element missing from the record leaves its field untouched, null on a new
                // instance; only the first match of each element is used.
                XmlNodeList ls = root.GetElementsByTagName("CEDULA");
                if (ls != null && ls.Count > 0)
                {
                    fieldValue1 = ls.Item(0).InnerText.Trim();
                    this.logger.Write("this.fieldValue1 :" + this.fieldValue1);
                }

                ls = root.GetElementsByTagName("NOMBRE");
                if (ls != null && ls.Count > 0)
                {
                    fieldValue2 = ls.Item(0).InnerText.Trim();
                    this.logger.Write("this.fieldValue2 :" + this.fieldValue2);
                }

                ls = root.GetElementsByTagName("APELLIDOS");
                if (ls != null && ls.Count > 0)
                {
                    // Appends the surname to the name with a space. If NOMBRE was absent, the null
                    // value concatenates as empty and the result starts with a space.
                    fieldValue2 = fieldValue2 + " " + ls.Item(0).InnerText.Trim();
                    this.logger.Write("this.fieldValue2 :" + this.fieldValue2);
                }


                ls = root.GetElementsByTagName("NUMERO-DE-HISTORIA-CLINICA");
                if (ls != null && ls.Count > 0)
                {
                    fieldValue3 = ls.Item(0).InnerText.Trim();
                    this.logger.Write("this.fieldValue3 :" + this.fieldValue3);
                }

                ls = root.GetElementsByTagName("ADMISION");
                if (ls != null && ls.Count > 0)
                {
                    fieldValue4 = ls.Item(0).InnerText.Trim();
                    this.logger.Write("this.fieldValue4 :" + this.fieldValue4);
                }

                ls = root.GetElementsByTagName("MEDICO-TRATANTE");
                if (ls != null && ls.Count > 0)
                {
                    fieldValue5 = ls.Item(0).InnerText.Trim();
                    this.logger.Write("this.fieldValue5 :" + this.fieldValue5);
                }

                return true;
            }
            catch (Exception e)
            {
                this.logger.Write("ERROR:" + e);
                return false;
            }

        } 

    }
}
