/*
 * Kinds of dimension; the shown dimension classes report None, Null, Other and OpenRange through
 * their DimensionType property.
 */
using System;

namespace QBPOSShell.Presentation.PivotTable.MatrixData
{
    public enum DimensionType
    {
        None,
        Single,
        Range,
        OpenRange,
        Null,
        Other,
        AllDimValue,
        Node,
        AdditionNode,
        InsertNode
    }
}
