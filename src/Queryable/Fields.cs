/*
 * Collects the fields a query selects, in the order they are added, each as a FieldInfo with an
 * optional alias. Both Add overloads return the same instance so that calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace DordaTec.Common.Queryable
{
    public class Fields<T> where T : BaseEntity
    {
        public List<FieldInfo<T>> Data { get; private set; }

        public Fields()
        {
            this.Data = new List<FieldInfo<T>>();
        }

        public Fields<T> Add(Expression<T> Field, string Alias = null)
        {
            Data.Add(new FieldInfo<T>(Field, Alias));
            return this;
        }

        public Fields<T> Add<Property>(System.Linq.Expressions.Expression<Func<T, Property>> action, string Alias = null)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            Expression<T> expFilter = new Expression<T>();
            // The lambda must be a plain member access, as SetField requires.
            expFilter.SetField<Property>(action);
            Data.Add(new FieldInfo<T>(expFilter, Alias));

            return this;
        }
    }
}
