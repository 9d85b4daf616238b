/*
 * Base Razor Page models shared by the app's pages. BasePageModel reads the connection string and
 * the decimal-places setting from configuration. It keeps a status message and a processed flag in
 * TempData and writes create, update, delete, cancel and custom entries to the user logbook.
 * BasePageModelEx adds the authorization service, a resource object for permission checks, and the
 * audit fields kept on each record: last editor, last edit date, and the cancel and protect flags.
 * It also has helpers to load those fields from a SqlDataReader and to add them to a TBMakeSQL
 * save.
 */
using System;
using System.Threading.Tasks;
using System.Security.Claims;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using TBLib;

namespace TBWebLib
{
    /// <summary>
    /// Derived pages pass their DataID, which labels every logbook entry they write.
    /// </summary>
    public class BasePageModel : PageModel
    {
        public string DBConnectionString = "";
        public readonly IConfiguration Configuration;

        public string AfterDecimal { get; set; }
        public string DataID { get; set; }

        /// <summary>
        /// Because of TempData, Processed and StatusMessage are stored in TempData and can outlive
        /// the current request, for example across a redirect.
        /// </summary>
        [TempData]
        public bool Processed { get; set; }

        [TempData]
        public string StatusMessage { get; set; }

        public BasePageModel(
            string dataID,
            IConfiguration configuration)
        {
            this.DataID = dataID;
            this.Configuration = configuration;
            this.DBConnectionString = configuration.GetConnectionString("DefaultConnection");

            this.StatusMessage = "";

            this.ProcessFlag(false);

            // AfterDecimal holds the "decimal" entry of the "Configurations" section as text and
            // falls back to "2" when that entry is missing or empty.
            this.AfterDecimal = Configuration.GetSection("Configurations")["decimal"];
            if (string.IsNullOrEmpty(this.AfterDecimal))
            {
                this.AfterDecimal = "2";
            }
        }//BasePageModel

        public void ProcessFlag(bool process)
        {
            this.Processed = process;
        }

        public void ClearStatusMessage()
        {
            StatusMessage = "";
        }
        public void SetStatusMessage(string text)
        {
            StatusMessage = text;
        }
        public void SetErrorMessage(string text)
        {
            // Error texts get the "Error " prefix so that pages can tell them apart from ordinary
            // status texts.
            StatusMessage = "Error " + text;
        }

        public JsonResult GetFailResult(string info = null)
        {
            // Gives the JSON shape { status: "Fail", message } for AJAX handlers; GetOKResult
            // returns { status: "Ok" } with no message.
            return new JsonResult(new { status = "Fail", message = info });
        }
        public JsonResult GetOKResult()
        {
            return new JsonResult(new { status = "Ok" });
        }

        public async Task AddCreateLog(
            string dataCode,
            string remark = null)
        {
            string userName = this.User.Identity.Name;
            String userId = this.User.FindFirstValue(ClaimTypes.NameIdentifier);
            // A create entry always records DataKey -1. DataCode is cut to 50 characters, and
            // nothing is written if UserLogbook has no log connection.
            await UserLogbook.AddLogAsync(new LogData()
            {
                DataID = this.DataID,
                DataCode = (dataCode.Length <= 50 ? dataCode : dataCode.Substring(0, 50)),
                DataKey = -1,
                WorkType = "create",
                Remark = remark,
                UserID = userId,
                UserName = userName
            });
        }

        /// <summary>
        /// An update entry records the record key it was given. The other log methods below follow
        /// the same pattern and differ only in their WorkType.
        /// </summary>
        public async Task AddUpdateLog(
           string dataCode,
           long dataKey,
           string remark = null)
        {
            string userName = this.User.Identity.Name;
            String userId = this.User.FindFirstValue(ClaimTypes.NameIdentifier);
            await UserLogbook.AddLogAsync(new LogData()
            {
                DataID = this.DataID,
                DataCode = (dataCode.Length <= 50 ? dataCode : dataCode.Substring(0, 50)),
                DataKey = dataKey,
                Remark = remark,
                WorkType = "update",
                UserID = userId,
                UserName = userName
            });
        }
        public async Task AddDeleteLog(
           string dataCode,
           long dataKey,
           string remark = null)
        {
            string userName = this.User.Identity.Name;
            String userId = this.User.FindFirstValue(ClaimTypes.NameIdentifier);
            await UserLogbook.AddLogAsync(new LogData()
            {
                DataID = this.DataID,
                DataCode = (dataCode.Length <= 50 ? dataCode : dataCode.Substring(0, 50)),
                DataKey = dataKey,
                Remark = remark,
                WorkType = "delete",
                UserID = userId,
                UserName = userName
            });
        }
        public async Task AddCancelLog(
           string dataCode,
           long dataKey,
           string remark = null)
        {
            string userName = this.User.Identity.Name;
            String userId = this.User.FindFirstValue(ClaimTypes.NameIdentifier);
            await UserLogbook.AddLogAsync(new LogData()
            {
                DataID = this.DataID,
                DataCode = (dataCode.Length <= 50 ? dataCode : dataCode.Substring(0, 50)),
                DataKey = dataKey,
                WorkType = "cancel",
                Remark = remark,
                UserID = userId,
                UserName = userName
            });
        }
        /// <summary>
        /// This general form takes any WorkType text in place of one of the fixed kinds.
        /// </summary>
        public async Task AddLog(
           string dataCode,
           long dataKey,
           string workType,
           string remark = null)
        {
            string userName = this.User.Identity.Name;
            String userId = this.User.FindFirstValue(ClaimTypes.NameIdentifier);
            await UserLogbook.AddLogAsync(new LogData()
            {
                DataID = this.DataID,
                DataCode = (dataCode.Length <= 50 ? dataCode : dataCode.Substring(0, 50)),
                DataKey = dataKey,
                WorkType = workType,
                Remark = remark,
                UserID = userId,
                UserName = userName
            });
        }


    }//BasePageModel

    public class BasePageModelEx : BasePageModel
    {
        /// <summary>
        /// The authorization service is stored for derived pages, which check UserAuthorization
        /// with it.
        /// </summary>
        public readonly IAuthorizationService AuthorizationService;
        public AspNetUserAuthorization UserAuthorization { get; set; }

        public string DataTableName { get; set; }
        public string DataName { get; set; }

        public String LastEditor { get; set; }
        public String LastEditDate { get; set; }

        public bool IsCancel { get; set; }
        public bool IsProtect { get; set; }

        public BasePageModelEx(
            string dataID,
            IConfiguration configuration,
            IAuthorizationService authorizationService)
            : base(dataID, configuration)
        {
            this.AuthorizationService = authorizationService;

            // This replaces the DefaultConnection string that the base constructor set, so derived
            // pages work against "DBConnection".
            this.DBConnectionString = configuration.GetConnectionString("DBConnection");
            // Its DataID is the key that AspNetUserAuthorizationCrudHandler looks up in
            // userpermission.
            this.UserAuthorization = new AspNetUserAuthorization
            {
                DataID = dataID
            };
        }

        public void Cancel(bool isCancel = true)
        {
            IsCancel = isCancel;
        }

        public void Protect(bool isProtect = true)
        {
            IsProtect = isProtect;
        }

        /// <summary>
        /// Resets the audit fields to their blank state, for example before a new record is
        /// entered.
        /// </summary>
        public void Clear()
        {
            LastEditor = "";
            LastEditDate = "";

            IsCancel = false;
            IsProtect = false;
        }

        public void SetBasicInfo(ref System.Data.SqlClient.SqlDataReader dbReader)
        {
            LastEditor = TBDBSQLRow.GetFieldValueString(ref dbReader, "lasteditor");
            LastEditDate = TBDBSQLRow.GetFieldValueDateTimeStr(ref dbReader, "lasteditdate");
            // Any nonzero value in iscancel or isprotect counts as true.
            IsCancel = TBDBSQLRow.GetFieldValueInt(ref dbReader, "iscancel") == 0 ? false : true;
            IsProtect = TBDBSQLRow.GetFieldValueInt(ref dbReader, "isprotect") == 0 ? false : true;
        }

        /// <summary>
        /// Fills the audit fields for a record being edited now, using the current user and the
        /// local time in dd-MM-yyyy HH:mm:ss form.
        /// </summary>
        public void SetBasicInfo()
        {
            LastEditor = this.User.Identity.Name;
            LastEditDate = DateTime.Now
                .ToString("dd-MM-yyyy HH:mm:ss", System.Globalization.CultureInfo.CreateSpecificCulture("en"));
        }

        /// <summary>
        /// Adds the audit columns to an insert or update being built; a null builder is ignored.
        /// The cancel and protect flags are stored as 1 or 0.
        /// </summary>
        public void AddSaveBasicData(
            ref TBMakeSQL m)
        {
            if (m == null) return;
            m.Add("LastEditDate", "getdate()");
            m.Add("LastEditor", this.User.Identity.Name, TBDBType.nvarchar);
            m.Add("IsCancel", IsCancel ? 1 : 0, TBDBType.nvarchar);
            m.Add("IsProtect", IsProtect ? 1 : 0, TBDBType.nvarchar);
        }
    }//BasePageModelEx

}
