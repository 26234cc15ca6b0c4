/*
 * Checks small helpers in the common library: a query builder that turns member lambdas into field
 * names, resource properties parsed from delimited text and JSON, a JSON-text comparator, copying
 * of task-job entities, and the message format of user exceptions. Each test builds its inputs
 * directly and checks results with tuple equality, so one assertion covers several related values.
 * The tests share no state.
 */
using DordaTec.Common.Entities;
using DordaTec.Common.Queryable;
using DordaTec.Common.Service;
using DordaTec.Common.Tasks;
using Xunit;

namespace DordaTec.Common.Tests
{
    public class HelperTests
    {
        [Fact]
        public void Query_RecordsFieldNamesFromLambdas()
        {
            // Per the first assertion below, SetLimit(10, 5) gives Offset 10 and Count 5; Count is
            // nullable, so the expected tuple casts 5 to int?.
            var query = new Query<Resource>(QueryableHelper.QueryType.Update).SetLimit(10, 5);
            // Each lambda is stored under the member name it selects ("Name", "ClientID"), not as
            // a delegate. The second entry records its join type on the entry itself, which the
            // assertion on Data[1] reads back.
            query.Filter.Add(r => r.Name, "clinic", QueryableHelper.Operator.Like)
                .Add(Expression<Resource>.Create(r => r.ClientID).Comparing(QueryableHelper.Operator.GreaterThan, 3), QueryableHelper.JoinType.AND);
            query.Sort.Add(r => r.ID, QueryableHelper.Direction.Descending);
            query.Fields.Add(r => r.URLPrefix, "prefix");
            query.UpdateData.Add(r => r.Active, false);

            Assert.Equal((10, (int?)5), (query.Offset, query.Count));
            var like = query.Filter.Data[0];
            // The compared value sits on the paired expression, and the operator is nullable,
            // hence .Value.
            Assert.Equal(("Name", "clinic", QueryableHelper.Operator.Like), (like.Expression.Field, like.Expression.PairedExpression.Value, like.Expression.Operator.Value));
            Assert.Equal(QueryableHelper.JoinType.AND, query.Filter.Data[1].JoinType);
            // Filter values are boxed, so the expected 3 is cast to object for the tuple
            // comparison to match.
            Assert.Equal(("ClientID", (object)3), (query.Filter.Data[1].Expression.Field, query.Filter.Data[1].Expression.PairedExpression.Value));
            Assert.Equal(("ID", QueryableHelper.Direction.Descending), (query.Sort.Data[0].Expression.Field, query.Sort.Data[0].Direction));
            Assert.Equal(("URLPrefix", "prefix"), (query.Fields.Data[0].Expression.Field, query.Fields.Data[0].Alias));
            Assert.Equal(("Active", (object)false), (query.UpdateData.Data[0].Field, query.UpdateData.Data[0].Value.Value));
        }

        [Fact]
        public void Resource_SplitsAllowedIPs_AndParsesSSOSettingsOnce()
        {
            var resource = new Resource { StrAllowedIPs = "10.0.0.1;10.0.0.2" };
            // The list was split on ';' from the first string and is not rebuilt when the string
            // changes: AllowedIPs keeps both old entries while StrAllowedIPs returns the new text.
            resource.StrAllowedIPs = "10.0.0.3";
            Assert.Equal(new[] { "10.0.0.1", "10.0.0.2" }, resource.AllowedIPs);
            Assert.Equal("10.0.0.3", resource.StrAllowedIPs);

            // Text that is not valid JSON gives null, and that null does not stop the next read
            // from parsing the new string set below.
            resource.StrSSOSettings = "{ not json";
            Assert.Null(resource.SSOSettings);
            resource.StrSSOSettings = "{\"Active\":true,\"TenantID\":\"t1\"}";
            Assert.True(resource.SSOSettings.Active);
            Assert.Equal("t1", resource.SSOSettings.TenantID);
        }

        [Fact]
        public void JsonComparator_ComparesByJsonText()
        {
            var comparator = new JsonComparator();

            Assert.True(comparator.IsEqual(null, null));
            Assert.False(comparator.IsEqual(null, new { A = 1 }));
            Assert.False(comparator.IsEqual(new { A = 1 }, null));
            Assert.True(comparator.IsEqual(new { A = 1, B = "x" }, new { A = 1, B = "x" }));
            // The comparison is on serialized text, so the same values with properties in another
            // order count as different.
            Assert.False(comparator.IsEqual(new { A = 1, B = "x" }, new { B = "x", A = 1 }));
            // Serialization is compact, with no spaces between tokens.
            Assert.Equal("{\"A\":1}", comparator.Serialize(new { A = 1 }));
        }

        [Fact]
        public void TaskJob_CopiesEveryProperty_AndPropertyValueIsReadByName()
        {
            var source = new TasksJobEntity { ID = 5, Name = "import", TaskSchedulerID = 9, Active = false };
            // The copy constructor takes every property from the entity, as the four-value tuple
            // below checks.
            var copy = new TaskJob(source);

            Assert.Equal((5, "import", 9, false), (copy.ID, copy.Name, copy.TaskSchedulerID, copy.Active));
            // The property is looked up by its name as a string and returned as the requested
            // type.
            Assert.Equal(9, copy.GetPropertyValue<int>("TaskSchedulerID"));
            // The int constructor sets TaskSchedulerID.
            Assert.Equal(4, new TaskJob(4).TaskSchedulerID);
        }

        [Fact]
        public void UserException_AppendsTheErrorNumber()
        {
            var ex = new DordaTecUserException(12, "Not found");

            // The number is added to the message in parentheses and also becomes HResult.
            Assert.Equal("Not found (12)", ex.Message);
            Assert.Equal(12, ex.HResult);
        }
    }
}
