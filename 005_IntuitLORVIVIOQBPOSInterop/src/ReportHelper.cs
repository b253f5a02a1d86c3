/*
 * Builds report catalogues and report grids from XML returned by POSService.RESTQuery.
 * ReadReportConfiguration asks for all report type ids, and ReadReportType then queries each type,
 * its subtypes and each report's factory config, keeping only named Grid or Graph reports.
 * ParseColumnDescription turns a column header element into an array indexed by column number.
 * FillReportingValues later uses each column's DataType to convert cell text into typed values.
 * The column array has to come from ParseColumnDescription before FillReportingValues runs,
 * because both place data by the same column index.
 */
namespace Intuit.LORVIVIO.QBPOSInterop
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    using ZenvoVel.Logging;

    public static class ReportHelper
    {
        /// <summary>
        /// A null service gives null; otherwise the result is always a one-element list. The type
        /// value is formatted into the query string through its text form, so a long SID works as
        /// well as a string.
        /// </summary>
        public static List<ReportType> ReadReportType(POSService service, object type)
        {
            var logger = new Logger(typeof(ReportHelper));
            if (service == null)
            {
                return null;
            }

            List<ReportType> ret;

            ReportType newReportType;
            ret = new List<ReportType>();
            newReportType = new ReportType();
            ret.Add(newReportType);

            // This first request sits outside the try, so anything it throws reaches the caller;
            // only the parsing below is guarded.
            string statement = service.RESTQuery(string.Format("report/config?type={0}", type));

            try
            {
                // A parse failure here, or a non-numeric report SID in Int64.Parse, is logged
                // together with the response text and stops the subtype scan. Reports collected
                // before the failure are kept and still get their details below.
                XElement root = XElement.Parse(statement);
                var element = root.Elements("Name").FirstOrDefault();
                // A missing Name falls back to the type value's text, so type 12 gives the name
                // "12".
                newReportType.Name = element == null ? type.ToString() : element.Value;
                element = root.Elements("Description").FirstOrDefault();
                newReportType.Description = element == null ? "" : element.Value;
                var subtypes = root.Elements("ReportSubType");

                foreach (XElement sub in subtypes)
                {
                    // Subtypes without a SID element are skipped; each subtype that has one costs
                    // one more request.
                    var id = sub.Elements("SID").FirstOrDefault();

                    if (id != null)
                    {
                        statement = service.RESTQuery(string.Format("report/config?type={0}&subtype={1}", type, id.Value));
                        XElement subroot = XElement.Parse(statement);
                        var subtypeNameElement = subroot.Elements("Name").FirstOrDefault();
                        // Every report found under this subtype records the subtype name, or null
                        // when the subtype response has no Name.
                        string subtypename = subtypeNameElement == null ? null : subtypeNameElement.Value;
                        var innerreports = subroot.Elements("Report");
                        foreach (XElement innerreport in innerreports)
                        {
                            var reportSid = innerreport.Elements("SID").FirstOrDefault();
                            if (reportSid != null)
                            {
                                var report = new ReportDescription { SubType = subtypename, Sid = Int64.Parse(reportSid.Value) };
                                newReportType.Reports.Add(report);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                logger.Error(string.Format("Data in error {0}", statement));
            }

            // In the second pass, one factory request per collected report fills Name,
            // Description, Output and Visible. A report whose response fails to parse keeps its
            // unset Name and is dropped by the filter below.
            foreach (ReportDescription report in newReportType.Reports)
            {
                statement = service.RESTQuery(string.Format("report/config?factory={0}", report.Sid));
                try
                {
                    XElement root = XElement.Parse(statement);


                    var element = root.Elements("Name").FirstOrDefault();
                    if (element != null)
                    {
                        report.Name = element.Value;
                    }

                    element = root.Elements("Description").FirstOrDefault();
                    if (element != null)
                    {
                        report.Description = element.Value;
                    }

                    element = root.Elements("Output").FirstOrDefault();
                    if (element != null)
                    {
                        report.Output = element.Value;
                    }

                    element = root.Elements("Visible").FirstOrDefault();
                    if (element != null)
                    {
                        // Only the exact lowercase text "true" sets Visible; "True" or "1" give
                        // false.
                        report.Visible = (element.Value == "true");
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    logger.Error(string.Format("Data in error {0}", statement));
                }
            }

            // The loop walks backwards so that RemoveAt does not shift entries not yet checked. A
            // report survives only with a non-empty Name and an Output of exactly "Grid" or
            // "Graph", so Output "grid" or "Text" is removed.
            for (int i = newReportType.Reports.Count - 1; i >= 0; i--)
            {
                if (string.IsNullOrEmpty(newReportType.Reports[i].Name))
                {
                    newReportType.Reports.RemoveAt(i);
                }
                else if (string.IsNullOrEmpty(newReportType.Reports[i].Output))
                {
                    newReportType.Reports.RemoveAt(i);
                }
                else if (newReportType.Reports[i].Output != "Grid" && newReportType.Reports[i].Output != "Graph")
                {
                    newReportType.Reports.RemoveAt(i);
                }
            }
            return ret;
        }

        /// <summary>
        /// A null service gives null; otherwise the result holds one ReportType for each numeric
        /// SID found under the ReportType elements.
        /// </summary>
        public static List<ReportType> ReadReportConfiguration(POSService service)
        {
            if (service == null)
            {
                return null;
            }

            var ret = new List<ReportType>();
            var ids = new List<long>();
            const string Statement = "report/config?type=all";

            // Unlike in ReadReportType, this parse is not inside a try, so a malformed response
            // throws to the caller.
            var str = service.RESTQuery(Statement);
            var xml = XElement.Parse(str);
            ids.Clear();
            foreach (var subRoot in xml.Elements("ReportType"))
            {
                var id = subRoot.Elements("SID").FirstOrDefault();
                long idValue;
                // SIDs that are missing or are not valid longs are skipped silently.
                if (id != null && Int64.TryParse(id.Value, out idValue))
                {
                    ids.Add(idValue);
                }
            }

            foreach (var id in ids)
            {
                // ReadReportType cannot return null here because service was checked above, so
                // each id adds exactly one ReportType.
                ret.AddRange(ReadReportType(service, id));
            }

            return ret;
        }

        /// <summary>
        /// A null node gives null. Each ColDesc with an integer colId becomes a ReportColumn whose
        /// caption is the element's text and whose other fields come from its attributes.
        /// </summary>
        public static ReportColumn[] ParseColumnDescription(XElement columnNode)
        {
            if (columnNode == null)
            {
                return null;
            }

            var columnDescriptions = new List<ReportColumn>();
            IEnumerable<XElement> colDescElements = columnNode.Elements("ColDesc");
            foreach (XElement colDesc in colDescElements)
            {
                XAttribute val = colDesc.Attributes("colId").FirstOrDefault();
                int intVal;
                ReportColumn current = null;
                // A ColDesc whose colId is missing or is not an integer produces no column at all.
                if (val != null && Int32.TryParse(val.Value, out intVal))
                {
                    current = new ReportColumn { ColumnNo = intVal };
                    columnDescriptions.Add(current);
                }

                if (current != null)
                {
                    current.Caption = colDesc.Value;

                    val = colDesc.Attributes("type").FirstOrDefault();
                    if (val != null)
                    {
                        current.FieldType = val.Value;
                    }

                    val = colDesc.Attributes("dataType").FirstOrDefault();
                    // A missing dataType is read as "String", and unknown names also map to
                    // String, so DataType is always set.
                    current.DataType = FieldTypeConverter.StringToFieldType(val == null ? "String" : val.Value);

                    // The dimension, hidden and sortable flags become true only for the exact text
                    // "true"; an absent attribute leaves false.
                    val = colDesc.Attributes("dimension").FirstOrDefault();
                    if (val != null)
                    {
                        current.Dimension = (val.Value == "true");
                    }

                    val = colDesc.Attributes("hidden").FirstOrDefault();
                    if (val != null)
                    {
                        current.Hidden = (val.Value == "true");
                    }

                    val = colDesc.Attributes("sortable").FirstOrDefault();
                    if (val != null)
                    {
                        current.Sortable = (val.Value == "true");
                    }

                    val = colDesc.Attributes("sort").FirstOrDefault();
                    if (val != null)
                    {
                        // "asc" gives Asc and any other value gives Desc; with no sort attribute,
                        // SortOrder keeps its default.
                        current.SortOrder = val.Value == "asc" ? SortOrder.Asc : SortOrder.Desc;
                    }

                    // Width, FieldId and DataSource stay 0 when the attribute is absent or is not
                    // an integer.
                    val = colDesc.Attributes("width").FirstOrDefault();
                    if (val != null && Int32.TryParse(val.Value, out intVal))
                    {
                        current.Width = intVal;
                    }

                    val = colDesc.Attributes("fieldId").FirstOrDefault();
                    if (val != null && Int32.TryParse(val.Value, out intVal))
                    {
                        current.FieldId = intVal;
                    }

                    val = colDesc.Attributes("datasource").FirstOrDefault();
                    if (val != null && Int32.TryParse(val.Value, out intVal))
                    {
                        current.DataSource = intVal;
                    }
                }
            }

            // Sorting by ColumnNo puts the highest number last, and that number sizes the array
            // below.
            columnDescriptions.Sort((x, y) => x.ColumnNo.CompareTo(y.ColumnNo));

            // With no usable ColDesc entries the list is empty and the array has length 0.
            var ret = new ReportColumn[columnDescriptions.Count == 0 ? 0 : columnDescriptions[columnDescriptions.Count - 1].ColumnNo + 1];
            var counter = 0;
            // Columns land at their colId, so the array can have gaps: colIds 0, 2 and 5 give
            // length 6, with slots 1, 3 and 4 null. With a repeated colId only one entry stays in
            // the slot, and List.Sort is not stable, so which one stays is not defined.
            foreach (var item in columnDescriptions)
            {
                ret[item.ColumnNo] = item;
                if (item.Hidden == false)
                {
                    counter++;
                }
            }

            return ret;
        }

        /// <summary>
        /// Writes converted values into cells at each element's column index, using columns for the
        /// types. cells needs at least columns.Length entries. Cells that no element names, or
        /// whose value is empty, keep what they held.
        /// </summary>
        public static void FillReportingValues(object[] cells, IEnumerable<XElement> elements, ReportColumn[] columns)
        {
            foreach (var element in elements)
            {
                var colIndex = -1;
                // This reads the attribute colID, while ParseColumnDescription reads colId, and
                // XML attribute names are case-sensitive.
                var val = element.Attributes("colID").FirstOrDefault();
                if (val != null)
                {
                    // TryParse sets colIndex to 0 when the text is not an integer, so such an
                    // element targets column 0. Only a missing colID keeps -1 and is skipped.
                    Int32.TryParse(val.Value, out colIndex);
                }

                if (colIndex >= 0 && colIndex < columns.Length)
                {
                    val = element.Attributes("value").FirstOrDefault();
                    if (val != null)
                    {
                        var data = val.Value;
                        if (!String.IsNullOrEmpty(data))
                        {
                            // The column's DataType picks the matching ServiceHelper converter;
                            // String and any other type store the raw text.
                            switch (columns[colIndex].DataType)
                            {
                                case FieldType.Int32:
                                    cells[colIndex] = ServiceHelper.AsInt32(data);
                                    break;
                                case FieldType.Int64:
                                    cells[colIndex] = ServiceHelper.AsInt64(data);
                                    break;
                                case FieldType.Double:
                                    cells[colIndex] = ServiceHelper.AsDouble(data);
                                    break;
                                case FieldType.Boolean:
                                    cells[colIndex] = ServiceHelper.AsBoolean(data);
                                    break;
                                case FieldType.Date:
                                    cells[colIndex] = ServiceHelper.AsDate(data);
                                    break;
                                default:
                                    cells[colIndex] = data;
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }
}
