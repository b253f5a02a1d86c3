namespace Intuit.LORVIVIO.Esd
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Common checks on parameters.
    /// </summary>
    public static class ParamValidator
    {
        /// <summary>
        /// Checks to make sure the variable is not null and not an empty string
        /// </summary>
        /// <param name="variable">The variable to check.</param>
        /// <param name="variableName">The variable name</param>
        /// <exception cref="System.ArgumentNullException">When variable is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">When variable is zero length.</exception>
        public static void CheckIsNotNullOrEmptyString(string variable, string variableName)
        {
            // Delegating the null check first means a null string throws ArgumentNullException
            // before Length is read, never a NullReferenceException.
            ParamValidator.CheckIsNotNull(variable, variableName);
            // Only zero length is rejected; a string of spaces passes.
            if (variable.Length == 0)
            {
                throw new ArgumentOutOfRangeException(variableName);
            }
        }

        /// <summary>
        /// Checks to make sure the variable is not null
        /// </summary>
        /// <param name="variable">The variable to check.</param>
        /// <param name="variableName">The variable name</param>
        /// <exception cref="System.ArgumentNullException">When variable is null.</exception>
        public static void CheckIsNotNull(object variable, string variableName)
        {
            if (variable == null)
            {
                throw new ArgumentNullException(variableName);
            }
        }

        /// <summary>
        /// Checks to make sure the variable is not null
        /// </summary>
        /// <param name="variable">The variable to check.</param>
        /// <param name="variableName">The variable name</param>
        public static void CheckIsNotNull(int? variable, string variableName)
        {
            if (variable == null)
            {
                throw new ArgumentNullException(variableName);
            }

            // This repeats the check above, so it never throws; the first check already covers
            // null.
            if (variable == null)
            {
                throw new ArgumentNullException(variableName);
            }
        }

        /// <summary>
        /// Checks to see if a value is greater than another value
        /// </summary>
        /// <param name="actual">Actual number</param>
        /// <param name="comparisonValue">Comparison number</param>
        /// <param name="variableName">Variable name</param>
        public static void CheckIsGreaterThan(long actual, long comparisonValue, string variableName)
        {
            // Equality fails too, so the check is strictly greater: actual 5 with comparisonValue
            // 5 throws.
            if (actual <= comparisonValue)
            {
                throw new ArgumentOutOfRangeException(variableName);
            }
        }

        /// <summary>
        /// Checks the enum to determine if the value is a valid value
        /// </summary>
        /// <param name="variable">The enum variable</param>
        /// <param name="variableName">The variable name</param>
        public static void CheckIsValidEnum(object variable, string variableName)
        {
            // Enum.IsDefined needs a value of the enum's own type; a null variable throws here on
            // GetType before any enum check.
            if (!Enum.IsDefined(variable.GetType(), variable))
            {
                // The cast to int unboxes, so it only works for enums whose underlying type is
                // int; other underlying types throw InvalidCastException instead.
                throw new InvalidEnumArgumentException(variableName, (int)variable, variable.GetType());
            }
        }

        /// <summary>
        /// Checks to see if the variable is a guid format of {XXX}
        /// </summary>
        /// <param name="variable">The variable to check.</param>
        /// <param name="variableName">The variable name</param>
        public static void CheckIsGuidFormatB(string variable, string variableName)
        {
            // The braces are checked separately because the Guid constructor also accepts forms
            // without braces, such as plain hyphenated digits.
            if (!variable.StartsWith("{"))
            {
                throw new FormatException("Invalid format for " + variableName);
            }

            if (!variable.EndsWith("}"))
            {
                throw new FormatException("Invalid format for " + variableName);
            }

            // The Guid is built only to validate the text; the value itself is discarded.
            try 
            {
                new Guid(variable);
            }
            catch (Exception e)
            {
                // Any parse failure is rewrapped as FormatException naming the parameter, keeping
                // the original as the inner exception.
                throw new FormatException("Invalid format for " + variableName, e);
            }
        }
    }
}
