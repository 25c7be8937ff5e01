/*
 * Reads the service's XML settings file into typed fields, logs each value as it is read, and
 * builds the list of processor objects that are started later. Load finds settings by element name
 * anywhere in the document. It uses the first match for single values and every match for the
 * Type, Process and Processor lists. A flag becomes true only when its text is yes in any letter
 * case. Any exception during Load is logged and becomes a false result, leaving whatever fields
 * were already assigned. The nested ProcessData keeps per-process folders and rotates through
 * several final repositories.
 */
using ZenteDor.General.Core;
using System;
using System.Collections;
using System.Collections.Generic;

using System.Xml;

namespace ZenteDor.Barcode.DetectBatch.Core
{
    public class Config
    {
        #region PrivateMembers
        private String filename;
        private Logger logger;
        private String sharedFinalPath;
        private bool modeLog;
        private ArrayList validTypes;
        private ArrayList processors;
        private bool xmlIndex;
        private bool duplex;
        private bool consolidate;
        private bool indexByGroup;
        private String formatConsolidate;
        private string processorType;
        private string toEmail;
        private string fromEmail;
        private string passwordEmail;
        private string hostEmail;
        private int port;
        private bool enableSSLEmail;
        private bool activeEmail;
        private bool useSeparator;
        private String defaultDocumentType;
        private bool showAgency= false;
        private bool showProcess=false;
        private bool showIndex = false;
        private String indexShowed = "";
        private bool debugFiles;
        private int minutesToDebug;
        /// <summary>
        /// Keyed by the first attribute of each Process element; rebuilt by every Load.
        /// </summary>
        private Dictionary<String, ProcessData> processName;
        #endregion

        #region Propertys
        public bool ModeLog
        {
            get { return this.modeLog; }
            set { this.modeLog = value; }
        }

        public ArrayList ValidTypes { get => validTypes; set => validTypes = value; }
        public string SharedFinalPath { get => sharedFinalPath; set => sharedFinalPath = value; }
        public bool XmlIndex { get => xmlIndex; set => xmlIndex = value; }
        public bool Duplex { get => duplex; set => duplex = value; }
        public bool Consolidate { get => consolidate; set => consolidate = value; }
        public string FormatConsolidate { get => formatConsolidate; set => formatConsolidate = value; }
        public bool IndexByGroup { get => indexByGroup; set => indexByGroup = value; }

        public string ToEmail { get => toEmail; set => toEmail = value; }
        public string FromEmail { get => fromEmail; set => fromEmail = value; }
        public bool EnableSSLEmail { get => enableSSLEmail; set => enableSSLEmail = value; }
        public int Port { get => port; set => port = value; }
        public string HostEmail { get => hostEmail; set => hostEmail = value; }
        public string PasswordEmail { get => passwordEmail; set => passwordEmail = value; }
        public bool ActiveEmail { get => activeEmail; set => activeEmail = value; }
        public bool UseSeparator { get => useSeparator; set => useSeparator = value; }

        public string DefaultDocumentType { get => defaultDocumentType; set => defaultDocumentType = value; }
        public ArrayList Processors { get => processors; set => processors = value; }
        
        public string ProcessorType { get => processorType; set => processorType = value; }

        public bool ShowAgency { get => showAgency; set => showAgency = value; }
       
        public bool ShowProcess { get => showProcess; set => showProcess = value; }
        
        public bool ShowIndex { get => showIndex; set => showIndex = value; }
        public string IndexShowed { get => indexShowed; set => indexShowed = value; }
        public Dictionary<string, ProcessData> ProcessName { get => processName; set => processName = value; }

        public int MinutesToDebug { get => minutesToDebug; set => minutesToDebug = value; }
        public bool DebugFiles { get => debugFiles; set => debugFiles = value; }
        #endregion

        #region Constructors
        /// <summary>
        /// Only stores the path and prepares the logger; nothing is read until Load is called.
        /// Logging is switched on here, and Load later replaces that state with the value of the
        /// Log element.
        /// </summary>
        public Config(String filename)
        {
            this.filename = filename;            
            logger = new Logger("ZenteDor.Barcode.ServiceLog_");
            DEBUG.setLoggin(true);            
            this.ValidTypes = new ArrayList();
        }
        #endregion

        #region Custom methods
        /// <summary>
        /// Returns true after every section is parsed. It returns false on any exception, for
        /// example a missing file, malformed XML, a number that is not an integer, a Process
        /// element with fewer than seven attributes, or two Process elements with the same name,
        /// since Dictionary.Add rejects duplicate keys.
        /// </summary>
        public bool Load()
        {
            try
            {
                // Reset first, so a file without a Log element leaves logging off once the value
                // reaches DEBUG.setLoggin below.
                this.modeLog = false;
                //Load file from config
                String str = System.IO.File.ReadAllText(filename);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(str);
                XmlElement root = doc.DocumentElement;
                

                // GetElementsByTagName searches the whole tree and matches names case-sensitively.
                // If the element is absent, the previous value is kept.
                XmlNodeList ls = root.GetElementsByTagName("SharedFinalPath");
                if (ls != null && ls.Count > 0)
                    this.sharedFinalPath = ls.Item(0).InnerText;

                logger.Write("this.sharedFinalPath:" + this.sharedFinalPath);

                // Defaults assigned before lookups like this one mean a missing element yields the
                // default rather than a value left by an earlier Load.
                XmlIndex = false;
                ls = root.GetElementsByTagName("XMLIndex");
                if (ls != null && ls.Count > 0)
                    this.XmlIndex = ls.Item(0).InnerText.ToLower().Equals("yes");

                duplex = false;
                logger.Write("this.XmlIndex:" + this.XmlIndex);
                ls = root.GetElementsByTagName("Duplex");
                if (ls != null && ls.Count > 0)
                    this.duplex = ls.Item(0).InnerText.ToLower().Equals("yes");

                logger.Write("this.duplex:" + this.duplex);
                consolidate = false;
                ls = root.GetElementsByTagName("Consolidate");
                if (ls != null && ls.Count > 0)
                    this.Consolidate = ls.Item(0).InnerText.ToLower().Equals("yes");

                logger.Write("this.Consolidate:" + this.Consolidate);

                ls = root.GetElementsByTagName("IndexByGroup");
                if (ls != null && ls.Count > 0)
                    this.IndexByGroup = ls.Item(0).InnerText.ToLower().Equals("yes");

                logger.Write("this.IndexByGroup:" + this.IndexByGroup);

                ls = root.GetElementsByTagName("FormatConsolidate");
                if (ls != null && ls.Count > 0)
                    this.FormatConsolidate = ls.Item(0).InnerText.ToLower();

                logger.Write("this.FormatConsolidate:" + this.FormatConsolidate);                

                // Default of 720 when the element is absent. A value of 60 parses to 60, while
                // text that is not an integer makes int.Parse throw and Load return false.
                MinutesToDebug = 720;
                ls = root.GetElementsByTagName("MinutesToDebug");
                if (ls != null && ls.Count > 0)
                    MinutesToDebug = int.Parse(ls.Item(0).InnerText.ToString());

                logger.Write("this.MinutesToDebug:" + MinutesToDebug.ToString());

                ls = root.GetElementsByTagName("Log");
                if (ls != null && ls.Count > 0)
                    this.modeLog = ls.Item(0).InnerText.ToLower().Equals("yes");

                logger.Write("this.modeLog:" + this.modeLog.ToString());

                // Replaces the logging state enabled in the constructor with the file's Log
                // setting.
                DEBUG.setLoggin(this.modeLog);

                DebugFiles = false;
                ls = root.GetElementsByTagName("DebugFiles");
                if (ls != null && ls.Count > 0)
                    this.DebugFiles = ls.Item(0).InnerText.ToLower().Equals("yes");

                logger.Write("this.DebugFiles:" + this.DebugFiles.ToString());

                
                // Unlike the other flags this one defaults to true, so only an element whose text
                // is not yes turns it off.
                this.useSeparator = true;
                ls = root.GetElementsByTagName("UseSeparator");
                if (ls != null && ls.Count > 0)
                    this.useSeparator = ls.Item(0).InnerText.ToLower().Equals("yes");

                logger.Write("this.useSeparator:" + useSeparator.ToString());

                defaultDocumentType = "";
                ls = root.GetElementsByTagName("DefaultDocumentType");
                if (ls != null && ls.Count > 0)
                    this.defaultDocumentType = ls.Item(0).InnerText;

                logger.Write("this.defaultDocumentType:" + this.defaultDocumentType);

                ls = root.GetElementsByTagName("toEmail");
                if (ls != null && ls.Count > 0)
                    this.toEmail = ls.Item(0).InnerText.ToLower();

                logger.Write("this.toEmail:" + this.toEmail);

                ls = root.GetElementsByTagName("fromEmail");
                if (ls != null && ls.Count > 0)
                    this.fromEmail = ls.Item(0).InnerText.ToLower();

                logger.Write("this.fromEmail:" + this.fromEmail);

                ls = root.GetElementsByTagName("passwordEmail");
                if (ls != null && ls.Count > 0)
                    this.passwordEmail = ls.Item(0).InnerText;

                // The password is stored, but its value is never written to the log; a fixed mask
                // is written instead.
                logger.Write("this.passwordEmail:*****");

                ls = root.GetElementsByTagName("hostEmail");
                if (ls != null && ls.Count > 0)
                    this.hostEmail = ls.Item(0).InnerText.ToLower();

                logger.Write("this.hostEmail:" + this.hostEmail);

                ls = root.GetElementsByTagName("portEmail");
                // Port has no default: if the element is missing, the field keeps its previous
                // value, 0 on a fresh instance. A non-numeric value throws and fails the load.
                if (ls != null && ls.Count > 0)
                    this.port = int.Parse(ls.Item(0).InnerText.ToLower());

                logger.Write("this.port:" + this.port);

                ls = root.GetElementsByTagName("enableSSLEmail");
                if (ls != null && ls.Count > 0)
                    this.enableSSLEmail = ls.Item(0).InnerText.ToLower().Equals("yes");

                logger.Write("this.enableSSLEmail:" + this.enableSSLEmail);

                activeEmail = false;
                ls = root.GetElementsByTagName("activeEmail");
                if (ls != null && ls.Count > 0)
                    this.ActiveEmail= ls.Item(0).InnerText.ToLower().Equals("yes");

                logger.Write("this.ActiveEmail:" + this.ActiveEmail);


                ls = root.GetElementsByTagName("ShowAgency");
                if (ls != null && ls.Count > 0)
                    this.showAgency= ls.Item(0).InnerText.ToLower().Equals("yes");

                logger.Write("this.ShowAgency:" + this.showAgency);

                ls = root.GetElementsByTagName("ShowProcess");
                if (ls != null && ls.Count > 0)
                    this.showProcess = ls.Item(0).InnerText.ToLower().Equals("yes");

                logger.Write("this.ShowProcess:" +this.ShowProcess);

                ls = root.GetElementsByTagName("ShowIndex");
                if (ls != null && ls.Count > 0)
                    this.showIndex = ls.Item(0).InnerText.ToLower().Equals("yes");

                logger.Write("this.ShowIndex:" + this.ShowIndex);

                ls = root.GetElementsByTagName("IndexShowed");
                if (ls != null && ls.Count > 0)
                    this.indexShowed = ls.Item(0).InnerText.ToString();

                logger.Write("this.IndexShowed:" + this.IndexShowed);


                //Valid Types
                validTypes = new ArrayList();
                // The list is recreated on each Load, so repeated loads do not accumulate entries.
                // Each Type element adds its trimmed text in document order, duplicates included.
                ls = root.GetElementsByTagName("Type");
                if (ls != null && ls.Count > 0)
                {
                    for (int i = 0; i < ls.Count; i++)
                    {
                        XmlNode type = ls.Item(i);
                        String text = type.InnerText.Trim();
                        this.ValidTypes.Add(text);
                        logger.Write("this.typeValid:" + text);
                    }
                }
                //Process Names
                processName = new Dictionary<string, ProcessData>();
                ls = root.GetElementsByTagName("Process");
                if (ls != null && ls.Count > 0)
                {
                    for (int i = 0; i < ls.Count; i++)
                    {
                        XmlNode proccessNode = ls.Item(i);
                        ProcessData process = new ProcessData();
                        // Attributes are read by position, not by name, so their order in the file
                        // matters: name, path, final paths, delete-separator flag, isPasivo flag,
                        // email position, email advice.
                        process.name = proccessNode.Attributes[0].InnerText.Trim();                                                               
                        process.path = proccessNode.Attributes[1].InnerText.Trim();
                        // Several repositories may be given, separated by semicolons: A;B becomes
                        // the array [A, B], which ProcessData rotates through.
                        process.finalPath = proccessNode.Attributes[2].InnerText.Trim().Split(';');
                        // These two flags test for true rather than yes, ignoring letter case.
                        process.isDeleteSeparator = proccessNode.Attributes[3].InnerText.Trim().ToLower().Equals("true");
                        process.isPasivo = proccessNode.Attributes[4].InnerText.Trim().ToLower().Equals("true");

                        process.emailPosition = int.Parse(proccessNode.Attributes[5].InnerText.Trim());
                        process.emailAdvice = proccessNode.Attributes[6].InnerText.Trim();
                        this.processName.Add(process.name, process);
                    }
                }

                // The default is kept in mixed case; the switch below lowercases the value, so
                // NextG matches the nextg case.
                this.processorType = "NextG";
                ls = root.GetElementsByTagName("ProcessorType");
                if (ls != null && ls.Count > 0)
                    this.processorType = ls.Item(0).InnerText.ToLower();
                logger.Write("this.ProcessorType:" + this.processorType);

                //Processors
                processors = new ArrayList();
                ls = root.GetElementsByTagName("Processor");
                if (ls != null && ls.Count > 0)
                {
                    for (int i = 0; i < ls.Count; i++)
                    {
                        // The first three child nodes are taken by position as the intermediate,
                        // final and error paths. The element's first attribute becomes the name
                        // given both to ProcessorData and to the processor.
                        XmlNode intermedia = ls.Item(i).ChildNodes[0];
                        XmlNode final = ls.Item(i).ChildNodes[1];
                        XmlNode error = ls.Item(i).ChildNodes[2];

                        logger.Write("Processor for:" + intermedia + "-" + final + error);
                        ProcessorData data = new ProcessorData(ls.Item(i).Attributes[0].Value, intermedia.InnerText.ToString(), final.InnerText.ToString(), error.InnerText.ToString());
                        // Each value picks one Barcoder subclass. An unrecognised type adds no
                        // processor, so Processors stays empty without any error. Each processor
                        // receives this Config while Load is still running, with processorType and
                        // the earlier settings already assigned.
                        switch(this.processorType.ToLower())
                        {
                            case ("filemanager"):
                                processors.Add(new BarcoderBI(ls.Item(i).Attributes[0].Value, data, this));    
                                break;                            
                            case ("nextg"):
                                processors.Add(new BarcoderNG(ls.Item(i).Attributes[0].Value, data, this));
                                break;
                            case ("separator"):
                                processors.Add(new BarcoderSeparator(ls.Item(i).Attributes[0].Value, data, this));
                                break;
                            case ("sharepoint"):
                                processors.Add(new BarcoderSharePoint(ls.Item(i).Attributes[0].Value, data, this));
                                break;
                        }
                    }
                }
                return true;
            }
            catch(Exception e)
            {
                // A fresh stack trace of the catch site is logged together with the exception
                // text, tagged with the Config - Load source.
                System.Diagnostics.StackTrace t = new System.Diagnostics.StackTrace(true);
                logger.Write("Error = "+ e.ToString() + "\r\n StackTrace =" +  t.ToString(), "Config - Load");
                return false;
            }
        }
        /// <summary>
        /// Per-process settings with a cursor into finalPath. Callers read the current repository,
        /// check that it exists, and advance to the next one.
        /// </summary>
        public class ProcessData
        {
            public String name { get; set; }
            public String path { get; set; }
            public String[] finalPath { get; set; }
            private int currentRepository;
            public bool isDeleteSeparator { get; set; }
            public bool isPasivo { get; set; }
            public int emailPosition { get; set; }
            public String emailAdvice { get; set; }

            public ProcessData()
            {
                // Starts at the first repository in the list.
                this.currentRepository = 0;
            }
            /// <summary>
            /// True only when the current repository directory exists. Any exception, such as from
            /// a null finalPath, is reported as false instead of thrown.
            /// </summary>
            public bool validateFinalPath()
            {
                try
                {
                    return System.IO.Directory.Exists(getCurrentFinalPath());
                }
                catch(Exception)
                {
                    return false;
                }
            }
            public void changeFinalPath()
            {
                // Wraps around: with three repositories the index goes 0, 1, 2, 0. When Load fills
                // finalPath through Split, the array has at least one entry.
                this.currentRepository = ((this.currentRepository+1) % this.finalPath.Length);                
            }
            public String getCurrentFinalPath()
            {
                // The index is not checked here; only changeFinalPath keeps it within the array.
                return this.finalPath[this.currentRepository];
            }
        }
        #endregion
    }
}
