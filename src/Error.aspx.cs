/*
 * Shows an error page whose main div displays the "text" query-string value.
 */
using System.Data.SqlClient;
using System;
using System.Web.Services.Protocols;
using System.Web;
using System.Web.Services;
using System.Web.Configuration;
using System.Web.UI.HtmlControls;
using System.Web.Profile;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
public partial class Error : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // InnerText HTML-encodes its value, so markup passed in the query string is displayed as
        // literal text rather than rendered.
        div_main.InnerText = Request.QueryString["text"];
    }
}
