using DordaTec.Dapper.Contrib.Extensions;
using Dapper;
using DordaTec.Common.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Threading.Tasks;

namespace DordaTec.Common.Data
{
    /// <summary>
    /// Lớp xử lý thao tác CRUD cơ bản với các đối tượng trong CSDL
    /// </summary>
    public abstract class CommonEntityDAL<T> where T : BaseEntity
    {
        /// <summary>
        /// Hàm lấy kết nối CSDL Công ty
        /// </summary>
        /// <returns></returns> 
        protected abstract IDbConnection GetConnection();

        /// <summary>
        /// Lấy bản ghi dữ liệu theo ID
        /// </summary>
        /// <param name="id">ID cần lấy</param>
        /// <returns>bản ghi thuộc loại</returns>
        public virtual async Task<T> GetByID(int id)
        {
            T value = default(T);
            // Every method opens the connection from GetConnection and disposes it.
            // Implementations must therefore return a new, unopened connection on each call.
            using (IDbConnection con = GetConnection())
            {
                con.Open();
                value = await con.GetAsync<T>(id);
                con.Close();
            }
            return value;
        }

        /// <summary>
        /// Lấy toàn bộ dữ liệu
        /// </summary>
        /// <returns>Danh sách bản ghi</returns>
        public virtual async Task<IEnumerable<T>> SelectAllAsync()
        {
            using (IDbConnection con = GetConnection())
            {
                con.Open();
                return await con.GetAllAsync<T>();
            }
        }
        /// <summary>
        /// Cập nhật dữ liệu cho đối tượng kế thừa từ BaseEntity
        /// </summary>
        /// <param name="entity">Đối tượng cần cập nhật</param>
        /// <returns>Đúng hoặc sai</returns>
        public virtual async Task<bool> UpdateAsync(T entity)
        {
            bool rs = false;
            using (IDbConnection con = GetConnection())
            {
                con.Open();
                rs = await con.UpdateAsync<T>(entity);
            }
            return rs;
        }

        /// <summary>
        /// Thêm mới dữ liệu cho đối tượng kế thừa từ BaseEntity
        /// </summary>
        /// <param name="entity">Đối tượng cần thêm mới</param>
        /// <returns>ID của bản ghi mới</returns>
        public virtual async Task<long> AddAsync(T entity)
        {
            using (IDbConnection con = GetConnection())
            {
                con.Open();
                // The generated key is written back onto the entity, so the caller's object holds
                // its new ID after the call.
                entity.ID = await con.InsertAsync<T>(entity);
            }
            return entity.ID;
        }

        /// <summary>
        /// Xóa dữ liệu cho đối tượng kế thừa từ BaseEntity
        /// </summary>
        /// <param name="entity">Đối tượng cần xóa</param>
        /// <returns>Đúng hoặc sai</returns>
        public virtual async Task<bool> DeleteAsync(T entity)
        {
            bool rs = false;
            using (IDbConnection con = GetConnection())
            {
                con.Open();
                rs = await con.DeleteAsync<T>(entity);
            }
            return rs;
        }

        /// <summary>
        /// Hàm Truncate Data từ Table
        /// </summary>
        /// <param name="tableName">Tên Table</param>
        public void TruncateTable(string tableName)
        {
            using (IDbConnection con = GetConnection())
            {
                con.Open();
                IDbCommand dbCommand = con.CreateCommand();
                // The table name goes through QuoteIdentifier like the other identifiers here.
                // TRUNCATE runs on its own command, outside any transaction.
                dbCommand.CommandText = "Truncate table " + QuoteIdentifier(tableName);
                dbCommand.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Hàm cập nhật giá trị cho lớp cơ sở
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="UserID"></param>
        public static void UpdateBaseEntityFields(BaseEntity obj, int UserID)
        {
            // A null object is ignored. Creator fields are filled only while unset (CreatedBy
            // below 1, CreatedOn equal to DateTime.MinValue). This keeps an existing record's
            // creation data, while the Modified fields are always refreshed.
            if (obj == null)
                return;
            if (obj.CreatedBy < 1) obj.CreatedBy = UserID;
            obj.ModifiedBy = UserID;
            if (obj.CreatedOn == DateTime.MinValue) obj.CreatedOn = DateTime.UtcNow;
            obj.ModifiedOn = DateTime.UtcNow;
        }

        /// <summary>
        /// Hàm lấy về giá trị của JSON lưu trong FieldName
        /// </summary>
        /// <param name="id"></param>
        /// <param name="FieldName"></param>
        /// <param name="Property"></param>
        /// <returns></returns>
        public async Task<string> GetJsonValue(int id, string FieldName, string Property)
        {
            // The table name comes from the Table attribute on T. Without a named attribute the
            // method returns null before any query runs.
            var info = typeof(T).GetTypeInfo().GetCustomAttribute<TableAttribute>();
            if (info == null || string.IsNullOrEmpty(info.Name))
                return null;
            string sqlQuery = $"SELECT JSON_EXTRACT({QuoteIdentifier(FieldName)}, @Path) FROM { info.Name} WHERE ID = @ID ";
            using (IDbConnection con = GetConnection())
            {
                con.Open();
                // Property becomes a top-level JSON path, e.g. "Phone" gives "$.Phone".
                // QueryFirstAsync throws when no row matches the ID.
                var json = await con.QueryFirstAsync<string>(sqlQuery, new { ID = id, Path = "$." + Property });
                // JSON_EXTRACT returns JSON text, so a string value arrives wrapped in quotes.
                // NormalizeJsonString strips them.
                return NormalizeJsonString(json);
            }
        }

        /// <summary>
        /// Hàm Update giá trị vào trường JSON
        /// </summary>
        /// <param name="FieldName"></param>
        /// <param name="Property"></param>
        /// <param name="value"></param>
        public async Task UpdateJsonValue( int id, string FieldName, string Property, string value)
        {
            // Without a named Table attribute on T, the method does nothing.
            var info = typeof(T).GetTypeInfo().GetCustomAttribute<TableAttribute>();
            if (info == null || string.IsNullOrEmpty(info.Name))
                return;
            // The CASE covers three states. A NULL column gets a new object holding the property.
            // A missing path is added with JSON_INSERT. An existing one is replaced with JSON_SET.
            // The doubled braces produce a literal {} in the interpolated string.
            var query = $@"UPDATE {info.Name} SET {QuoteIdentifier(FieldName)} = 
                CASE
                    WHEN {QuoteIdentifier(FieldName)} IS NULL THEN JSON_INSERT('{{}}', @Path, @Data)
                    WHEN JSON_EXTRACT( {QuoteIdentifier(FieldName)} , @Path) IS NULL THEN JSON_INSERT({QuoteIdentifier(FieldName)}, @Path, @Data)
                    ELSE JSON_SET({QuoteIdentifier(FieldName)} , @Path, @Data) END
                WHERE ID = @ID";
            using (IDbConnection con = GetConnection())
            {
                con.Open();
                await con.ExecuteAsync(query, new {Data= value, ID= id, Path = "$." + Property});
            }
        }

        /// <summary>
        /// Hàm bao tên cột/bảng trong dấu ` để dùng an toàn trong câu lệnh SQL
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        protected static string QuoteIdentifier(string name)
        {
            // Wraps the name in backticks and doubles any backtick inside, e.g. my`col becomes
            // `my``col`.
            return "`" + (name ?? string.Empty).Replace("`", "``") + "`";
        }

        /// <summary>
        /// Hàm loại bỏ dấu /" trong giá trị JSON lưu vào DB
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private string NormalizeJsonString(string text)
        {
            // Null or empty input is returned as is, which also keeps the index checks below from
            // failing.
            if (string.IsNullOrEmpty(text))
                return text;
            // Escape sequences are undone first. Then at most one leading and one trailing double
            // quote are removed, so the quoted text "Ha Noi" becomes Ha Noi.
            text = System.Text.RegularExpressions.Regex.Unescape(text);
            if (text[0] == '"')
                text = text.Remove(0, 1);
            if (text[text.Length - 1] == '"')
                text = text.Remove(text.Length - 1, 1);
            return text;
        }
    }
}
