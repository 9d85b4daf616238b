/*
 * Decides whether the current user may run a Create, Read, Update, Delete, Cancel or Export
 * operation on a resource identified by AspNetUserAuthorization.DataID. The Operations class
 * supplies the requirement instances that callers pass in. The handler compares the requirement's
 * name against them to choose one flag column of the user's userpermission row. Admins pass at
 * once. Everyone else needs a row keyed by DataID and user id whose chosen column is nonzero. When
 * no row is found, the requirement is simply left unmet, so access depends on any other handler
 * for it.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using TBLib;

namespace TBWebLib
{
    // AspNetUserAuthorizationCrudHandler
    public class AspNetUserAuthorizationCrudHandler :
        AuthorizationHandler<OperationAuthorizationRequirement, AspNetUserAuthorization>
    {
        /// <summary>
        /// The connection string is read once in the constructor and then reused for every check
        /// this handler performs.
        /// </summary>
        public string DBConnectionString = "";
        public readonly IConfiguration Configuration;

        public AspNetUserAuthorizationCrudHandler(
         IConfiguration configuration)
        {
            Configuration = configuration;
            DBConnectionString = configuration.GetConnectionString("DefaultConnection");
        }

        protected override Task HandleRequirementAsync(
            AuthorizationHandlerContext context,
            OperationAuthorizationRequirement requirement,
            AspNetUserAuthorization resource)
        {
            // Admins are granted before any database access, so they need no userpermission rows
            // at all.
            if (context.User.IsInRole("Admin"))
            {
                context.Succeed(requirement);
                return Task.CompletedTask;
            }//if (context.User.IsInRole

            // ok stays false unless a row is found and its column for this operation is nonzero;
            // an unknown operation name also leaves it false.
            bool ok = false;

            try
            {
                using (TBDBSQL dbSQL = new TBDBSQL(DBConnectionString))
                {
                    // When the claim is missing, userId is null and the query below falls back to
                    // an empty string, which only matches rows stored with an empty userid.
                    String userId = context.User.FindFirstValue(ClaimTypes.NameIdentifier);
                    dbSQL.WriteSQLLog = false;

                    // Single quotes are doubled so that quotes inside DataID or the user id stay
                    // within the SQL string literals; for example, a DataID of O'Rder becomes
                    // 'O''Rder'.
                    var dr = dbSQL.GetDataReader("select * from userpermission " +
                        "where dataid='" + (resource.DataID ?? "").Replace("'", "''") +
                        "' and userid='" + (userId ?? "").Replace("'", "''") + "'");
                    if (dr.HasRows)
                    {
                        // Only the first matching row is read; any further rows for the same
                        // dataid and userid pair are ignored.
                        if (dr != null && dr.Read())
                        {
                            // Requirements are matched by Name string equality, not by instance.
                            // Any OperationAuthorizationRequirement named "Read" therefore selects
                            // the isread column, and each name matches at most one branch.
                            if (requirement.Name == Operations.Create.Name)
                            {
                                ok = Convert.ToBoolean(TBDBSQLRow.GetFieldValueInt(ref dr, "iscreate"));
                            }
                            if (requirement.Name == Operations.Read.Name)
                            {
                                ok = Convert.ToBoolean(TBDBSQLRow.GetFieldValueInt(ref dr, "isread"));
                            }
                            if (requirement.Name == Operations.Update.Name)
                            {
                                ok = Convert.ToBoolean(TBDBSQLRow.GetFieldValueInt(ref dr, "isupdate"));
                            }
                            if (requirement.Name == Operations.Delete.Name)
                            {
                                ok = Convert.ToBoolean(TBDBSQLRow.GetFieldValueInt(ref dr, "isdelete"));
                            }
                            if (requirement.Name == Operations.Cancel.Name)
                            {
                                ok = Convert.ToBoolean(TBDBSQLRow.GetFieldValueInt(ref dr, "iscancel"));
                            }
                            if (requirement.Name == Operations.Export.Name)
                            {
                                ok = Convert.ToBoolean(TBDBSQLRow.GetFieldValueInt(ref dr, "isexport"));
                            }
                        }

                        dr.Close();
                    }//if (dr.HasRows)
                }//using  
            }
            catch (Exception ex)
            {
                // Database or reader failures are logged and rethrown, so the authorization call
                // fails instead of quietly denying access.
                TBLog.AddErrLog("HandleRequirementAsync()-->" + ex.Message);
                throw ex;
            }

            // Succeed is called only on a positive result; a denial is left implicit, which lets
            // other handlers still grant the requirement.
            if (ok)
            {
                context.Succeed(requirement);
            }

            return Task.CompletedTask;
        }//HandleRequirementAsync


    }//class AspNetUserAuthorizationCrudHandler

    // operation requirements
    public static class Operations
    {
        /// <summary>
        /// Shared requirement instances for callers to pass to authorization; their Name values
        /// must match the branches in HandleRequirementAsync.
        /// </summary>
        public static OperationAuthorizationRequirement Create =
          new OperationAuthorizationRequirement { Name = "Create" };
        public static OperationAuthorizationRequirement Read =
          new OperationAuthorizationRequirement { Name = "Read" };
        public static OperationAuthorizationRequirement Update =
          new OperationAuthorizationRequirement { Name = "Update" };
        public static OperationAuthorizationRequirement Delete =
          new OperationAuthorizationRequirement { Name = "Delete" };
        public static OperationAuthorizationRequirement Cancel =
          new OperationAuthorizationRequirement { Name = "Cancel" };
        public static OperationAuthorizationRequirement Export =
          new OperationAuthorizationRequirement { Name = "Export" };

    }//Operations
}
