/*
 * Abstract data access for AuditErrorLog entities, adding nothing to the inherited CRUD.
 */
using DordaTec.Common.Data;
using DordaTec.Common.Entities;

namespace DordaTec.Common.Data
{
    public abstract class ErrorLoggeDAL : CommonEntityDAL<AuditErrorLog>
    {
    }
}
