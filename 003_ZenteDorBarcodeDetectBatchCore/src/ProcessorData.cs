/*
 * Holds the name and three folder paths of one processor: an intermediate folder, a final folder
 * and an error folder. Config.Load builds one from each Processor element and hands it to the
 * matching Barcoder.
 */
using System;


namespace ZenteDor.Barcode.DetectBatch.Core
{
    public class ProcessorData
    {
        private String name;
        private String intermediaPath;
        private String finalPath;        
        private String errorPath;
        #region Constructors
        public ProcessorData(String name, String intermediaPath, String finalPath, String errorPath )
        {
            // The name is set through its property while the paths go straight to fields; both
            // store the value the same way.
            this.Name = name;
            this.intermediaPath = intermediaPath;
            this.finalPath = finalPath;            
            this.errorPath = errorPath;
        }
        #endregion

        #region Propertys
        public String IntermediaPath
        {
            get { return intermediaPath; }
            set { intermediaPath = value; }
        }

        public String FinalPath
        {
            get { return finalPath; }
            set { finalPath = value; }
        }

        public String ErrorPath
        {
            get { return errorPath; }
            set { errorPath = value; }
        }

        public String Name
        {
            get { return name; }
            set { name = value; }
        }
        #endregion
    }
}
