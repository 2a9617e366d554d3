/*
 * Turns the filter phrases a user picks into SQL comparison keywords for a WHERE clause. Each
 * constant is both the text shown and a case label in GetOperator, so every non-empty entry of the
 * lists below maps to a keyword.
 */
namespace SyreRo.Forms
{
    internal class WhereClauseOperator
    {
        internal const string IsEqualTo = "is equal to";
        internal const string IsNotEqualTo = "is not equal to";
        internal const string IsLike = "contains";
        internal const string IsNotLike = "does not contain";
        internal const string StartsWith = "starts with";
        internal const string IsGreaterThan = "is greater than";
        internal const string IsGreaterThanOrEqualTo = "is greater than or equal to";
        internal const string IsLessThan = "is less than";
        internal const string IsLessThanOrEqualTo = "is less than or equal to";
        internal const string IsNull = "is blank";
        internal const string IsNotNull = "is not blank";

        /// <summary>
        /// Matching is exact and case-sensitive; any other input, including null or the empty first
        /// entry of OperatorNames, falls to default and yields string.Empty.
        /// </summary>
        internal static string GetOperator(string operatorName)
        {
            switch (operatorName)
            {
                case IsEqualTo:
                    return "=";

                case IsNotEqualTo:
                    return "<>";

                case IsLike:
                    return "LIKE";

                case IsNotLike:
                    return "NOT LIKE";

                // Gives the same keyword as IsLike, so the result alone cannot tell "starts with"
                // from "contains"; any difference has to come from how the compared value is
                // written.
                case StartsWith:
                    return "LIKE";

                case IsGreaterThan:
                    return ">";

                case IsGreaterThanOrEqualTo:
                    return ">=";

                case IsLessThan:
                    return "<";

                case IsLessThanOrEqualTo:
                    return "<=";

                // These two keywords take no right-hand value, unlike every other case here;
                // NullableOperatorNames lists exactly these two.
                case IsNull:
                    return "IS NULL";

                case IsNotNull:
                    return "IS NOT NULL";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Each read builds a new list, so a caller can change its copy without affecting other
        /// readers. The leading empty entry gives a "no operator" choice.
        /// </summary>
        internal static System.Collections.Generic.List<string> OperatorNames
        {
            get
            {
                return new System.Collections.Generic.List<string>()
                {
                    string.Empty,
                    IsEqualTo,
                    IsNotEqualTo,
                    IsLike,
                    IsNotLike,
                    StartsWith,
                    IsGreaterThan,
                    IsGreaterThanOrEqualTo,
                    IsLessThan,
                    IsLessThanOrEqualTo,
                    IsNull,
                    IsNotNull,
                };
            }
        }

        /// <summary>
        /// Only equality and inequality are listed, out of all eleven phrases.
        /// </summary>
        internal static System.Collections.Generic.List<string> OperatorNamesWithDistinctValueSupport
        {
            get
            {
                return new System.Collections.Generic.List<string>()
                {
                    IsEqualTo,
                    IsNotEqualTo,
                };
            }
        }

        internal static System.Collections.Generic.List<string> NullableOperatorNames
        {
            get
            {
                return new System.Collections.Generic.List<string>()
                {
                    IsNull,
                    IsNotNull,
                };
            }
        }
    }
}
