/*
 * Persists a flat set of user settings as child elements of one UserConfig root in an XML file.
 * LoadConfig fetches each setting by XPath through the ReadXML* helpers, which fall back to false,
 * zero or an empty string when the element is absent. SaveConfig rebuilds the whole document from
 * the current property values through the WriteXML* helpers and overwrites the file. Both methods
 * report failure only by returning 1 after passing the exception text to LOG.Write, and both
 * record the path they used in m_ConfigFile.
 */
using System;
using System.Linq;
using System.Xml;

namespace FT8XXXOnOffTester
{
    // Reads and writes the user configuration file
    class FileScriptParser
    {
        // Profile name
        private String m_ConfigFile;
        public bool IsChange;

        public int chipType;

        public bool VoltageShutdown { get; set; }

        public String StartDutyBox { get; set; }
        public String StartTime { get; set; }
        public String StopDutyBox { get; set; }
        public String StopTime { get; set; }
        public String TotalCout { get; set; }


        public bool HasPassword { get; set; }
        public String PasswordString { get; set; }

        public bool IsShowWindow { get; set; }

        public bool SWGDM { get; set; }



        // Generic function to read from the xml file
        public float ReadXMLFloatValue(XmlElement root)
        {
            float ret = (float)0.0;
            if (root != null)
            {
                ret = (float)Convert.ToDouble(root.InnerText);
            }

            return ret;  
        }

        public byte ReadXMLByteValue(XmlElement root)
        {
            byte ret = 0;
            int val = 0;
            if (root != null)
            {
                val = strToInt(root.InnerText);
            }
           

            // The int is narrowed without a range check. In the default unchecked context, "300"
            // becomes 44 (300 - 256).
            ret = (byte)val;

            return ret;
        }



        public UInt16  ReadXMLWordValue(XmlElement root)
        {
            UInt16  ret = 0;
            int val = 0;
            if (root != null)
            {
                val = strToInt(root.InnerText);
            }
          
            // This is the same narrowing as the byte reader: unchecked, "70000" becomes 4464
            // (70000 - 65536), and negative values wrap too.
            ret = (UInt16)val;

            return ret;
        }



        public bool ReadXMLBoolValue(XmlElement root)
        {
            bool ret = false;
            if (root != null)
            {
                // bool.Parse accepts "True" or "False" in any letter case, which covers what
                // WriteXMLBoolValue writes; any other text throws.
                ret = bool.Parse(root.InnerText);
            }


            return ret;  
        }


        public string ReadXMLStringValue(XmlElement root)
        {
            string ret = "";
            if (root != null)
            {
                ret = root.InnerText;
            }

            return ret;
        }

        // Generic function to write to the xml file
        public void WriteXMLIntValue(XmlDocument doc, XmlElement root, String strKeyName, int iValue)
        {
            XmlElement ele = doc.CreateElement(strKeyName);
            ele.InnerText = iValue.ToString();
            // The element is always appended, never matched against an existing one. Writing the
            // same key twice leaves two siblings, and SelectSingleNode later returns the first.
            root.AppendChild(ele);
        }

        public void WriteXMLFloatValue(XmlDocument doc, XmlElement root, String strKeyName, float fValue)
        {
            XmlElement ele = doc.CreateElement(strKeyName);
            ele.InnerText = fValue.ToString();
            root.AppendChild(ele);
        }


        public void WriteXMLStringValue(XmlDocument doc, XmlElement root, String strKeyName, String strValue)
        {
            XmlElement ele = doc.CreateElement(strKeyName);
            ele.InnerText = strValue;
            root.AppendChild(ele); 
        }

        public void WriteXMLBoolValue(XmlDocument doc, XmlElement root, String strKeyName, bool bValue)
        {
            XmlElement ele = doc.CreateElement(strKeyName);
            ele.InnerText = bValue.ToString();
            root.AppendChild(ele);
        }


        public int strToInt(String strVal)
        {
            // An empty string gives 0 instead of throwing. Whitespace, non-digits or values
            // outside Int32 range still throw from Int32.Parse, and a null argument fails on the
            // Length check.
            if (strVal.Length <= 0)
            {
                return 0;
            }

            return  Int32.Parse(strVal);
        }
     

        // Read configuration file
        public int LoadConfig(String strConfigFile)
        {
            int nRet = 0;

            XmlDocument docs = new XmlDocument();
            try
            {
                // m_ConfigFile changes only after Load succeeds, so a missing or malformed file
                // keeps the previous path.
                docs.Load(strConfigFile);
                m_ConfigFile = strConfigFile;

                
                // Each property is assigned as soon as it is read. If a later element fails to
                // parse, the method returns 1 with earlier properties already updated and the rest
                // unchanged. The (XmlElement) cast also throws when a matching node is not an
                // element, and that lands in the same catch.
                IsChange       = ReadXMLBoolValue((XmlElement)docs.SelectSingleNode("/UserConfig/IsChange"));
                // ChipID is parsed as a float and truncated toward zero, so "3" and "3.9" both
                // give 3. SaveConfig writes it back as a plain integer.
                chipType       =  (int)ReadXMLFloatValue((XmlElement)docs.SelectSingleNode("/UserConfig/ChipID"));
                VoltageShutdown = ReadXMLBoolValue((XmlElement)docs.SelectSingleNode("/UserConfig/ClosePower"));


                StartDutyBox =  ReadXMLStringValue((XmlElement)docs.SelectSingleNode("/UserConfig/Page5startDuty"));
                StartTime  = ReadXMLStringValue((XmlElement)docs.SelectSingleNode("/UserConfig/Page5startTime"));
                StopDutyBox = ReadXMLStringValue((XmlElement)docs.SelectSingleNode("/UserConfig/Page5StopDuty"));

                StopTime = ReadXMLStringValue((XmlElement)docs.SelectSingleNode("/UserConfig/Page5StopTime"));
                TotalCout = ReadXMLStringValue((XmlElement)docs.SelectSingleNode("/UserConfig/Page5TotalCout"));

                HasPassword    = ReadXMLBoolValue((XmlElement)docs.SelectSingleNode("/UserConfig/HasPassword"));
                PasswordString = ReadXMLStringValue((XmlElement)docs.SelectSingleNode("/UserConfig/PasswordString"));
                IsShowWindow = ReadXMLBoolValue((XmlElement)docs.SelectSingleNode("/UserConfig/IsShowWindow"));
                SWGDM = ReadXMLBoolValue((XmlElement)docs.SelectSingleNode("/UserConfig/SWGDM"));
                
            }
            catch (Exception ex)
            {
                LOG.Write(ex.ToString());
                nRet = 1;
            }
            return nRet;
        }

        // Save the configuration file  
        // In order to maintain backward compatibility with application settings sequence, do not adjust saving sequence
        public int SaveConfig(String strCfgFileName)
        {
           
            int nRet = 0;
        
            XmlDocument doc = new XmlDocument();
            try
            {         
                XmlElement root = null;
               
                // The path is recorded before saving, so it changes even if the Save call below
                // fails.
                m_ConfigFile = strCfgFileName;
                doc.RemoveAll();
                root = doc.CreateElement("UserConfig");


                // Add Set node
              
             
                WriteXMLBoolValue(doc, root, "IsChange", IsChange);
           
                WriteXMLIntValue(doc, root, "ChipID", chipType);
    
                WriteXMLBoolValue(doc, root, "ClosePower",  VoltageShutdown);       
               
                WriteXMLStringValue(doc, root, "Page5startDuty", StartDutyBox);
           
                WriteXMLStringValue(doc, root, "Page5startTime", StartTime);
               
                WriteXMLStringValue(doc, root, "Page5StopDuty", StopDutyBox);
       
                WriteXMLStringValue(doc, root, "Page5StopTime",  StopTime);
           
                WriteXMLStringValue(doc, root, "Page5TotalCout", TotalCout);
     
                WriteXMLBoolValue(doc, root, "HasPassword",  HasPassword);
             
                WriteXMLStringValue(doc, root, "PasswordString",  PasswordString);
               
                WriteXMLBoolValue(doc, root, "IsShowWindow", IsShowWindow);
                // SWGDM is written as false whatever the property holds, so after a save and
                // reload the property reads false.
                WriteXMLBoolValue(doc, root, "SWGDM", false);
                
                // The root is attached only after every child is added. doc.Save then replaces any
                // existing file at that path.
                doc.AppendChild(root);

              
                doc.Save(m_ConfigFile);
            }
            catch (Exception ex)
            {
                LOG.Write(ex.ToString());
                nRet = 1;
            }
            return nRet;
        }
    }
}
