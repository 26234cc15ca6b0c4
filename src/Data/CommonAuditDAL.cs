/*
 * Audited bulk writes built on CommonEntityDAL. Add inserts audit records with their sub-rows, and
 * UpdateWithAudit records old and new field values before changing rows in a source table. Both
 * methods open their own connection from GetConnection and run every statement in one transaction.
 * They return false after rolling back on a negative insert ID or any exception, which is logged.
 * UpdateWithAudit works in chunks of at most 500 IDs, and within each chunk it snapshots old
 * values, then updates the fields, then stamps the rows from the audit record.
 */
using DordaTec.Common.Entities;
using Dapper;
using DordaTec.Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace DordaTec.Common.Data
{
    /// <summary>
    /// Do những cập nhật và thêm mới phức tạp nên đã viết riêng class
    /// </summary> 
    public abstract class CommonAuditDAL<T> : CommonEntityDAL<T> where T : CommonAuditData
    {
        /// <summary>
        /// Inserts each entity, then its SubData rows with AuditDataID set to the new parent ID so
        /// each child points at its parent. A single failed insert rolls back the whole list. An
        /// empty list commits nothing and returns true, while a null SubData throws inside the try
        /// and ends in rollback and false.
        /// </summary>
        public bool Add(List<T> entities)
        {
            using (IDbConnection con = GetConnection())
            {
                con.Open();
                using (var trans = con.BeginTransaction())
                {
                    try
                    {
                        foreach (var entity in entities)
                        {
                            int id = (int)con.Insert<T>(entity, trans);
                            if (id < 0)
                            {
                                trans.Rollback();
                                return false;
                            }
                            foreach (var sub in entity.SubData)
                            {
                                sub.AuditDataID = id;
                                if ((int)con.Insert<AuditSubData>(sub, trans) < 0)
                                {
                                    trans.Rollback();
                                    return false;
                                }
                            }
                        }
                        trans.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Logger.ExceptionLog<CommonAuditDAL<T>>(ex, 386000, 0, false);
                        trans.Rollback();
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Thực hiện lưu lại vết cho Entity dữ liệu liệu nhập vào 
        /// </summary>
        /// <param name="ad"></param> Đối tượng gồm
        /// <param name="IDs"></param> Danh sách ID của các bản ghi cập nhật
        /// <param name="SubData"></param> Danh sách tên cột và thay đổi
        /// <returns></returns>
        /// 
        public bool UpdateWithAudit(T ad)
        {
            // Without IDs there are no rows to change, so no audit row is written either.
            if (ad.IDs == null)
                return false;
            using (IDbConnection con = GetConnection())
            {
                con.Open();
                using (var trans = con.BeginTransaction())
                {
                    try
                    {
                        // Both timestamps share one UTC instant. The caller must set ModifiedBy,
                        // because the final per-chunk UPDATE copies ModifiedOn and ModifiedBy from
                        // this stored audit row.
                        ad.CreatedOn = ad.ModifiedOn = DateTime.UtcNow;
                        int id = (int)con.Insert<T>(ad, trans);
                        if (id < 0)
                        {
                            trans.Rollback();
                            return false;
                        }

                        DynamicParameters p = null;
                        StringBuilder sql = new StringBuilder();
                        //Cập nhật theo CHUNK
                        for (int offset = 0; offset < ad.IDs.Count(); offset += 500)
                        {
                            var chunkIDs = ad.IDs.GetRange(offset, Math.Min(500, ad.IDs.Count() - offset));
                            //Lưu giá trị cũ của từng cột
                            foreach (var sub in ad.SubData)
                            {
                                sql.Clear();
                                // Table and field names pass through QuoteIdentifier because
                                // identifiers cannot be parameters, while values stay
                                // parameterized and Dapper expands @IDS into an IN list from
                                // chunkIDs.
                                sql.Append($@"INSERT INTO `AuditSubData` (AuditDataID, FieldName, PrevData, Data)
                                                SELECT @AuditID,@FieldName, t.{QuoteIdentifier(sub.FieldName)}, @Value  
                                                    FROM {QuoteIdentifier(ad.SourceTableName)} as t 
                                                    WHERE t.ID IN @IDS ");
                                p = new DynamicParameters();
                                p.Add("@AuditID", id, DbType.Int32, ParameterDirection.Input);
                                p.Add("@FieldName", sub.FieldName, DbType.String, ParameterDirection.Input);
                                p.Add("@Value", sub.Data, DbType.String, ParameterDirection.Input);
                                p.Add("@IDS", chunkIDs, null, null);
                                con.Query(sql.ToString(), p, trans, true, commandType: CommandType.Text);
                            }

                            //Thực hiện cập nhật từng trường
                            foreach (var sub in ad.SubData)
                            {
                                sql.Clear();
                                sql.Append($@"UPDATE {QuoteIdentifier(ad.SourceTableName)} 
                                                    SET {QuoteIdentifier(sub.FieldName)} = @Value 
                                                    WHERE ID IN @IDS ");
                                p = new DynamicParameters();
                                p.Add("@Value", sub.Data, DbType.String, ParameterDirection.Input);
                                p.Add("@IDS", chunkIDs, null, null);
                                con.Query(sql.ToString(), p, trans, true, commandType: CommandType.Text);
                            }

                            sql.Clear();
                            // The LEFT JOIN on @AuditID lets one statement copy the audit row's
                            // ModifiedON and ModifiedBy onto every row in the chunk; that row was
                            // inserted earlier in this same transaction, so it is visible here.
                            sql.Append($@"UPDATE {QuoteIdentifier(ad.SourceTableName)} AS t 
                                                LEFT JOIN AuditData as ad ON ad.ID= @AuditID 
                                                SET  t.ModifiedON = ad.ModifiedON, t.ModifiedBy = ad.ModifiedBy 
                                                    WHERE t.ID IN @IDS ");
                            p = new DynamicParameters();
                            p.Add("@AuditID", id, DbType.Int32, ParameterDirection.Input);
                            p.Add("@IDS", chunkIDs, null, null);
                            con.Query(sql.ToString(), p, trans, true, commandType: CommandType.Text);
                        }

                        // The commit happens only after all chunks, so a failure in a later chunk
                        // also undoes earlier chunks and the audit row.
                        trans.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Logger.ExceptionLog<CommonAuditDAL<T>>(ex, 386001, 0, false);
                        trans.Rollback();
                        return false;
                    }
                }
            }
        }
    }
}
