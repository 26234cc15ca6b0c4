/*
 * Keeps the sort keys of a query in the order they are added; list order is the only ordering
 * information kept. Each entry pairs an expression with a direction that defaults to Ascending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace DordaTec.Common.Queryable
{
    public class Sort<T> where T : BaseEntity
    {
        public List<SortInfo<T>> Data { get; private set; }

        public Sort()
        {
            this.Data = new List<SortInfo<T>>();
        }

        public Sort<T> Add(Expression<T> Expression, QueryableHelper.Direction Direction = QueryableHelper.Direction.Ascending)
        {
            Data.Add(new SortInfo<T>(Expression, Direction));
            return this;
        }

        public Sort<T> Add<Property>(System.Linq.Expressions.Expression<Func<T, Property>> action, QueryableHelper.Direction Direction = QueryableHelper.Direction.Ascending)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            Expression<T> expFilter = new Expression<T>();
            // The lambda must be a plain member access; only the member name is kept.
            expFilter.SetField<Property>(action);
            Data.Add(new SortInfo<T>(expFilter, Direction));

            return this;
        }
    }
}
