using DYMO.Label.Framework;

namespace PrintingLabels
{
	/// <summary>
	/// Represents printing settings.
	/// </summary>
	public class PrintParams
	{
		public PrintParams()
		{
		}


        /// <summary>
        /// Defaults to one copy, so a new PrintParams prints a single label.
        /// </summary>
        private int copies = 1;
        private FlowDirection flowDirection;
        private string jobTitle;


        /// <summary>
		/// Gets or sets number of copies of labels.
		/// </summary>
		/// <returns>Number of copies.
		/// If set to 0 or a negative number, one copy of label will be printed (i.e. the label is unique).
		/// </returns>
		public int Copies
		{
			get{
                // Zero or a negative value reads back as 1, while the setter keeps the raw value.
                // For example, Copies = -3 reads as 1.
                if (copies > 0)
                    return copies;
                else
				    return 1;
            }
			set{ copies  = value;}
		}


		/// <summary>
		/// Specifies the flow direction of the label content.
		/// </summary>
		public FlowDirection FlowDirection
		{
			get{ return flowDirection;}
			set{ flowDirection = value;}
		}

		 
		/// <summary>
		/// Specifies the print job title used to identify the job in LabelWriter print queue.
		/// If left blank, "Printing Label" is used as job title.
		/// </summary>
        public string JobTitle
		{
			// Only null falls back to the default title. An empty or whitespace string is passed
			// on unchanged.
			get{ return jobTitle ?? "Printing Label"; }
			set{ jobTitle = value;}
		}

		 
		/// <summary>
		/// Converts current PrintParams object to IPrintParams object used for framework printing calls.
		/// </summary>
		/// <returns>Instance of IPrintParams object.</returns>
        internal IPrintParams ConvertToIPrintParams()
		{
			// Built as LabelWriter parameters whatever the type of printer being printed to.
			IPrintParams printParams = new LabelWriterPrintParams();
			printParams.Copies = Copies;
			printParams.JobTitle = JobTitle;
            // The cast relies on this library's FlowDirection values matching the framework's
            // values.
            printParams.FlowDirection = (DYMO.Label.Framework.FlowDirection)FlowDirection;
			return printParams;
		}
	}
}
