/*
 * Static holder of enums for building queries: sort direction, string match accuracy, comparison
 * operators, join types, functions and query kinds. It has no methods.
 */
using System.Linq;
using System.Linq.Expressions;

namespace DordaTec.Common.Queryable
{
    public static class QueryableHelper
    {
        public enum Direction
        {
            Ascending = 0,
            Descending = 1
        }

        public enum CompareAccuracy
        {
            Exactly = 0,
            Contains = 1,
            StartWith = 2,
            EndWith = 3
        }

        public enum Operator
        {
            /// <summary>
            /// Equal is 0, so a default-initialized Operator is Equal.
            /// </summary>
            Equal = 0,
            GreaterThan = 1,
            GreaterEqualThan = 2,
            LessThan = 3,
            LessEqualThan = 4,
            Like = 5,
            IsNull = 6,
            ISNotNull = 7,
        }

        public enum JoinType
        {
            /// <summary>
            /// NONE is 0, so a default-initialized JoinType is NONE.
            /// </summary>
            NONE = 0,
            AND = 1,
            OR = 2
        }

        public enum Function
        {
            /// <summary>
            /// Substr is the only member and takes the implicit value 0.
            /// </summary>
            Substr
        }

        public enum QueryType
        {
            Select = 0,
            Update = 1,
            Insert = 2,
        }

    }
}
