/*
 * Page model for the items table. Every handler first checks the user's permission for one
 * operation and answers 403 when it is refused. GET lists the rows that match the search, and POST
 * inserts one row and then redirects back with a status or error message. The export handler
 * reuses ReadItems with no filter and writes the collected Items into an Excel sheet. ReadItems is
 * the only thing that fills Items, which both the page and the export read.
 */
using System.Data.SqlClient;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Infrastructure;
using Microsoft.AspNetCore.Mvc;
using TBLib;
using TBWebLib.Extensions;

namespace TBWebLib.Example.Pages
{
    // the items: listed and searched (Read), added (Create), exported to Excel (Export)
    public class ItemsModel : BasePageModelEx
    {
        public readonly TBRuntimeAppData AppData;
        /// <summary>
        /// Qty holds the value returned by TBQty.ToShowQty, not the raw qty column.
        /// </summary>
        public List<(string Code, string Name, decimal Qty, string Editor, string Date)> Items = new();

        public ItemsModel(IConfiguration configuration, IAuthorizationService authorizationService, TBRuntimeAppData appData)
            : base("items", configuration, authorizationService)
        {
            AppData = appData;
        }

        private async Task<bool> Allowed(OperationAuthorizationRequirement operation)
        {
            // True only when authorization succeeds for the current user, the base class's
            // UserAuthorization and the given operation.
            return (await AuthorizationService.AuthorizeAsync(User, UserAuthorization, operation)).Succeeded;
        }

        private void ReadItems(string search)
        {
            string where = SearchString.Make(search, "code,name");
            using (TBDBSQL db = new TBDBSQL(DBConnectionString))
            {
                db.WriteSQLLog = false;
                // An empty clause from SearchString.Make leaves out the where, so every row comes
                // back, sorted by code.
                SqlDataReader dr = db.GetDataReader("select * from items" + (where.Length > 0 ? " where " + where : "") + " order by code");
                while (dr.Read())
                {
                    // SetBasicInfo loads this row's edit info into LastEditor and LastEditDate. It
                    // must run before Items.Add, which copies those values into the tuple for this
                    // row.
                    SetBasicInfo(ref dr);
                    Items.Add((TBDBSQLRow.GetFieldValueString(ref dr, "code"), TBDBSQLRow.GetFieldValueString(ref dr, "name"),
                        TBQty.ToShowQty(TBDBSQLRow.GetFieldValueInt(ref dr, "qty"), 12), LastEditor, LastEditDate));
                }
            }
        }//ReadItems

        public async Task<IActionResult> OnGetAsync(string search)
        {
            if (!await Allowed(Operations.Read)) return StatusCode(403);
            ReadItems(search);
            return Page();
        }

        public async Task<IActionResult> OnPostAsync(string code, string name, int qty)
        {
            if (!await Allowed(Operations.Create)) return StatusCode(403);
            try
            {
                using (TBDBSQL db = new TBDBSQL(DBConnectionString))
                {
                    TBMakeSQL m = new TBMakeSQL("items");
                    m.Add("code", code, TBDBType.nvarchar);
                    m.Add("name", name, TBDBType.nvarchar);
                    m.Add("qty", qty, TBDBType.nvarchar);
                    AddSaveBasicData(ref m);
                    // A null transaction runs the insert on its own, on the connection opened just
                    // above.
                    await m.ExecuteInsertAsync(db.SQLDBConnection, null);
                }
                // Any exception, from the insert or from this log call, becomes the error message.
                // The handler redirects in both cases, so the browser reloads the list with GET.
                await AddCreateLog(code);
                SetStatusMessage("Item " + code + " added");
            }
            catch (Exception ex)
            {
                SetErrorMessage(ex.Message);
            }
            return RedirectToPage();
        }//OnPostAsync

        public async Task<IActionResult> OnGetExportAsync()
        {
            if (!await Allowed(Operations.Export)) return StatusCode(403);
            // A null search gives no where clause, so the sheet holds every item.
            ReadItems(null);
            using (XLWorkbook wb = new XLWorkbook())
            {
                IXLWorksheet ws = wb.AddWorksheet("Items");
                string[] titles = { "Code", "Name", "Dozens", "Last editor", "Last edit" };
                for (int col = 1; col <= titles.Length; col++)
                {
                    ExcelTool.SetCellText(ws.Cell(ExcelTool.ToExcelRef(1, col)), titles[col - 1]);
                }
                // Row 1 holds the titles, so item i goes to row i + 2; with 3 items, the data
                // fills rows 2 to 4.
                for (int row = 2; row <= Items.Count + 1; row++)
                {
                    var item = Items[row - 2];
                    ExcelTool.SetCellText(ws.Cell(ExcelTool.ToExcelRef(row, 1)), item.Code);
                    ExcelTool.SetCellText(ws.Cell(ExcelTool.ToExcelRef(row, 2)), item.Name);
                    ExcelTool.SetCellNumberTBQty(ws.Cell(ExcelTool.ToExcelRef(row, 3)), item.Qty, 2);
                    ExcelTool.SetCellText(ws.Cell(ExcelTool.ToExcelRef(row, 4)), item.Editor);
                    ExcelTool.SetCellText(ws.Cell(ExcelTool.ToExcelRef(row, 5)), item.Date);
                }
                MemoryStream file = new MemoryStream();
                wb.SaveAs(file);
                return File(file.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "items.xlsx");
            }
        }//OnGetExportAsync
    }//ItemsModel
}
