/*
 * Describes one node of a query: a field of T, a literal value, or a function applied to a child
 * node, optionally compared with a paired node through an operator. Nodes come from the
 * constructors or Create and are then set up with the chaining methods, each of which changes this
 * instance and returns it.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace DordaTec.Common.Queryable
{
    public class Expression<T> where T : BaseEntity
    {
        public object Value { get; set; }
        public string Field { get; set; }
        public Expression<T> PairedExpression { get; private set; }
        public Expression<T> ChildExpression { get; private set; }
        public QueryableHelper.Operator? Operator { get; private set; }
        public QueryableHelper.CompareAccuracy CompareAccuracy { get; private set; }
        public QueryableHelper.Function? Function { get; private set; }
        public object[] Prms { get; private set; }
        public bool Negation { get; private set; }

        public Expression()
        {
            Operator = null;
            Function = null;
            PairedExpression = null;
            Field = null;
            Value = null;
        }

        public static Expression<T> Create<F>(System.Linq.Expressions.Expression<Func<T, F>> ActionField)
        {
            return new Expression<T>().SetField<F>(ActionField);
        }

        public Expression(object Value) : this()
        {
            this.Value = Value;
        }

        /// <summary>
        /// A function node keeps its argument node in ChildExpression and any extra arguments in
        /// Prms, while Field and Value stay null.
        /// </summary>
        public Expression(Expression<T> Expression, QueryableHelper.Function Function, params object[] Prms) : this()
        {
            this.ChildExpression = Expression;
            this.Function = Function;
            this.Prms = Prms;
        }

        public Expression<T> SetNegation(bool Negation)
        {
            this.Negation = Negation;

            return this;
        }

        /// <summary>
        /// Only the name of the accessed member is stored, so x =&gt; x.Address.City stores City.
        /// The lambda body must be a plain member access; for any other body the as-cast gives null
        /// and reading Member throws NullReferenceException.
        /// </summary>
        public Expression<T> SetField<F>(System.Linq.Expressions.Expression<Func<T, F>> ActionField)
        {
            MemberExpression me = ActionField.Body as MemberExpression;
            Field = me.Member.Name;

            return this;
        }

        public Expression<T> Comparing(QueryableHelper.Operator Operator, Expression<T> Value, QueryableHelper.CompareAccuracy CompareAccuracy = QueryableHelper.CompareAccuracy.Exactly)
        {
            this.PairedExpression = Value;
            this.Operator = Operator;
            this.CompareAccuracy = CompareAccuracy;

            return this;
        }

        /// <summary>
        /// Value is wrapped in a literal node, so the null default compares against a literal null.
        /// A later Comparing call replaces the earlier operator, paired node and accuracy.
        /// </summary>
        public Expression<T> Comparing(QueryableHelper.Operator Operator, Object Value = null, QueryableHelper.CompareAccuracy CompareAccuracy = QueryableHelper.CompareAccuracy.Exactly)
        {
            this.PairedExpression = new Expression<T>(Value);
            this.Operator = Operator;
            this.CompareAccuracy = CompareAccuracy;

            return this;
        }
    }
}
