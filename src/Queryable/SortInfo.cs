/*
 * One sort key: an expression and its direction, both fixed at construction, with Ascending used
 * when no direction is passed.
 */
using System.Linq;

namespace DordaTec.Common.Queryable
{
    public class SortInfo<T> where T : BaseEntity
    {
        public Expression<T> Expression { get; private set; }
        public QueryableHelper.Direction Direction { get; private set; }

        public SortInfo(Expression<T> Expression, QueryableHelper.Direction Direction = QueryableHelper.Direction.Ascending)
        {
            this.Expression = Expression;
            this.Direction = Direction;
        }
    }
}
