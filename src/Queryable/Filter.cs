/*
 * Builds a filter as an ordered list of entries, each holding either a single expression or a
 * nested Filter, tagged with a JoinType, with one Negation flag for the whole group. Because a
 * Filter can hold other Filters, conditions form a tree of groups. Every Add returns this instance
 * for chaining.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace DordaTec.Common.Queryable
{
    public class Filter<T> where T : BaseEntity
    {
        public List<FilterInfo<T>> Data { get; private set; }
        public bool Negation { get; set; }

        public Filter()
        {
            this.Data = new List<FilterInfo<T>>();
        }

        public Filter<T> Add(Filter<T> Filter, QueryableHelper.JoinType JoinType = QueryableHelper.JoinType.NONE)
        {
            Data.Add(new FilterInfo<T>(Filter, JoinType));
            return this;
        }

        public Filter<T> Add(Expression<T> Expression, QueryableHelper.JoinType JoinType = QueryableHelper.JoinType.NONE)
        {
            Data.Add(new FilterInfo<T>(Expression, JoinType));
            return this;
        }

        /// <summary>
        /// Builds a field node from the lambda, compares it with value as a literal using op at
        /// Exactly accuracy, and appends it.
        /// </summary>
        public Filter<T> Add<Property>(System.Linq.Expressions.Expression<Func<T, Property>> action, Object value, QueryableHelper.Operator op, QueryableHelper.JoinType JoinType = QueryableHelper.JoinType.NONE)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            Expression<T> expFilter = new Expression<T>();
            expFilter.SetField<Property>(action);
            expFilter.Comparing(op, value);
            Data.Add(new FilterInfo<T>(expFilter, JoinType));

            return this;
        }


        public Filter<T> SetNegation(bool Negation)
        {
            this.Negation = Negation;

            return this;
        }
    }
}
