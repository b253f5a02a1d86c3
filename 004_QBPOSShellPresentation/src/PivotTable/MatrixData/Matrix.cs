/*
 * Groups source objects into cells keyed by their X and Y dimension indices and totals a numeric
 * property per cell. Axes come either from given dimension lists or from
 * CreateDimensionsFromTheSource, which scans the source for distinct string values. CreateMatrix
 * must then run before any lookup: it builds _matrixValues and leaves _valueLookup sorted by hash
 * code for TryGetObjectKey. CalculateFacts fills each cell's Value from its objects, and GetValue
 * reads one cell or totals along one axis, with AllDimValuesIndex marking the axis to total.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;


namespace QBPOSShell.Presentation.PivotTable.MatrixData
{
    public class Matrix
    {
        /// <summary>
        /// GetValue and the AnyKeyExists methods probe OtherValueIndex apart from their 0-to-Count
        /// loops, and TryGetObjectKey reports InvalidIndex on both axes when an object is not
        /// found.
        /// </summary>
        internal const ushort AllDimValuesIndex = 0x8000;
        internal const ushort OtherValueIndex = 0x8002;
        internal const ushort InvalidIndex = 0xFFFF;

        private readonly DimensionCollection _axisX;
        private readonly DimensionCollection _axisY;
        /// <summary>
        /// Holds one cell per key that had at least one item; keys with no items are absent, which
        /// KeyExists and the totals rely on.
        /// </summary>
        private readonly Dictionary<MatrixKey, MatrixCell> _matrixValues;
        /// <summary>
        /// Pairs of cell key and source object, sorted by key while CreateMatrix groups cells, then
        /// re-sorted by the object's hash code for binary search in TryGetObjectKey.
        /// </summary>
        private readonly List<Tuple<MatrixKey, object>> _valueLookup;

        private Matrix()
        {
            _axisX = new DimensionCollection();
            _axisY = new DimensionCollection();

            _matrixValues = new Dictionary<MatrixKey, MatrixCell>();
            _valueLookup = new List<Tuple<MatrixKey, object>>();

        }

        /// <summary>
        /// A null axis sequence skips the import, leaving that collection as constructed.
        /// </summary>
        public Matrix(IEnumerable<IDimension> axisX,  IEnumerable<IDimension> axisY)
            : this()
        {
            if ( axisX != null )
                _axisX.ImportDimensions(axisX);

            if (axisY != null)
                _axisY.ImportDimensions(axisY);
        }

        /// <summary>
        /// Builds the axes only; CreateMatrix must still be called to fill the cells.
        /// </summary>
        public Matrix(IEnumerable source, PropertyDescriptor axisX, PropertyDescriptor axisY)
           : this()
        {
            CreateDimensionsFromTheSource(source, axisX, axisY);
        }


        /// <summary>
        /// For each axis with a non-null descriptor: resets it, collects distinct non-null values
        /// case-insensitively in the current culture, adds a null dimension when any item gave
        /// null, then adds a single-value dimension for each value no existing dimension already
        /// claims.
        /// </summary>
        internal void CreateDimensionsFromTheSource(IEnumerable source, PropertyDescriptor axisX, PropertyDescriptor axisY)
        {
            // An axis whose descriptor is null keeps its current dimensions untouched.
            if (axisX != null)
                _axisX.ResetToDefault();

            if (axisY != null)
                _axisY.ResetToDefault();

            bool axisNullXPresent = false;
            bool axisNullYPresent = false;

            HashSet<string> axisStringX = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
            HashSet<string> axisStringY = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);

            foreach (var item in source)
            {
                if (axisX != null)
                {
                    object xValue = axisX.GetValue(item);
                    if ( xValue != null )
                    {
                        // Axis values must be strings; any other type throws InvalidCastException
                        // here.
                        string value = (string)xValue;

                        if ( !axisStringX.Contains(value) )
                            axisStringX.Add(value);
                    }
                    else
                        axisNullXPresent = true;
                }

                if (axisY != null)
                {
                    var yValue = axisY.GetValue(item);
                    if (yValue != null)
                    {
                        string value = (string)yValue;

                        if (!axisStringY.Contains(value))
                            axisStringY.Add(value);
                    }
                    else
                        axisNullYPresent = true;
                }
            }

            if ( axisNullXPresent )
                _axisX.AddNullDimension(true);

            if (axisNullYPresent)
                _axisY.AddNullDimension(true);

            foreach (string value in axisStringX)
            {
                // GetDimensionIndex returning OtherValueIndex means no current dimension takes the
                // value, so only such values get a dimension of their own and none is added twice.
                if (_axisX.GetDimensionIndex(value) == Matrix.OtherValueIndex  && value != null)
                    _axisX.AddSingleStringValue(value, true);
            }

            foreach (string value in axisStringY)
            {
                if (_axisY.GetDimensionIndex(value) == Matrix.OtherValueIndex && value != null)
                    _axisY.AddSingleStringValue(value, true);
            }

            _axisX.MoveNoneToTheEnd();
            _axisY.MoveNoneToTheEnd();
        }


        /// <summary>
        /// Gives each item a key of its X and Y dimension indices, sorts by key so equal keys form
        /// contiguous runs, and turns each run into one cell. Both descriptors must be non-null.
        /// Example: keys (0,1),(2,0),(0,1) sort to (0,1),(0,1),(2,0), giving a two-object cell at
        /// (0,1) and a one-object cell at (2,0).
        /// </summary>
        public void CreateMatrix(IEnumerable source, PropertyDescriptor axisX, PropertyDescriptor axisY)
        {
            _matrixValues.Clear();
            _valueLookup.Clear();

            // MatrixKey is a struct, so reusing s_key stores a separate copy in each tuple.
            MatrixKey s_key = new MatrixKey();

            foreach (var item in source)
            {
                // Whatever index GetDimensionIndex returns, OtherValueIndex included, becomes part
                // of the key, so unmatched items still form a cell.
                s_key.IndexX = _axisX.GetDimensionIndex(axisX.GetValue(item));
                s_key.IndexY = _axisY.GetDimensionIndex(axisY.GetValue(item));

                _valueLookup.Add(new Tuple<MatrixKey, object>(s_key, item));
            }

            _valueLookup.Sort(
                (Tuple<MatrixKey, object> x, Tuple<MatrixKey, object> y) =>
                {
                    return x.Item1.CompareTo(y.Item1);
                });
            
            // An empty source leaves both collections empty; the final-run code below needs at
            // least one entry.
            if (_valueLookup.Count == 0)
                return;

            s_key = _valueLookup[0].Item1;

            int start = 0;

            // Each time the key changes, entries start to i-1 form the finished cell for the
            // previous key.
            for (int i = 1; i < _valueLookup.Count; i++)
            {
                int diff = _valueLookup[i].Item1.CompareTo(s_key);

                if ( diff != 0 )
                {
                    MatrixCell cell = new MatrixCell();
                    cell.Objects = new object[i - start];

                    for (int j = 0; j < (i  - start) ; j++)
                    {
                        cell.Objects[j] = _valueLookup[start + j].Item2;
                    }
                    _matrixValues.Add(s_key, cell);

                    start = i;
                    s_key = _valueLookup[i].Item1;
                }
            }

            // The last run is never closed inside the loop, so it is stored here.
            MatrixCell c = new MatrixCell();
            c.Objects = new object[_valueLookup.Count - start];

            for (int j = 0; j < (_valueLookup.Count - start); j++)
            {
                c.Objects[j] = _valueLookup[start + j].Item2;
            }
            _matrixValues.Add(s_key, c);
            
            // Key order is no longer needed once cells exist; hash order is what TryGetObjectKey's
            // binary search requires.
            _valueLookup.Sort(_lookupCmp);
        }

        private static readonly ObjectLookupComparer _lookupCmp = new ObjectLookupComparer();

        /// <summary>
        /// Finds the cell key of an object from the last CreateMatrix; obj must not be null, as its
        /// hash code is taken. The search lands on any entry with the same hash, so the code steps
        /// back to the first one and walks forward testing Equals. Example: hashes [3,5,5,5,9]
        /// searched for 5 may land on 2, step back to 1, then test 1 to 3. Returns false with both
        /// indices InvalidIndex when nothing matches.
        /// </summary>
        public bool TryGetObjectKey(object obj, out MatrixKey key)
        {
            key = new MatrixKey();

            key.IndexX = InvalidIndex;
            key.IndexY = InvalidIndex;

            
            Tuple<MatrixKey, object> t = new Tuple<MatrixKey, object>(key, obj);
            int index = _valueLookup.BinarySearch(t, _lookupCmp);

            if (index >= 0)
            {
                // The list is ordered by hash code, so all entries sharing obj's hash are
                // contiguous.
                int objectHash = obj.GetHashCode();
                // While the we have an object that has similar hash code then go back until we find
                // First index with the same hash code object
                for (; index > 0; index-- )
                {
                    if (_valueLookup[index - 1].Item2.GetHashCode() != objectHash)
                        break;
                }

                while (true)
                {
                    if ( obj.Equals( _valueLookup[index].Item2 ) )
                    {
                        key = _valueLookup[index].Item1;
                        return true;
                    }

                    index++;
                    // Goto next hash code, this is a performance critical code so making sure we do not find objects with the same hascode
                    if ((index < _valueLookup.Count) && ( _valueLookup[index].Item2.GetHashCode() == objectHash))
                        continue;

                    break;
                }

            }
            
            return false;
        }



        /// <summary>
        /// Orders lookup entries by their object's hash code alone, ignoring the key, with null
        /// tuples first; distinct objects with equal hashes compare as equal, which is why
        /// TryGetObjectKey scans the whole run.
        /// </summary>
        private class ObjectLookupComparer : IComparer<Tuple<MatrixKey, object>>
        {
            public int Compare(Tuple<MatrixKey, object> x, Tuple<MatrixKey, object> y)
            {
                if (x == null || y == null)
                {
                    if (x != null || y != null)
                    {
                        if (x != null)
                            return 1;
                        else
                            return -1;
                    }

                    return 0;
                }

                return x.Item2.GetHashCode().CompareTo(y.Item2.GetHashCode());
            }
        }


        /// <summary>
        /// Sets each cell's Value to the sum of factProp over its objects, converting by the
        /// property's declared type; a cell with no object array gets null. Nullable double or
        /// float values must be present, since .Value is read, and a value of any other type that
        /// is not IConvertible counts as 0.
        /// </summary>
        public void CalculateFacts(PropertyDescriptor factProp)
        {
            foreach (KeyValuePair<MatrixKey, MatrixCell> keyValue in _matrixValues)
            {
                keyValue.Value.Value = null;

                if (keyValue.Value.Objects == null)
                    continue;

                // Starting at 0 rather than null lets += accumulate, since null plus a number
                // stays null.
                keyValue.Value.Value = 0;

                foreach (object defValue in keyValue.Value.Objects)
                {
                    double factValue = 0;

                    object factPropValue = factProp.GetValue(defValue);

                    if (factProp.PropertyType == typeof(double))
                    {
                        factValue = (double)factPropValue;
                    }
                    else if (factProp.PropertyType == typeof(float))
                    {
                        factValue = (float)factPropValue;
                    }
                    else if (factProp.PropertyType == typeof(decimal))
                    {
                        factValue = (double)((decimal)factPropValue);
                    }
                    else if (factProp.PropertyType == typeof(double?))
                    {
                        double? d = (double?)factPropValue;
                        factValue = d.Value;
                    }
                    else if (factProp.PropertyType == typeof(float?))
                    {
                        float? f = (float?)factPropValue;
                        factValue = f.Value;
                    }
                    else if (factPropValue is IConvertible)
                    {
                        IConvertible convert = factPropValue as IConvertible;
                        // Conversion uses the current UI culture, which affects how numeric
                        // strings are read.
                        factValue = convert.ToDouble(System.Globalization.CultureInfo.CurrentUICulture);
                    }
                    
                    keyValue.Value.Value += factValue;
                }
            }
        }




        /// <summary>
        /// Tests one exact cell; AllDimValuesIndex has no special meaning here.
        /// </summary>
        public bool KeyExists(ushort keyX, ushort keyY)
        {
            MatrixKey key = new MatrixKey()
                                {
                                    IndexX = keyX,
                                    IndexY = keyY
                                };

            return _matrixValues.ContainsKey(key);

        }

        /// <summary>
        /// True when any cell with this X index holds items, checking the OtherValueIndex row first
        /// and then each Y index from 0 to the axis count minus 1.
        /// </summary>
        public bool AnyXKeyExists(ushort keyX)
        {
            MatrixKey key = new MatrixKey() { IndexX = keyX };

            key.IndexY = OtherValueIndex;
            if (_matrixValues.ContainsKey(key))
                return true;

            for (ushort i = 0; i < _axisY.Count; i++)
            {
                key.IndexY = i;
                if (_matrixValues.ContainsKey(key))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Mirror of AnyXKeyExists with the axes swapped.
        /// </summary>
        public bool AnyYKeyExists(ushort keyY)
        {
            MatrixKey key = new MatrixKey() { IndexY = keyY };

            key.IndexX = OtherValueIndex;
            if (_matrixValues.ContainsKey(key))
                return true;

            for (ushort i = 0; i < _axisX.Count; i++)
            {
                key.IndexX = i;
                if (_matrixValues.ContainsKey(key))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the objects of one exact cell; AllDimValuesIndex on either axis, or a missing
        /// cell, gives null, so no totals are gathered here.
        /// </summary>
        public object[] GetItems(ushort keyX, ushort keyY)
        {
            MatrixKey key = new MatrixKey();

            if (keyX != Matrix.AllDimValuesIndex && keyY != Matrix.AllDimValuesIndex)
            {
                key.IndexX = keyX;
                key.IndexY = keyY;

                if ( _matrixValues.TryGetValue(key, out MatrixCell cell))            
                    return cell.Objects;

            }

            return null;
        }
        /// <summary>
        /// With both indices concrete, returns that cell's Value. With keyY as AllDimValuesIndex,
        /// totals cells with X index keyX over Y indices 0 to Count-1 plus the OtherValueIndex
        /// cell; keyX as AllDimValuesIndex mirrors this along X, and both together give null.
        /// </summary>
        public double? GetValue(ushort keyX, ushort keyY)
        {
            MatrixKey key = new MatrixKey();

            if (keyX != Matrix.AllDimValuesIndex && keyY != Matrix.AllDimValuesIndex)
            {
                key.IndexX = keyX;
                key.IndexY = keyY;

                if (!_matrixValues.TryGetValue(key, out MatrixCell cell))
                    return null;

                return cell.Value;
            }

            if (keyX != Matrix.AllDimValuesIndex)
            {
                double? sum = null;
                key.IndexX = keyX;
                for (ushort j = 0; j < _axisY.Count; j++)
                {
                    key.IndexY = j;
                    
                    if ( _matrixValues.TryGetValue(key, out MatrixCell cell ) )
                    {
                        //If previous was null and current is valid then set current value as sum
                        if (!sum.HasValue)
                        {
                            // The first found cell seeds sum even when its Value is null, and then
                            // the next found cell seeds it again. Example: values null, 4, 2 give
                            // null, 4, then 6; the total stays null only when no found cell has a
                            // value.
                            sum = cell.Value;
                            continue;
                        }

                        if (cell.Value.HasValue)
                            sum += cell.Value;
                    }
                }

                //If previous was null and current is valid then set current value as sum
                key.IndexY = Matrix.OtherValueIndex;
                // The Other cell is added after the indexed cells by the same null-skipping rule.
                if (_matrixValues.TryGetValue(key, out MatrixCell otherCell))
                {
                    if (!sum.HasValue)
                    {
                        sum = otherCell.Value;
                    }
                    else
                    {
                        if (otherCell.Value.HasValue)
                            sum += otherCell.Value;
                    }
                }

                return sum;
            }

            // Same totalling along X for a fixed keyY.
            if (keyY != Matrix.AllDimValuesIndex)
            {
                double? sum = null;
                key.IndexY = keyY;
                for (ushort i = 0; i < _axisX.Count; i++)
                {
                    key.IndexX = i;

                    if (_matrixValues.TryGetValue(key, out MatrixCell cell))
                    {
                        //If previous was null and current is valid then set current value as sum
                        if (!sum.HasValue)
                        {
                            sum = cell.Value;
                            continue;
                        }
                        if (cell.Value.HasValue)
                            sum += cell.Value;
                    }
                }

                //If previous was null and current is valid then set current value as sum
                key.IndexX = Matrix.OtherValueIndex;
                if (_matrixValues.TryGetValue(key, out MatrixCell otherCell))
                {
                    if (!sum.HasValue)
                    {
                        sum = otherCell.Value;
                    }
                    else
                    {
                        if (otherCell.Value.HasValue)
                            sum += otherCell.Value;
                    }
                }
                return sum;
            }

            // Both indices are AllDimValuesIndex: no grand total is computed.
            return null;
        }


        internal DimensionCollection DimensionX
        {
            get { return _axisX; }
        }

        internal DimensionCollection DimensionY
        {
            get { return _axisY; }
        }

    }
}
