using System;
using System.Globalization;

namespace QBPOSShell.Presentation.PivotTable.MatrixData
{
    /// <summary>
    /// Simple implementation of IDimension interface to provide comparable value dimension
    /// </summary>
    /// <typeparam name="T">Type of the value</typeparam>
    public class DimensionElementValue<T> : IDimension
        where T:struct, IComparable, IComparable<T>
    {
        private T _value;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">The value</param>
        public DimensionElementValue(T value)
        {
            _value = value;
        }
        /// <summary>
        /// Compares the element value with the given value
        /// </summary>
        /// <param name="value">Value to compare with</param>
        /// <returns>Result of the comparison</returns>
        public int CompareValue(object value)
        {
            // A null value counts as below the element, returning 1. A value of another type goes
            // to the non-generic CompareTo, which for the built-in numeric types throws
            // ArgumentException, for example an int element against a long.
            return value == null? 
                1 : 
                value.GetType() == typeof (T) ? 
                    _value.CompareTo((T) value) :
                    _value.CompareTo(value);
        }
        /// <summary>
        /// LowerBoundary
        /// </summary>
        public IComparable LowerBoundary
        {
            get { return _value; }
        }
        /// <summary>
        /// Whether the lower boundary is included
        /// </summary>
        public bool LowerIncluded
        {
            get { return true; } 
        } 
        /// <summary>
        /// Designate one-value type in add operation
        /// </summary>
        public DimensionType DimensionType
        {
            get { return DimensionType.Single; }
        }
    }

    /// <summary>
    /// CompareValue is positive when the value is below the range, negative when above, and 0 when
    /// inside. For 10..20 with min included and max excluded, 5 gives positive, 10 and 15 give 0,
    /// and 20 gives -1.
    /// </summary>
    internal class DimensionElementRange<T>: IDimension
        where T:struct, IComparable, IComparable<T>
    {
        private T _minValue;
        private T _maxValue;
        private bool _includeMin;
        private bool _includeMax;
        public DimensionElementRange(T min, T max, bool incMin, bool incMax)
        {
            _minValue = min;
            _maxValue = max;
            _includeMin = incMin;
            _includeMax = incMax;
        }

        public int CompareValue(object value)
        {
            if (value == null) 
                return 1;
            //compare to the min
            var i = value.GetType() == typeof (T) ? _minValue.CompareTo((T) value) : _minValue.CompareTo(value);
            if (i > 0) 
                return i;
            if (i == 0)
            {
                //if not includes min, then false ; otherwise true
                if (!_includeMin)
                    return 1;
                return 0;
            }
            //compare to the max
            i =  value.GetType() == typeof (T) ? 
                 _maxValue.CompareTo((T) value) :
                 _maxValue.CompareTo(value);
            // By this point the value is above the minimum. Only the maximum decides the result.
            if (i < 0) 
                return i;
            if (i == 0)
            {
                //if not include max, then false, otherwise true
                if (!_includeMax)
                    return -1;
                return 0;
            }

            return 0;
        }

        public IComparable LowerBoundary
        {
            get { return _minValue; }
        }

        public bool LowerIncluded
        {
            get { return _includeMin; }
        }

        public DimensionType DimensionType
        {
            get { return DimensionType.Range; }
        }
    }

    /// <summary>
    /// With _upperBoundary set, the range is every value up to the boundary. Otherwise it is every
    /// value from the boundary up. A missing side always matches.
    /// </summary>
    internal class DimensionElementOpenRange<T>:IDimension
        where T:struct, IComparable, IComparable<T>
    {
        T _boundary;
        bool _upperBoundary;
        bool _includeBoundary;
        public DimensionElementOpenRange(T boundary, bool upperBoundary, bool incBoundary)
        {
            _boundary = boundary;
            _upperBoundary = upperBoundary;
            _includeBoundary = incBoundary;
        }
        public int CompareValue(object value)
        {
            if (value == null)
                return 1;
            var i = value.GetType() == typeof(T) ? _boundary.CompareTo((T)value) : _boundary.CompareTo(value);
            if (_upperBoundary)
            {
                //if greater than upper boundary, then false; if smaller than, true;
                //if equal with, whether return false depends on _includeBoundary
                if (i < 0) return i;
                if (i == 0)
                {
                    if (!_includeBoundary)
                        return -1;
                    return 0;
                }
            }
            else
            {
                //if smaller than lower boundary, then false; if greater them, true;
                //if equal with, whether return false depends on _includeBoundary
                if (i > 0) return i;
                if (i == 0)
                {
                    if (!_includeBoundary)
                        return 1;
                    return 0;
                }
            }


            return 0;
        }

        public IComparable LowerBoundary
        {
            get {
                // An upper-bounded range has no lower limit, so it reports null. LowerIncluded is
                // then true.
                return _upperBoundary ? null : _boundary;
            }
        }

        public bool LowerIncluded
        {
            get { return _upperBoundary || _includeBoundary; }
        }

        public DimensionType DimensionType
        {
            get { return DimensionType.OpenRange; }
        }
    }

    internal class DimensionStringValue : IDimension
    {
        private string _value;
        internal DimensionStringValue(string value)
        {
            _value = value;
        }

        public int CompareValue(object value)
        {
            if (value == null)
                return 1;
            var cmpStr = value.GetType() == typeof (string) ? (string) value : value.ToString();
            // Case-insensitive in the current UI culture. Non-string values are compared through
            // ToString.
            return string.Compare(_value, cmpStr, true, CultureInfo.CurrentUICulture);
        }

        public IComparable LowerBoundary
        {
            // Upper-cased in the same culture as the comparison, so boundaries that differ only in
            // case are equal.
            get { return _value.ToUpper(CultureInfo.CurrentUICulture); }
        }

        public bool LowerIncluded
        {
            get { return true; }
        }

        public DimensionType DimensionType
        {
            get { return DimensionType.Single; }
        }
    }

    internal class DimensionStringRange : IDimension
    {
        private string _minValue;
        private string _maxValue;
        private bool _includeMin;
        private bool _includeMax;
        internal DimensionStringRange(string min, string max, bool incMin, bool incMax)
        {
            _minValue = min;
            _maxValue = max;
            _includeMin = incMin;
            _includeMax = incMax;
        }

        public int CompareValue(object value)
        {
            if (value == null)
                return 1;
            // A non-string value is compared through its ToString text, so numbers compare as
            // text, and "10" sorts before "9".
            var cmpStr = value.GetType() == typeof(string) ? (string)value : value.ToString();

            //compare to the min
            var i = string.Compare( _minValue, cmpStr, true,CultureInfo.CurrentUICulture);
            // Same sign rule as the generic range: positive below the minimum, negative above the
            // maximum, and 0 inside.
            if (i > 0)
                return i;
            if (i == 0)
            {
                //if not includes min, then false ; otherwise true
                if (!_includeMin)
                    return 1;
                return 0;
            }
            //compare to the max
            i = string.Compare(_maxValue, cmpStr, true,CultureInfo.CurrentUICulture); 
            if (i < 0)
                return i;
            if (i == 0)
            {
                //if not include max, then false, otherwise true
                if (!_includeMax)
                    return -1;
                return 0;
            }

            return 0;
        }

        public IComparable LowerBoundary
        {
            get { return _minValue.ToUpper(CultureInfo.CurrentUICulture); }
        }

        public bool LowerIncluded
        {
            get { return _includeMin; }
        }

        public DimensionType DimensionType
        {
            get { return DimensionType.Range; }
        }
    }
}
