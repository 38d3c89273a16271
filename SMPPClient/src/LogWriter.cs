/*
 * Keeps an XML log in Log.xml inside the Log folder. The constructor loads the file, or rebuilds
 * it empty if it cannot be read, and then calls Write() to open a session. The parameterless Write
 * appends a timestamped Log element under the root and makes it the current session. The other
 * Write overloads build a timestamped Item and append it to that session node. The whole document
 * is saved after every entry, so the file on disk always holds every entry written so far.
 */
using System;

using System.Xml;

using FENDANIX.SMS;

namespace SMPPClient
{
    public class LogWriter
    {
        private XmlDocument LogFile;
        private XmlNode currentLogNode;
        private String logFileName;


        public LogWriter()
        {
            logFileName = CommonData.imagePathByType(CommonData.FolderType.Log) + "Log.xml";
            LogFile = new XmlDocument();
            try 
            {
                LogFile.Load(logFileName);
            }
            catch  // if file open error
            {
                // A log that exists but can't be read is kept under another name, not overwritten.
                if (System.IO.File.Exists(logFileName))
                    System.IO.File.Move(logFileName, logFileName + DateTime.Now.ToString(".yyyyMMddHHmmss"));
                // Starts a fresh document with an empty Logs root and saves it at once, so the
                // file exists before the first session is appended.
                LogFile.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                "<Logs Version=\"1.0\"></Logs>");
                LogFile.Save(logFileName);
            }
            // Must run before any item is written, since the item overloads append to
            // currentLogNode, which this call sets.
            Write();
        }

        public void Write()
        {
            XmlNode newChild = LogFile.CreateElement("Log");
            newChild.
                Attributes.Append(LogFile.CreateAttribute("Datetime")).
                    Value = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
            LogFile.DocumentElement.AppendChild(newChild);
            LogFile.Save(logFileName);
            // Every later item goes under this session element until Write() is called again.
            currentLogNode = newChild;
        }// Write

        public void Write(String sText)
        {
            XmlNode newLogItem = this.newLogItem();
            newLogItem.
                Attributes.Append(LogFile.CreateAttribute("Text")).
                    Value = sText;
            saveLogItem(newLogItem);
        }// Write

        /// <summary>
        /// Records a command entry with its length, the ToString text of Command, and the free text
        /// as separate attributes.
        /// </summary>
        public void Write(int Length, CommandSet Command, String sText)
        {
            XmlNode newLogItem = this.newLogItem();
            newLogItem.Attributes.
                Append(LogFile.CreateAttribute("Length")).Value = Length.ToString();
            newLogItem.Attributes.
                Append(LogFile.CreateAttribute("Command")).Value = Command.ToString();
            newLogItem.Attributes.
                Append(LogFile.CreateAttribute("Text")).Value = sText;
            saveLogItem(newLogItem);
        }// Write

        private XmlNode newLogItem()
        {
            XmlNode newChild = LogFile.CreateElement("Item");
            newChild.
                Attributes.Append(LogFile.CreateAttribute("Datetime")).
                    Value = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
            return newChild;
        }

        private void saveLogItem(XmlNode Item)
        {
            // Serialises appending and saving across threads that share this writer.
            lock (this)
            {
                currentLogNode.AppendChild(Item);
                LogFile.Save(logFileName);
            }
        }// saveLogItem
    }
}
