/*
 * One assignment: the member name to set and the node giving its new value.
 */
namespace DordaTec.Common.Queryable
{
    public class UpdateInfo<T> where T : BaseEntity
    {
        public string Field { get; set; }
        public Expression<T> Value { get; set; }
    }
}
