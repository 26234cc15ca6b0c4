/*
 * Collects the assignments of an update query as pairs of field name and value node, in the order
 * they are added. The field comes from a member-access lambda, and a plain object value is wrapped
 * in a literal Expression node, so every stored value is a node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace DordaTec.Common.Queryable
{
    public class UpdateData<T> where T : BaseEntity
    {
        public List<UpdateInfo<T>> Data { get; private set; }
        public UpdateData()
        {
            this.Data = new List<UpdateInfo<T>>();
        }

        public UpdateData<T> Add<F>(System.Linq.Expressions.Expression<Func<T, F>> ActionField, Expression<T> Value)
        {
            MemberExpression me = ActionField.Body as MemberExpression;
            Data.Add(new UpdateInfo<T>()
            {
                Field = me.Member.Name,
                Value = Value
            });

            return this;
        }

        /// <summary>
        /// Passing an Expression&lt;T&gt; selects the other overload, which stores the node as
        /// given instead of wrapping it.
        /// </summary>
        public UpdateData<T> Add<F>(System.Linq.Expressions.Expression<Func<T, F>> ActionField, Object Value)
        {
            MemberExpression me = ActionField.Body as MemberExpression;
            Data.Add(new UpdateInfo<T>()
            {
                Field = me.Member.Name,
                Value = new Expression<T>(Value)
            });

            return this;
        }
    }
}
