/*
 * A lighter Razor Page base than BasePageModel. It keeps DataID, the TempData status message and
 * processed flag, and AfterDecimal fixed at "2". It never reads a connection string, so
 * DBConnectionString stays empty unless a derived page sets it.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Configuration;

namespace TBWebLib
{
    public class TBBasePageModel : PageModel
    {
        public string DBConnectionString = "";
        public readonly IConfiguration Configuration;

        public string AfterDecimal { get; set; }
        public string DataID { get; set; }

        /// <summary>
        /// Marked with TempData, so this value can carry over to the next request.
        /// </summary>
        [TempData]
        public bool Processed { get; set; }
        [TempData]
        public string StatusMessage { get; set; }
      
        public TBBasePageModel(
            string dataID,
           IConfiguration configuration)
        {
            this.DataID = dataID;
            this.Configuration = configuration;

            this.StatusMessage = "";

            this.ProcessFlag(false);

            this.AfterDecimal = "2";
        }//TBBasePageModel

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
        /// <summary>
        /// Adds the same "Error " prefix as BasePageModel.SetErrorMessage.
        /// </summary>
        public void SetErrorMessage(string text)
        {
            StatusMessage = "Error " + text;
        }

    }//TBBasePageModel
    
}
