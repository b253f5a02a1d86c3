/*
 * Parses a pivot-table criteria string into a single value, a closed range, an open range, or the
 * special NULL and OTHER markers. It then turns the parsed form into a typed dimension object.
 * Setting Criteria runs ParseCriteria, which resets every parsed field and stores a normalised
 * criteria string. CreateTypedDimension later reads those fields, so it reflects the most recent
 * assignment. Shield and Unshield handle escaping of backslashes and colons, and they share one
 * static StringBuilder under a lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using QBPOSShell.Presentation.PivotTable.MatrixData;

namespace QBPOSShell.Presentation.PivotTable {
    /// <summary>
    /// The <see cref="NodeCriteria"/> parses the criteria and create the typed instance from it.
    /// The criteria consists of the single element or range. In the latter case the strings of the start and the
    /// end of the element are divided by the ':' (colon) delimiter. In each element you can use the combination of '\'
    /// and '+'/'-' special chars to escape the delimiter or point out if the appropriate boundary has to be excluded
    /// from the range.
    /// </summary>
    public class NodeCriteria {
        private const Char RangeDelimiter = ':';
        private const Char EscapeChar     = '\\';
        private const Char IncludeChar    = '+';
        private const Char ExcludeChar    = '-';

        /// <summary>
        /// Shared by Shield and Unshield; each call locks it and clears its length before use, so
        /// concurrent calls cannot mix their output.
        /// </summary>
        static private readonly StringBuilder Builder = new StringBuilder();

        /// <summary>
        /// Drops the backslash that starts an escape and keeps the character after it, then trims
        /// the result. For example, "a\:b" becomes "a:b" and "a\\b" becomes "a\b".
        /// </summary>
        static private String Unshield(String value) {
            if( value == null ) {
                return null;
            }
            lock( Builder ) {
                Builder.Length = 0;
                bool shielded = false;
                foreach( Char ch in value ) {
                    // A second consecutive backslash toggles the flag back to false, so that
                    // backslash is appended as a literal.
                    if( ch == EscapeChar ) {
                        shielded = !shielded;
                    } else {
                        shielded = false;
                    }
                    if( !shielded ) {
                        Builder.Append( ch );
                    }
                }
                return Builder.ToString().Trim();
            }
        }

        /// <summary>
        /// Prefixes each backslash and colon with a backslash, so Unshield turns the result back
        /// into the input, apart from trimming. Plus and minus signs are not escaped.
        /// </summary>
        static internal String Shield(String value) {
            if( value == null ) {
                return null;
            }
            lock( Builder ) {
                Builder.Length = 0;
                foreach( Char ch in value ) {
                    if( ch == EscapeChar || ch == RangeDelimiter ) {
                        Builder.Append( EscapeChar );
                    }
                    Builder.Append( ch );
                }
                return Builder.ToString();
            }
        }

        /// <summary>
        /// Every field is reset first, so values from a previous criteria never carry over. An
        /// empty or null input leaves the type as None and the criteria as "".
        /// </summary>
        private void ParseCriteria(String criteria) {
            _type = DimensionType.None;
            _criteria = "";
            _value1   = null;
            _value2   = null;
            _boolean1 = true;
            _boolean2 = true;

            if( String.IsNullOrEmpty( criteria ) ) {
                return;
            }

            // The special markers start with colons, so they must be matched (case-insensitively)
            // before the delimiter scan would read them as ranges.
            if( String.Compare( criteria, NodeCriteria.NullCriteria, true ) == 0 ) {
                _type = DimensionType.Null;
                _criteria = NodeCriteria.NullCriteria;
                return;
            }

            if( String.Compare( criteria, NodeCriteria.OtherCriteria, true ) == 0 ) {
                _type = DimensionType.Other;
                _criteria = NodeCriteria.OtherCriteria;
                return;
            }

            _type = DimensionType.Single;

            int sepPos = -1;
            bool shielded = false;
            // Finds the first colon not preceded by an odd run of backslashes. A shielded colon
            // falls to the else branch, which ends the escape.
            for( int i = 0; i < criteria.Length; ++i ) {
                if( criteria[i] == EscapeChar ) {
                    shielded = !shielded;
                } else if( criteria[i] == RangeDelimiter && !shielded ) {
                    sepPos = i;
                    break;
                } else {
                    shielded = false;
                }
            }
            if( sepPos < 0 ) {
                _value1 = Unshield( criteria );
            } else {
                _type   = DimensionType.Range;
                _value1 = Unshield( criteria.Substring( 0, sepPos ) );
                // Skips the delimiter itself, so the end value starts right after the colon.
                sepPos++;
                _value2 = Unshield( criteria.Substring( sepPos, criteria.Length - sepPos ) );
                // A trailing plus or minus, found after unshielding and trimming, sets whether
                // that bound is included and is then removed. Without a marker the bound stays
                // included.
                if( _value1.Length > 0 ) {
                    switch( _value1[ _value1.Length - 1 ] ) {
                        case IncludeChar:
                            _boolean1 = true;
                            _value1 = _value1.Remove( _value1.Length - 1, 1 );
                            break;
                        case ExcludeChar:
                            _boolean1 = false;
                            _value1 = _value1.Remove( _value1.Length - 1, 1 );
                            break;
                    }
                }
                if( _value2.Length > 0 ) {
                    switch( _value2[ _value2.Length - 1 ] ) {
                        case IncludeChar:
                            _boolean2 = true;
                            _value2 = _value2.Remove( _value2.Length - 1, 1 );
                            break;
                        case ExcludeChar:
                            _boolean2 = false;
                            _value2 = _value2.Remove( _value2.Length - 1, 1 );
                            break;
                    }
                }
                // An open range is stored with its only bound in _value1. _boolean1 marks the
                // direction: false means only an upper bound, true means only a lower bound.
                // _boolean2 holds whether that bound is included. For example, ":10-" gives
                // _value1 "10", _boolean1 false and _boolean2 false, while "5+:" gives "5", true
                // and true. A bare ":" gives an empty upper bound.
                if( String.IsNullOrEmpty( _value1 ) || String.IsNullOrEmpty( _value2 ) ) {
                    _type = DimensionType.OpenRange;
                    if( String.IsNullOrEmpty( _value1 ) ) {
                        _value1 = _value2;
                        _boolean1 = false;
                    } else {
                        _boolean2 = _boolean1;
                        _boolean1 = true;
                    }
                }
            }
            // Rebuilds a normalised criteria string from the parsed parts. Closed ranges always
            // carry explicit markers, so "1:5-" is stored as "1+:5-". Single values are stored
            // unshielded.
            switch( _type ) {
                case DimensionType.None:
                    _criteria = "";
                    break;
                case DimensionType.Single:
                    _criteria = _value1;
                    break;
                case DimensionType.Range:
                    _criteria = String.Format( "{0}{1}{2}{3}{4}", _value1, _boolean1 ? IncludeChar : ExcludeChar, RangeDelimiter, _value2, _boolean2 ? IncludeChar : ExcludeChar );
                    break;
                case DimensionType.OpenRange:
                    if( !_boolean1 ) {
                        _criteria = String.Format( "{0}{1}{2}", RangeDelimiter,_value1, _boolean2 ? IncludeChar : ExcludeChar );
                    } else {
                        _criteria = String.Format( "{0}{1}{2}", _value1, _boolean2 ? IncludeChar : ExcludeChar, RangeDelimiter );
                    }
                    break;
            }
        }

        /// <summary>
        /// Reserved criteria strings for the Null and Other dimension types.
        /// </summary>
        public const String NullCriteria = "::NULL";
        public const String OtherCriteria = "::OTHER";

        private string _criteria;
        private DimensionType _type;
        private string _value1;
        private string _value2;
        private bool _boolean1;
        private bool _boolean2;

        #region properties
        /// <summary>
        /// Reading returns the normalised form produced by ParseCriteria, which may differ from the
        /// string that was assigned.
        /// </summary>
        public String Criteria {
            get { return _criteria; }
            set { ParseCriteria( value ); }
        }
        public DimensionType Type {
            get { return _type; }
        }
        #endregion properties

        /// <summary>
        /// None, Null and Other map to fixed dimension objects whatever the requested type.
        /// Otherwise a null type is treated as string. Returns null for any other reference type,
        /// or for a value type that does not implement IComparable.
        /// </summary>
        public IDimension CreateTypedDimension(Type type) {
            if( _type == DimensionType.None ) {
                return new DimensionNone();
            }
            if( _type == DimensionType.Null ) {
                return new DimensionNull();
            }
            if( _type == DimensionType.Other ) {
                return new DimensionOther();
            }
            Type ftype = type ?? typeof(string);
            if( ftype == typeof(string) ) {
                switch( _type ) {
                    case DimensionType.Single:
                        return new DimensionStringValue( _value1 );
                    case DimensionType.Range:
                        return new DimensionStringRange( _value1, _value2, _boolean1, _boolean2 );
                    case DimensionType.OpenRange:
                        return new DimensionStringOpenRange( _value1, _boolean1, _boolean2 );
                }
            } else if( ftype.IsValueType && typeof( IComparable ).IsAssignableFrom( ftype ) ) {
                switch( _type ) {
                    case DimensionType.Single: {
                        object element = ((IConvertible) _value1).ToType( ftype,
                                                             System.Globalization.CultureInfo.CurrentUICulture );
                        // The generic dimension class is closed over the requested type at run
                        // time, and Activator picks the constructor that matches the converted
                        // arguments.
                        Type dimensionType = typeof(DimensionElementValue<>).MakeGenericType( new[] { ftype } );
                        object dimension = Activator.CreateInstance( dimensionType, element );

                        return dimension as IDimension;
                    }
                    case DimensionType.Range: {
                        object start   = ((IConvertible) _value1).ToType( ftype,
                                                             System.Globalization.CultureInfo.CurrentUICulture );
                        object end     = ((IConvertible) _value2).ToType( ftype,
                                                             System.Globalization.CultureInfo.CurrentUICulture );
                        Type dimensionType = typeof(DimensionElementRange<>).MakeGenericType( new[] { ftype } );
                        return Activator.CreateInstance( dimensionType, start, end, _boolean1, _boolean2 ) as
                               IDimension;
                    }

                    case DimensionType.OpenRange: {
                        object element = ((IConvertible) _value1).ToType( ftype,
                                                             System.Globalization.CultureInfo.CurrentUICulture );
                        // The open-range dimension gets the same direction and inclusion flags
                        // that ParseCriteria stored, with _boolean1 as direction and _boolean2 as
                        // inclusion.
                        Type dimensionType = typeof(DimensionElementOpenRange<>).MakeGenericType( new[] { ftype } );
                        return Activator.CreateInstance( dimensionType, element, _boolean1, _boolean2 ) as
                               IDimension;
                    }
                }
            }
            return null;
        }
    }
}
