/*
 * Builds and maintains the columns of WPF DataGrids from ColumnDefinition objects. The static
 * helpers turn each definition into a column. Its cell and editing templates come either from a
 * caller-supplied selector or from XAML resources with placeholder text replaced, and its header,
 * sorting and width come from the definition. GridColumnsHelper attaches to one grid, rebuilds its
 * columns when the data context changes and follows later adds and removes in the definitions
 * collection. It also writes user resizes and reorders back to the definitions through the shared
 * customizer commands. The tagged column types carry their definition and raise WidthChanged
 * whenever Width changes, which is how those resizes are observed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.ViewModel;
using QBPOSShell.ViewModel.Shared;

namespace QBPOSShell.Utils
{
	public static class GridHelper
	{
		#region public static void AdjustColumnWidth

		/// <summary>
		/// Freezes every column at its measured width. For each column, ActualWidth plus 4 is
		/// stored in the definition, passed to the Width customizer command with the grid as
		/// target, and then set as the column's fixed width; 80 becomes 84, for example. Every
		/// column must implement ITaggedDataGridColumn.
		/// </summary>
		private static void StoreAllColumnWidth(DataGrid dataGrid)
		{
			/**
			* This code attempts to fix the All Width problem on UWP 21.1.
			*/
			foreach (DataGridColumn column in dataGrid.Columns)
			{
				(column as ITaggedDataGridColumn).ColumnDef.Width = column.ActualWidth + 4;
				ViewModel.Shared.ColumnsCustomizerCommands.Width.Execute((column as ITaggedDataGridColumn).ColumnDef,
					dataGrid);
				column.Width = column.ActualWidth + 4;
			}
		}

		/// <summary>
		/// Switches all columns to Auto so they size to their content.
		/// </summary>
		public static void AdjustColumnWidth(this DataGrid source)
		{
			foreach (var column in source.Columns)
			{
				column.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
			}

			// Running the store step at ApplicationIdle puts it after layout has measured the Auto
			// columns, so ActualWidth reflects their content rather than the old widths.
			Action heavy = () => StoreAllColumnWidth(source);

			source.Dispatcher.BeginInvoke(heavy, DispatcherPriority.ApplicationIdle);
		}

		#endregion public static void AdjustColumnWidth

		#region Column provider

		/// <summary>
		/// The Select is deferred, so columns are created, and templates loaded, each time the
		/// result is enumerated. A non-null template from the selector wins. Otherwise a List
		/// lookup gets lookup templates, any other lookup gets combo box templates, Bool gets check
		/// box templates, and everything else gets a text column bound to the definition's Name.
		/// </summary>
		public static IEnumerable<DataGridColumn> ColumnFactory(this IEnumerable<ColumnDefinition> source, Func<ColumnDefinition, DataTemplate> selector, object dataContext)
		{
			return source.Select(x =>
			{
				DataGridColumn dcol;
				var temp = selector(x);

				// Custom template selector has been chosen (for hyperlink display)
				if (temp != null)
				{
					dcol = new TaggedDataGridTemplateColumn
					{
						ColumnDef = x,
						SortMemberPath = x.Name,
						CellTemplate = temp,
					};
				}
				// Address standard editors (not hyperlink)
				else if (x.LookupType != FieldLookupType.None)
				{
					if (x.LookupType == FieldLookupType.List)
					{
						dcol = new TaggedDataGridTemplateColumn
						{
							ColumnDef = x,
							SortMemberPath = x.Name,
							CellTemplate = LookupCellTemplateSelector(x, false),
							CellEditingTemplate = LookupCellTemplateSelector(x, true),
						};
					}
					else
					{
						dcol = new TaggedDataGridTemplateColumn
						{
							ColumnDef = x,
							SortMemberPath = x.Name,
							CellTemplate = ComboBoxCellTemplateSelector(x, false),
							CellEditingTemplate = ComboBoxCellTemplateSelector(x, true),
						};
					}
				}
				else if (x.FieldType == FieldType.Bool)
				{
					dcol = new TaggedDataGridTemplateColumn
					{
						ColumnDef = x,
						SortMemberPath = x.Name,
						CellTemplate = CheckBoxCellTemplateSelector(x, false),
						CellEditingTemplate = CheckBoxCellTemplateSelector(x, true),
					};
				}
				else
				{
					// A text column writes edits back to the source when the cell loses focus, and
					// it shows the value through the definition's DisplayFormat.
					dcol = new TaggedDataGridTextColumn(x.FieldLength)
					{
						ColumnDef = x,
						Binding = new Binding
						{
							UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
							Path = new System.Windows.PropertyPath(x.Name),
							StringFormat = x.DisplayFormat,
						}
					};
				}
				dcol.Header = x.Caption;
				dcol.CanUserSort = x.IsSortable;
				// Width rule: IsStar gives one star share; otherwise a positive Width is used in
				// device-independent units (120 gives 120) and 0 or less gives Auto.
				if (x.IsStar)
				{
					dcol.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
				}
				else
				{
					dcol.Width = x.Width > 0 ? new DataGridLength(x.Width) : DataGridLength.Auto;
				}

				return dcol;
			});
		}

		/// <summary>
		/// Same column rules as ColumnFactory, except that the selector is not consulted and the
		/// context decides which definitions are flagged as hyperlinks. The flag is copied onto
		/// each column's IsHyperLink.
		/// </summary>
		public static IEnumerable<DataGridColumn> ColumnFactoryWithInPlaceEditing(this IEnumerable<ColumnDefinition> source, Func<ColumnDefinition, DataTemplate> selector, object dataContext, object context)
		{
			//issue#13366 -QBPOS:  Alt+2 Duty & weigh,the line1 and line2 make clicking work,but the line3 and line4's words are suggesting they make clickable
			//issue#13400 - while cell editing,the cell value is highlighting and can't be edited
			return source.Select(x =>
			{

				// The flag is written on the definition object itself and only ever set to true
				// here, so it stays set for later uses of the same definition, for example in
				// DocItemCellTemplateSelector.
				if (context is SaleVM)
				{
					if (x.Name == "Data.Mgn" ||
						x.Name == "Data.DocItmUsrDisc" ||
						x.Name == "Data.SPIF" ||
						x.Name == "Data.CommissionPrc" ||
						x.Name == "Data.DocItemDiscLvl" ||
						x.Name == "Data.Desc2" ||
						x.Name == "Data.ALU" ||
						x.Name == "Data.SerialNum" ||
						x.Name == "Data.UPC" ||
						x.Name == "Data.ItemClerk" ||
						x.Name == "Data.Desc1" ||
						x.Name == "Data.Attr" ||
						x.Name == "Data.Qty" ||
						x.Name == "Data.Size" ||
						x.Name == "Data.TaxCd" ||
						x.Name == "Data.InvcItemPrc" ||
						x.Name == "Data.ExtPrc")
					{
						x.IsHyperlink = true;
					}
				}

				if (context is VoucherVM)
				{
					if (x.Name == "Data.Mgn" ||
						x.Name == "Data.DocItmUsrDisc" ||
						x.Name == "Data.SPIF" ||
						x.Name == "Data.CommissionPrc" ||
						x.Name == "Data.DocItemDiscLvl" ||
						x.Name == "Data.Desc2" ||
						x.Name == "Data.ALU" ||
						x.Name == "Data.SerialNum" ||
						x.Name == "Data.UPC" ||
						x.Name == "Data.ItemClerk" ||
						x.Name == "Data.MgnPrc" ||
						x.Name == "Data.MupPrc" ||
						x.Name == "Data.Desc1" ||
						x.Name == "Data.Attr" ||
						x.Name == "Data.Size" ||
						x.Name == "Data.QBPrc1" ||
						x.Name == "Data.ItmRcvd" ||
						x.Name == "Data.ExtCost")
					{
						x.IsHyperlink = true;
					}
				}

				DataGridColumn dcol;

				// Address standard editors (not hyperlink)
				if (x.LookupType != FieldLookupType.None)
				{
					if (x.LookupType == FieldLookupType.List)
					{
						dcol = new TaggedDataGridTemplateColumn
						{
							ColumnDef = x,
							IsHyperLink = x.IsHyperlink,
							SortMemberPath = x.Name,
							CellTemplate = LookupCellTemplateSelector(x, false),
							CellEditingTemplate = LookupCellTemplateSelector(x, true),
						};
					}
					else
					{
						dcol = new TaggedDataGridTemplateColumn
						{
							ColumnDef = x,
							IsHyperLink = x.IsHyperlink,
							SortMemberPath = x.Name,
							CellTemplate = ComboBoxCellTemplateSelector(x, false),
							CellEditingTemplate = ComboBoxCellTemplateSelector(x, true),
						};
					}
				}
				else if (x.FieldType == FieldType.Bool)
				{
					dcol = new TaggedDataGridTemplateColumn
					{
						ColumnDef = x,
						IsHyperLink = x.IsHyperlink,
						SortMemberPath = x.Name,
						CellTemplate = CheckBoxCellTemplateSelector(x, false),
						CellEditingTemplate = CheckBoxCellTemplateSelector(x, true),
					};
				}
				else
				{
					// With an Explicit trigger the source is updated only when code calls
					// UpdateSource on the binding expression. The two Notify flags make the
					// binding raise SourceUpdated and TargetUpdated events.
					dcol = new TaggedDataGridTextColumn(x.FieldLength)
					{
						ColumnDef = x,
						IsHyperLink = x.IsHyperlink,
						Binding = new Binding
						{
							UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
							Path = new System.Windows.PropertyPath(x.Name),
							StringFormat = x.DisplayFormat,
							NotifyOnSourceUpdated = true,
							NotifyOnTargetUpdated = true,
					}
					};
				}
				dcol.Header = x.Caption;
				dcol.CanUserSort = x.IsSortable;
				if (x.IsStar)
				{
					dcol.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
				}
				else
				{
					dcol.Width = x.Width > 0 ? new DataGridLength(x.Width) : DataGridLength.Auto;
				}

				return dcol;
			});
		}

		/// <summary>
		/// Loads a XAML template resource and substitutes its placeholder text before parsing.
		/// Values are inserted as raw text, so the column name and format must be valid inside the
		/// template's markup.
		/// </summary>
		public static DataTemplate LookupCellTemplateSelector(ColumnDefinition col, bool forEditing)
		{
			Func<string, string> fieldnameMapper;
			if (forEditing)
			{
				fieldnameMapper = input =>
				{
					return input
						.Replace("xx_FieldName", col.Name)
						.Replace("xx_MaxLength", col.FieldLength.ToString())
					;
				};
				return (DataTemplate)XamlHelper.LoadXamlFromResource("/DynamicTemplates/LookupCellEditingTemplate.xaml", fieldnameMapper);
			}
			else
			{
				// The format becomes a binding fragment: a DisplayFormat of "N2" yields ",
				// StringFormat=N2", and an empty format yields "", which leaves the binding
				// unformatted.
				string format = string.IsNullOrEmpty(col.DisplayFormat) ? "" : $", StringFormat={col.DisplayFormat}";
				fieldnameMapper = input =>
				{
					return input
						.Replace("xx_FieldName", col.Name)
						.Replace("xx_Format", format)
					;
				};
				return (DataTemplate)XamlHelper.LoadXamlFromResource("/DynamicTemplates/LookupCellTemplate.xaml", fieldnameMapper);
			}

		}

		/// <summary>
		/// Only the field name is substituted; the display and editing variants differ only in the
		/// resource they load.
		/// </summary>
		public static DataTemplate ComboBoxCellTemplateSelector(ColumnDefinition col, bool forEditing)
		{
			Func<string, string> fieldnameMapper = input =>
			{
				return input
					.Replace("xx_FieldName", col.Name)
				;
			};

			if (forEditing)
				return (DataTemplate)XamlHelper.LoadXamlFromResource("/DynamicTemplates/ComboBoxCellEditingTemplate.xaml", fieldnameMapper);
			else
				return (DataTemplate)XamlHelper.LoadXamlFromResource("/DynamicTemplates/ComboBoxCellTemplate.xaml", fieldnameMapper);
		}

		public static DataTemplate CheckBoxCellTemplateSelector(ColumnDefinition col, bool forEditing)
		{
			Func<string, string> fieldnameMapper = input =>
			{
				return input
					.Replace("xx_FieldName", col.Name)
				;
			};

			if (forEditing)
				return (DataTemplate)XamlHelper.LoadXamlFromResource("/DynamicTemplates/CheckBoxCellEditingTemplate.xaml", fieldnameMapper);
			else
				return (DataTemplate)XamlHelper.LoadXamlFromResource("/DynamicTemplates/CheckBoxCellTemplate.xaml", fieldnameMapper);

		}
		/**
		* If this column is a hyperlink, then return the appropriate data template for it.
		*/
		public static DataTemplate DocItemCellTemplateSelector(ColumnDefinition col)
		{
			if (!col.IsHyperlink) return null;

			string format = string.IsNullOrEmpty(col.DisplayFormat) ? "" : $", StringFormat={col.DisplayFormat}";
			// Float values are right-aligned and every other field type is left-aligned.
			string alignment = col.FieldType == FieldType.Float ? "Right" : "Left";

			Func<string, string> fieldnameMapper = input =>
			{
				return input
					.Replace("xx_FieldName", col.Name)
					.Replace("xx_Format", format)
					.Replace("xx_Alignment", alignment)
					.Replace("xx_Parameter", col.Name)
				;
			};

			return (DataTemplate)XamlHelper.LoadXamlFromResource("/DynamicTemplates/DocItemCellTemplate.xaml", fieldnameMapper);
		}

		#endregion
	}

	/// <summary>
	/// Keeps one DataGrid's columns in step with the ColumnDefinitions exposed by its data context.
	/// </summary>
	public class GridColumnsHelper
	{
		private readonly DataGrid _grid;
		private readonly Func<ColumnDefinition, DataTemplate> _cellTemplateSelector;
		/// <summary>
		/// Stays false until the first layout load has finished, so that width changes made while
		/// building columns are not written back as user resizes.
		/// </summary>
		private bool _initialized;
		private object _dataContext;

		/// <summary>
		/// When isDocItems is true, the grid also scrolls to newly selected rows.
		/// </summary>
		public GridColumnsHelper(DataGrid grid, Func<ColumnDefinition, DataTemplate> cellTemplateSelector, bool isDocItems)
		{
			_grid = grid;
			_cellTemplateSelector = cellTemplateSelector;

			_grid.DataContextChanged += GridDataContextChanged;

			if (isDocItems)
			{
				_grid.SelectionChanged += GridSelectionChanged;
			}
		}

		private void LoadColumnsLayout(object dataContext)
		{
			_dataContext = dataContext;
			// Reads a public property named ColumnDefinitions from the data context by reflection.
			// It must hold ColumnDefinition items and also implement INotifyCollectionChanged,
			// because its add and remove notifications are subscribed to next.
			var defs = (IEnumerable<ColumnDefinition>)dataContext
				.GetType()
				.GetProperty("ColumnDefinitions")
				.GetValue(dataContext, null);

			var coll = defs as System.Collections.Specialized.INotifyCollectionChanged;
			coll.CollectionChanged += ColumnCollectionChanged;

			// User sorting is switched off while the columns are rebuilt, and its previous value
			// is restored once every column has been added.
			_grid.Columns.Clear();
			bool canUserSort = _grid.CanUserSortColumns;
			_grid.CanUserSortColumns = false;

			// Sale and voucher contexts get the in-place editing factory with the context passed
			// in. All other contexts go through the plain factory with this helper's template
			// selector. In both cases the definitions are added in Position order.
			if (dataContext is SaleVM || dataContext is VoucherVM)
			{
				defs.OrderBy(d => d.Position)
					.ColumnFactoryWithInPlaceEditing(_cellTemplateSelector, _grid.ItemsSource, dataContext)
					.ForEach(dgc =>
					{
						_grid.Columns.Add(dgc);
						//  I have to fire the event, otherwise, the columns are never wide enough, 
						//      and while something fixes this afterwards, this is annoying.
						(dgc as ITaggedDataGridColumn).WidthChanged += ColumnWidthChanged;
					});
			}
			else
			{
				defs.OrderBy(d => d.Position)
					.ColumnFactory(_cellTemplateSelector, _grid.ItemsSource)
					.ForEach(dgc =>
					{
						_grid.Columns.Add(dgc);
						//  I have to fire the event, otherwise, the columns are never wide enough, 
						//      and while something fixes this afterwards, this is annoying.
						(dgc as ITaggedDataGridColumn).WidthChanged += ColumnWidthChanged;
					});
			}


			_grid.CanUserSortColumns = canUserSort;

			// When the user drags a column to a new place, its new DisplayIndex becomes the
			// definition's Position and the Order customizer command is executed with the grid as
			// target.
			_grid.ColumnDisplayIndexChanged += (sn, e) =>
			{
				(e.Column as ITaggedDataGridColumn).ColumnDef.Position = e.Column.DisplayIndex;
				ViewModel.Shared.ColumnsCustomizerCommands.Order.Execute((e.Column as ITaggedDataGridColumn).ColumnDef, _grid);
			};

			_initialized = true;
		}

		private void ColumnCollectionChanged(
			object sender,
			System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Mirrors changes to the definitions collection in the grid; actions other than Add
			// and Remove only trigger the deferred refresh.
			switch (e.Action)
			{
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
					//  Access properties of the new column, and then force a width update.  
					//  This doesn't always happen, and if the grid column is too narrow at first its too late.
					if (_grid.Columns.Count != 0)
					{
						// This acts on the grid's current last column, before the columns for the
						// new items are built. A fixed value is assigned first so that the
						// following assignment is a Width change, which raises WidthChanged.
						ColumnDefinition col = (_grid.Columns.Last() as ITaggedDataGridColumn).ColumnDef;
						_grid.Columns.Last().Width = 100;
						_grid.Columns.Last().Width = (col.Width > 0) ? new DataGridLength(col.Width) : DataGridLength.Auto;
					}
					bool canUserSort = _grid.CanUserSortColumns;
					_grid.CanUserSortColumns = false;


					if (_dataContext is SaleVM || _dataContext is VoucherVM)
					{
						e.NewItems
							.Cast<ColumnDefinition>()
							.ColumnFactoryWithInPlaceEditing(_cellTemplateSelector, _grid.ItemsSource, _dataContext)
							.ForEach(dgc =>
							{
								ColumnDefinition def = (dgc as ITaggedDataGridColumn).ColumnDef;
								(dgc as ITaggedDataGridColumn).WidthChanged += ColumnWidthChanged;
								// A column is inserted at its Position only when that Position is
								// strictly between 0 and Count - 1; otherwise it is appended. With
								// 5 columns, Position 2 inserts at index 2, while Position 0 or 4
								// appends.
								if (def.Position > 0 && def.Position < _grid.Columns.Count - 1)
									_grid.Columns.Insert(def.Position, dgc);
								else
									_grid.Columns.Add(dgc);
							});
					}
					else
					{
						e.NewItems
							.Cast<ColumnDefinition>()
							.ColumnFactory(_cellTemplateSelector, _grid.ItemsSource)
							.ForEach(dgc =>
							{
								ColumnDefinition def = (dgc as ITaggedDataGridColumn).ColumnDef;
								(dgc as ITaggedDataGridColumn).WidthChanged += ColumnWidthChanged;
								if (def.Position > 0 && def.Position < _grid.Columns.Count - 1)
									_grid.Columns.Insert(def.Position, dgc);
								else
									_grid.Columns.Add(dgc);
							});
					}
					_grid.CanUserSortColumns = canUserSort;
					break;

				case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:

					// Columns are matched by the definition object they carry. ToArray takes a
					// snapshot before removal, so the Columns collection is not modified while it
					// is being enumerated.
					var deletedDefs = e.OldItems
						.Cast<ColumnDefinition>()
						.ToArray();

					_grid.Columns
						.Where(c => deletedDefs.Contains((c as ITaggedDataGridColumn).ColumnDef))
						.ToArray()
						.ForEach(c => _grid.Columns.Remove(c));
					break;
			}

			// if widths change, fire off event to update scrolling behavior
			// but do so less frequently to conserve CPU. See issue #9638.
			_grid.Dispatcher.BeginInvoke(new Action(DataGridRefresh), DispatcherPriority.Background);
		}

		/// <summary>
		/// Writes a user's width change back to the definition and the customizer commands.
		/// </summary>
		private void ColumnWidthChanged(
			object sender,
			EventArgs e)
		{
			if (!_initialized)
				return;

			// The handler acts only while the left button is down and a Thumb holds mouse capture,
			// as during a drag of a header resize gripper. Programmatic width changes are ignored.
			if (System.Windows.Input.Mouse.LeftButton != System.Windows.Input.MouseButtonState.Pressed
				|| System.Windows.Input.Mouse.Captured == null
				|| System.Windows.Input.Mouse.Captured.GetType() != typeof(System.Windows.Controls.Primitives.Thumb))
			{
				return;
			}

			var dgc = (DataGridColumn)sender;
			(sender as ITaggedDataGridColumn).ColumnDef.Width = dgc.ActualWidth;
			if (dgc.Width.IsStar)  // If the column was star, then once this is written, it can't be star, set width to the automatically caluclated width.
			{
				dgc.Width = dgc.ActualWidth;
			}

			ViewModel.Shared.ColumnsCustomizerCommands.Width.Execute((sender as ITaggedDataGridColumn).ColumnDef, _grid);
			// The star condition is true when the columns together are narrower than the grid; for
			// example, columns totalling 600 in an 800-wide grid give true.
			var starred = _grid.Columns.Sum(x => x.ActualWidth) < _grid.ActualWidth;
			ViewModel.Shared.ColumnsCustomizerCommands.StarCondition.Execute(starred, _grid);
		}

		/// <summary>
		/// Clears the selection before refreshing the items and then restores the same index, so
		/// the selection is applied again to the regenerated rows.
		/// </summary>
		private void DataGridRefresh()
		{
			int currentIndex = _grid.SelectedIndex;
			_grid.SelectedIndex = -1;
			_grid.Items.Refresh();
			_grid.SelectedIndex = currentIndex;
		}

		private void GridDataContextChanged(
			object sender,
			DependencyPropertyChangedEventArgs e)
		{
			// A null data context leaves the current columns in place.
			if (e.NewValue == null)
				return;

			// The layout load is queued at Normal priority rather than run inside the change
			// notification.
			Action ui = () => LoadColumnsLayout(e.NewValue);
			_grid.Dispatcher.BeginInvoke(ui, DispatcherPriority.Normal);
		}

		private void GridSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems == null) return;
			if (e.AddedItems.Count > 0)
			{
				// When several items are added to the selection, the last of them is scrolled into
				// view.
				_grid.ScrollIntoView(e.AddedItems[e.AddedItems.Count - 1]);
			}
		}
	}

	/// <summary>
	/// Template column that carries its ColumnDefinition and reports Width changes through an
	/// instance event.
	/// </summary>
	public class TaggedDataGridTemplateColumn : DataGridTemplateColumn, ITaggedDataGridColumn
	{
		static TaggedDataGridTemplateColumn()
		{
			// Overriding the Width metadata for this type makes OnWidthChanged run for each change
			// of Width on these columns.
			WidthProperty.OverrideMetadata(typeof(TaggedDataGridTemplateColumn),
				new FrameworkPropertyMetadata(OnWidthChanged));
		}

		public ColumnDefinition ColumnDef { get; set; }

		static void OnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((TaggedDataGridTemplateColumn)d).RaiseWidthChanged();
		}

		public event EventHandler<EventArgs> WidthChanged;

		void RaiseWidthChanged()
		{
			// Copying the delegate to a local means the null check and the call see the same set
			// of subscribers.
			EventHandler<EventArgs> handler = WidthChanged;
			if (handler != null)
			{
				handler(this, new EventArgs());
			}
		}

		public bool IsHyperLink
		{
			get; set;
		}

	}
	public class TaggedDataGridComboboxColumn : DataGridComboBoxColumn, ITaggedDataGridColumn
	{
		ColumnDefinition _columnDef;

		static TaggedDataGridComboboxColumn()
		{
			WidthProperty.OverrideMetadata(typeof(TaggedDataGridComboboxColumn),
				new FrameworkPropertyMetadata(OnWidthChanged));
		}

		/// <summary>
		/// Setting a non-null definition also gives the combo box editor a sealed style with a
		/// 2,0,4,0 margin and stretched horizontal alignment. Setting null keeps the current
		/// editing style.
		/// </summary>
		public ColumnDefinition ColumnDef
		{
			get { return _columnDef; }
			set
			{
				_columnDef = value;
				if (_columnDef == null)
				{
					return;
				}
				var defaultEditingElementStyle = new Style(typeof(ComboBox));
				defaultEditingElementStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(2, 0, 4, 0)));
				defaultEditingElementStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
				defaultEditingElementStyle.Seal();
				this.EditingElementStyle = defaultEditingElementStyle;
			}
		}

		static void OnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((TaggedDataGridComboboxColumn)d).RaiseWidthChanged();
		}

		public event EventHandler<EventArgs> WidthChanged;

		void RaiseWidthChanged()
		{
			EventHandler<EventArgs> handler = WidthChanged;
			if (handler != null)
			{
				handler(this, new EventArgs());
			}
		}

		public bool IsHyperLink { get; set; }
	}
}
