using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using QBPOSShell.Presentation.PivotTable.MatrixData;

namespace QBPOSShell.Presentation.PivotTable
{
    public enum NodeType
    {
        Normal,
        Aggregation,
    }

    /// <summary>
    /// One row or column of the pivot table as configured: its header and the criteria of the
    /// values it collects. The "::OTHER" node collects what no other node takes and is an
    /// aggregation node.
    /// </summary>
    public class AxisNodeConfig
    {
        private readonly NodeCriteria _nodeCriteria = new NodeCriteria();

        public string Header { get; set; }

        public string Criteria
        {
            get { return _nodeCriteria.Criteria; }
            set { _nodeCriteria.Criteria = value; }
        }

        public NodeCriteria NodeCriteria
        {
            get { return _nodeCriteria; }
        }

        public NodeType NodeType
        {
            get { return _nodeCriteria.Type == DimensionType.Other ? NodeType.Aggregation : NodeType.Normal; }
        }
    }

    /// <summary>
    /// Header cell of a row (IsAxisX false) or column. Its DataContext is its config; an edit of
    /// the header executes PivotTable.AxisModified.
    /// </summary>
    public class AxisNode : Control
    {
        static AxisNode()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AxisNode), new FrameworkPropertyMetadata(typeof(AxisNode)));
        }

        public AxisNode()
        {
            AddHandler(Binding.SourceUpdatedEvent, new System.EventHandler<DataTransferEventArgs>(OnHeaderUpdated));
        }

        public ushort MatrixIndex { get; set; }

        public ushort VisualIndex { get; set; }

        public bool IsAxisX { get; set; }

        public AxisNodeConfig NodeConfig { get; set; }

        public string Header
        {
            get { return NodeConfig.Header; }
        }

        public string Criteria
        {
            get { return NodeConfig.Criteria; }
        }

        /// <summary>
        /// What an edit of this node means: a node with values is renamed (or removed when its
        /// header is emptied), the null node gets a name, and the empty node at the end inserts a
        /// new one.
        /// </summary>
        public DimensionType NodeType
        {
            get
            {
                switch (NodeConfig.NodeCriteria.Type)
                {
                    case DimensionType.None:
                        return DimensionType.InsertNode;
                    case DimensionType.Null:
                        return DimensionType.AdditionNode;
                    case DimensionType.Other:
                        return DimensionType.Other;
                    default:
                        return DimensionType.Node;
                }
            }
        }

        private void OnHeaderUpdated(object sender, DataTransferEventArgs e)
        {
            PivotTable.AxisModified.Execute(new AxisNodeModified { IsAxisX = IsAxisX, Axis = this }, this);
        }
    }

    public class AxisNodeModified
    {
        public bool IsAxisX { get; set; }

        public AxisNode Axis { get; set; }
    }
}
