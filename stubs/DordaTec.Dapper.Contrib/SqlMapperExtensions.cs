// Stand-in for the Dapper.Contrib package, which the package registry does not serve. It keeps the
// namespace that the library's files use and holds only the members they call, as IDbConnection
// extensions that run real SQL through the Dapper package in MariaDB's dialect: the table comes from
// [Table] or the type name, the key column is ID, the written columns are the public writable
// properties less the [Computed] ones and ID, and a new row's id comes from LAST_INSERT_ID().
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace DordaTec.Dapper.Contrib.Extensions
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string tableName)
        {
            Name = tableName;
        }

        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ComputedAttribute : Attribute
    {
    }

    public static class SqlMapperExtensions
    {
        const string KeyColumn = "ID";

        public static long Insert<T>(this IDbConnection connection, T entityToInsert, IDbTransaction transaction = null) where T : class
        {
            return connection.ExecuteScalar<long>(InsertSql(typeof(T)), entityToInsert, transaction);
        }

        public static async Task<int> InsertAsync<T>(this IDbConnection connection, T entityToInsert, IDbTransaction transaction = null) where T : class
        {
            return (int)await connection.ExecuteScalarAsync<long>(InsertSql(typeof(T)), entityToInsert, transaction);
        }

        public static Task<T> GetAsync<T>(this IDbConnection connection, dynamic id, IDbTransaction transaction = null) where T : class
        {
            string sql = $"SELECT * FROM {TableName(typeof(T))} WHERE {Quote(KeyColumn)} = @id";
            return connection.QueryFirstOrDefaultAsync<T>(sql, new { id = (object)id }, transaction);
        }

        public static Task<IEnumerable<T>> GetAllAsync<T>(this IDbConnection connection, IDbTransaction transaction = null) where T : class
        {
            return connection.QueryAsync<T>($"SELECT * FROM {TableName(typeof(T))}", null, transaction);
        }

        public static async Task<bool> UpdateAsync<T>(this IDbConnection connection, T entityToUpdate, IDbTransaction transaction = null) where T : class
        {
            string assignments = string.Join(", ", WrittenColumns(typeof(T)).Select(c => $"{Quote(c)} = @{c}"));
            string sql = $"UPDATE {TableName(typeof(T))} SET {assignments} WHERE {Quote(KeyColumn)} = @{KeyColumn}";
            return await connection.ExecuteAsync(sql, entityToUpdate, transaction) > 0;
        }

        public static async Task<bool> DeleteAsync<T>(this IDbConnection connection, T entityToDelete, IDbTransaction transaction = null) where T : class
        {
            string sql = $"DELETE FROM {TableName(typeof(T))} WHERE {Quote(KeyColumn)} = @{KeyColumn}";
            return await connection.ExecuteAsync(sql, entityToDelete, transaction) > 0;
        }

        static string InsertSql(Type type)
        {
            var columns = WrittenColumns(type);
            return $"INSERT INTO {TableName(type)} ({string.Join(", ", columns.Select(Quote))}) " +
                   $"VALUES ({string.Join(", ", columns.Select(c => "@" + c))}); SELECT LAST_INSERT_ID();";
        }

        static string TableName(Type type)
        {
            return Quote(type.GetCustomAttribute<TableAttribute>()?.Name ?? type.Name);
        }

        static List<string> WrittenColumns(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .Where(p => p.GetCustomAttribute<ComputedAttribute>() == null)
                .Where(p => !string.Equals(p.Name, KeyColumn, StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Name)
                .ToList();
        }

        static string Quote(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }
    }
}
