/*
 * One entry of a Filter: each constructor sets either the nested Filter or the Expression and
 * leaves the other null, so readers must check which one is present.
 */
using System.Linq;

namespace DordaTec.Common.Queryable
{
    public class FilterInfo<T> where T : BaseEntity
    {
        public Filter<T> Filter { get; private set; }
        public Expression<T> Expression { get; private set; }
        public QueryableHelper.JoinType JoinType { get; private set; }

        public FilterInfo(Filter<T> Filter, QueryableHelper.JoinType JoinType)
        {
            this.Filter = Filter;
            this.JoinType = JoinType;
        }

        public FilterInfo(Expression<T> Expression, QueryableHelper.JoinType JoinType)
        {
            this.Expression = Expression;
            this.JoinType = JoinType;
        }
    }
}
