/*
 * Code-behind for a report grid that builds its DataGrid columns from a ReportRunner taken from
 * the DataContext. The runner is fetched lazily on first use, normally when SelectedSid is set,
 * and its start, finish, heading and column notifications are subscribed once at that point. The
 * DataContext must therefore already hold a runner by then, and a later DataContext change is not
 * picked up. A start clears the title, rows and columns; a column notification adds a column for
 * each visible descriptor of the runner's list; and a finish binds the list as the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using QBPOSShell.ViewModel;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.View.Reports
{
	public partial class ReportTable : UserControl
	{
		public ReportTable()
		{
			InitializeComponent();
			_reportRunner = new Lazy<ReportRunner>(GetRunner);
		}

		private ReportRunner GetRunner()
		{
			var runner = MiscUtils.GetProperty<ReportRunner>(DataContext, "ReportRunner");
			runner.WhenStarted.Subscribe(_ => ProcessStarted());
			runner.WhenFinished.Subscribe(_ => ProcessFinished());
			runner.WhenHeading.Subscribe((ReportHeading h) => tbTitle.Inlines.Add(h.Title));
			runner.WhenColumns.Subscribe((ReportColumns c) => ProcessReportColumns(c));
			return runner;
        }

        #region Event Handlers

        public void ProcessStarted()
        {
            dgTable.ItemsSource = null;
            tbTitle.Inlines.Clear();
            dgTable.Columns.Clear();
            // With auto-generation off, only the columns built in ProcessReportColumns appear.
            dgTable.AutoGenerateColumns = false;
        }

        public void ProcessFinished()
        {
            dgTable.ItemsSource = _reportRunner.Value.List;
        }

        public void ProcessReportColumns(ReportColumns columns)
        {
            // Columns come from the runner list's item properties. Descriptors with a negative
            // VisualIndex get no column.
            var reportColumnDescriptors = _reportRunner.Value.List
                .GetItemProperties(null)
                .OfType<ReportColumnDescriptor>()
                .Where(rcd => rcd.VisualIndex >= 0)
                .ToList();

            // Columns are ordered by VisualIndex, with ties broken by DataIndex. For example, (1,
            // 5) and (1, 2) put the DataIndex 2 column first.
            reportColumnDescriptors.Sort((x, y) =>
                {
                    int compare = x.VisualIndex.CompareTo(y.VisualIndex);
                    if (compare == 0)
                    {
                        compare = x.DataIndex.CompareTo(y.DataIndex);
                    }
                    return compare;
                });

            foreach (var rcd in reportColumnDescriptors)
            {
                DataGridBoundColumn column;
                if (rcd.ReportColumn.DataType == FieldType.Boolean)
                {
                    column = new DataGridCheckBoxColumn();
                }
                else
                {
                    column = new DataGridTextColumn();

                    // Only Decimal and Double text columns are right-aligned; other types keep the
                    // default cell style.
                    var rightAlignStyle = (Style)dgTable.Resources["RightAlignedCell"];
                    if (rcd.ReportColumn.DataType == FieldType.Decimal ||
                        rcd.ReportColumn.DataType == FieldType.Double)
                    {
                        column.ElementStyle = rightAlignStyle;
                    }
                }

                column.Header = rcd.Caption;

                var binding = new Binding(rcd.Name) { Mode = BindingMode.OneWay };
                switch (rcd.ReportColumn.DataType)
                {
                    case FieldType.Decimal:
                        if (string.Compare(rcd.ReportColumn.FieldType, "qty", true) == 0)
                        {
                            // Quantities show up to two decimals with grouping, so 1234.5 shows as
                            // 1,234.5 and 3 shows as 3.
                            binding.StringFormat = "#,##0.##";
                        }
                        else if (string.Compare(rcd.ReportColumn.FieldType, "cur", true) == 0)
                        {
                            binding.StringFormat = "C";
                        }
                        else
                        {
                            binding.StringFormat = "N2";
                        }
                        break;

                    case FieldType.DateTime:
                        if (string.Compare(rcd.ReportColumn.FieldType, "dtm", true) == 0)
                        {
                            binding.StringFormat = "G";
                        }
                        else if (string.Compare(rcd.ReportColumn.FieldType, "dt", true) == 0)
                        {
                            binding.StringFormat = "d";
                        }
                        else if (string.Compare(rcd.ReportColumn.FieldType, "tm", true) == 0)
                        {
                            // Time fields use the culture's long time pattern with seconds when
                            // Dimension is true. Otherwise they show 24-hour hours and minutes,
                            // such as 14:05.
                            binding.StringFormat = rcd.ReportColumn.Dimension ? "T" : "HH:mm";
                        }
                        break;
                }

                column.Binding = binding;

                // Widths of 20 or less are ignored, and the column keeps its default width.
                if (rcd.Width > 20)
                {
                    column.Width = rcd.Width;
                }
                column.CanUserSort = false;
                dgTable.Columns.Add(column);
            }
        }
        #endregion Event Handlers

        public long SelectedSid
        {
            get
            {
                return _selectedSid;
            }
            set
            {
                _selectedSid = value;
                // Every set reruns the report, even with the same value. The first set also
                // creates the runner and its subscriptions.
                _reportRunner.Value.ExecuteReport(_selectedSid);
            }
        }

		private readonly Lazy<ReportRunner> _reportRunner;
		private long _selectedSid;
	}
}
