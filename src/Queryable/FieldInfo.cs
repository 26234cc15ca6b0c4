/*
 * Pairs one selected expression with an optional alias; both are fixed at construction, and the
 * alias stays null when none is given.
 */
using System.Linq;

namespace DordaTec.Common.Queryable
{
    public class FieldInfo<T> where T : BaseEntity
    {
        public Expression<T> Expression { get; private set; }
        public string Alias { get; private set; }

        public FieldInfo(Expression<T> Expression, string Alias = null)
        {
            this.Expression = Expression;
            this.Alias = Alias;
        }
    }
}
