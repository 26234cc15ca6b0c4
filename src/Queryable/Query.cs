/*
 * Holds what one query needs: paging, filter, sort, selected fields, update values and the query
 * type. The constructor creates all four collections empty, so callers can add to them at once.
 * Offset starts at 0 and Count at null until SetLimit is called.
 */
namespace DordaTec.Common.Queryable
{
    public class Query<T> where T : BaseEntity
    {
        public int Offset { get; private set; }
        public int? Count { get; private set; }
        public Filter<T> Filter { get; private set; }
        public Sort<T> Sort { get; private set; }
        public Fields<T> Fields { get; private set; }

        public UpdateData<T> UpdateData { get; private set; }
        public QueryableHelper.QueryType QueryType { get; private set; }

        public Query<T> SetLimit(int Offset, int? Count = null)
        {
            this.Offset = Offset;
            this.Count = Count;

            return this;
        }

        public Query(QueryableHelper.QueryType QueryType)
        {
            this.QueryType = QueryType;
            this.Filter = new Filter<T>();
            this.Sort = new Sort<T>();
            this.Fields = new Fields<T>();
            this.UpdateData = new UpdateData<T>();
        }
    }
}
