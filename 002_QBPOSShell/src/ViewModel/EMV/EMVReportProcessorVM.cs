/*
 * Turns a list of report lines into a print-preview document. The constructor picks a tabular or
 * plain layout from the format and builds a WPF FlowDocument; ShowPreview then converts it through
 * an in-memory XPS package into FixedDocSeq for binding. Both layouts fill the same flowDocObject
 * and end by calling ShowPreview, so all the work happens during construction. A format other than
 * the two enum values builds nothing and leaves FixedDocSeq null. Failures in the XPS step are
 * only logged.
 */
namespace QBPOSShell.ViewModel.EMV
{
    using System;
    using System.Collections;
    using System.Windows.Documents;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    
    using Intuit.LORVIVIO.QBPOSInterop;
    
    using ZenvoVel.Logging;
    using System.IO.Packaging;
    using System.IO;
    using System.Windows.Xps.Serialization;
    using System.Windows.Xps.Packaging;
    using System.Windows.Xps;
    using System.Windows.Markup;
    using System.Diagnostics;
    using Autofac;
    using System.Dynamic; 

using Intuit.LORVIVIO.Common;

    public class EMVReportProcessorVM : ViewModelBase
    {
        FlowDocument flowDocObject = new FlowDocument();
        FlowDocumentScrollViewer flowDocScrollViewObj = new FlowDocumentScrollViewer();
        /// <summary>
        /// Report lines as passed in; every element is read as a string, so an element of another
        /// type causes an InvalidCastException.
        /// </summary>
        private ArrayList reportData;
        private Logger _loggerinstance;

        /// <summary>
        /// Stored as the int value of the enum and compared against the enum values cast to int.
        /// </summary>
        public int ReportFormat { get; set; }
        public FixedDocumentSequence _fixedDocSeq;
        /// <summary>
        /// The setter raises PropertyChanged, so bindings see the value ShowPreview assigns.
        /// </summary>
        public FixedDocumentSequence FixedDocSeq
        {
            get
            {
                return _fixedDocSeq;
            }
            set
            {
                this._fixedDocSeq = value;
                this.RaisePropertyChanged("FixedDocSeq");
            }
        }

        public EMVReportProcessorVM(IComponentContext context, OverlayManager overlay, ArrayList ArrayData, EmvConstants.ReportFormat format)
        {
            this.reportData = ArrayData;
            flowDocObject.ColumnWidth = 700;
            this.ReportFormat = (int)format;
            _loggerinstance = new Logger(GetType());            
            
            if (ReportFormat == (int)EmvConstants.ReportFormat.TabluarType)
            {
                createTablularFormat();
            }
            else if (ReportFormat == (int)EmvConstants.ReportFormat.DocumentType)
            {
                createNormalFormat();
            }
        }

        /// <summary>
        /// Default view for EMV Reports
        /// </summary>
        private void createNormalFormat()
        {
            // Plain layout: all lines go into one monospaced paragraph, each followed by a newline
            // inline, so the line breaks follow the list order exactly.
            _loggerinstance.Debug("Preparing the Document Type report for EMV - Normal Format");
            Paragraph paragraph = new Paragraph();
            paragraph.FontFamily = new FontFamily("Courier New");
            paragraph.FontSize = 18.0;
            foreach (string data in reportData)
            {
                paragraph.Inlines.Add(data);
                paragraph.Inlines.Add("\n");
            }
            flowDocObject.Blocks.Add(paragraph);
            ShowPreview(flowDocObject);
        }
        /// <summary>
        /// Converts the FlowDocument to the FixedDocumentSequence object
        /// </summary>
        private void ShowPreview(FlowDocument fd)
        {
            // Also hands the document to the scroll viewer; the preview itself comes from the XPS
            // conversion below.
            flowDocScrollViewObj.Document = fd;            
            try
            {
                _loggerinstance.Debug("Preparing EMV Report Preview");
                MemoryStream ms = new MemoryStream();
                // The package lives only in the MemoryStream. Nothing is written to disk except
                // the empty temp file that GetTempFileName creates to get a unique name.
                Package package = Package.Open(ms, FileMode.Create, FileAccess.ReadWrite);
                string packageUriString = System.IO.Path.GetTempFileName();
                packageUriString = "Pack://" + packageUriString;
                System.Uri packageUri = new System.Uri(packageUriString);
                // PackageStore needs a URI that is not already registered, and a fresh temp file
                // name on each call keeps it distinct. The XpsDocument gets the same URI, so its
                // parts resolve through this PackageStore entry.
                PackageStore.AddPackage(packageUri, package);
                XpsDocument doc = new XpsDocument(package, CompressionOption.Fast, packageUri.AbsoluteUri);
                XpsDocumentWriter xpsDocWriter = XpsDocument.CreateXpsDocumentWriter(doc);
                xpsDocWriter.Write((fd as IDocumentPaginatorSource).DocumentPaginator);
                // Read back as a FixedDocumentSequence; assigning it through the property notifies
                // bindings.
                FixedDocSeq = doc.GetFixedDocumentSequence();                
                _loggerinstance.Debug("EMV Report Shown Successfully");
            }
            catch (Exception)
            {
                // Any failure is logged at debug level and swallowed, so FixedDocSeq keeps its
                // earlier value, which is null on a first failure.
                _loggerinstance.Debug("Error occured during creation of EMV Report");
            }
        }

        /// <summary>
        /// Preview determinator for EMV Reports
        /// </summary>
        private void createTablularFormat()
        {
            // Tabular layout: element 0 becomes a centered heading row in row group 0, and each
            // later element becomes a row in row group 1. reportData therefore needs at least one
            // element, or reading the heading throws.
            _loggerinstance.Debug("Preparing the Tabular Type report for EMV - Tabular Format");
            Table tablularData = new Table();
            flowDocObject.Blocks.Add(tablularData);
            int numOfCols = 2;            
            tablularData.Background = System.Windows.Media.Brushes.White;
            tablularData.RowGroups.Add(new TableRowGroup());
            tablularData.RowGroups[0].Rows.Add(new TableRow());
            TableRow rowHeading = tablularData.RowGroups[0].Rows[0];
            rowHeading.FontFamily = new FontFamily("Courier New");
            rowHeading.FontSize = 24;
            rowHeading.FontWeight = System.Windows.FontWeights.Bold;

            // Add a centered header
            string data = (string)reportData[0];
            Paragraph par = new Paragraph(new Run(data));
            par.TextAlignment = TextAlignment.Center;
            par.FontFamily = new FontFamily("Courier New");
            par.FontSize = 18;
            rowHeading.Cells.Add(new TableCell(par));
            // The heading cell spans 6 columns, the same span the single-cell data rows use below.
            rowHeading.Cells[0].ColumnSpan = 6;

            // Add values under columns nad rows
            tablularData.RowGroups.Add(new TableRowGroup());
            for (int i = 0; i < numOfCols; i++)
            {
                tablularData.Columns.Add(new TableColumn());
            }

            // traversing each row to fill the cells of newly created row dynamically
            for (int i = 0; i < reportData.Count - 1; i++)
            {
                tablularData.RowGroups[1].Rows.Add(new TableRow());
                // Row i of group 1 is the row just added, since rows are appended in the same
                // order as i.
                TableRow row = tablularData.RowGroups[1].Rows[i];               

                // splitting wth comma to get the required key and value pair ( now the separator is comma)
                string stringValue = (string)reportData[i + 1];
                string[] arr = null;
                if (stringValue != null)
                {
                    arr = stringValue.Split(',');
                }
                // A line with a comma becomes a label cell spanning 2 and a value cell spanning 4,
                // and any text after a second comma is dropped. For example, "Terminal,42,x" gives
                // the label "Terminal" and the value "42", and "x" is lost.
                if (arr.Length > 1)
                {
                    //  left aligned of data
                    Paragraph parData = new Paragraph(new Run(arr[0]));
                    parData.TextAlignment = TextAlignment.Left;
                    parData.FontFamily = new FontFamily("Courier New");
                    parData.FontSize = 18;

                    // now add the data to the column
                    Paragraph par1 = new Paragraph(new Run(arr[1]));
                    par1.FontFamily = new FontFamily("Courier New");
                    par1.FontSize = 18;
                    par1.TextAlignment = TextAlignment.Left;

                    row.Cells.Add(new TableCell(parData));
                    row.Cells[0].ColumnSpan = 2;
                    row.Cells.Add(new TableCell(par1));
                    row.Cells[1].ColumnSpan = 4;
                }
                else
                {
                    // A line without a comma fills one cell with the whole text, spanning 6.
                    Paragraph parData = new Paragraph(new Run(arr[0]));
                    parData.FontFamily = new FontFamily("Courier New");
                    parData.FontSize = 18;
                    row.Cells.Add(new TableCell(parData));

                    // adding colspan to make the font more visible
                    row.Cells[0].ColumnSpan = 6;
                }
            }
            // Runs only after every row has been added, since the XPS conversion captures the
            // document at this point.
            ShowPreview(flowDocObject);
        }
        /// <summary>
        /// The finalizer only logs; it releases nothing.
        /// </summary>
        ~EMVReportProcessorVM()
        {
            _loggerinstance.Debug("EMVReportProcessor Destructor called");
        }
    }
}
