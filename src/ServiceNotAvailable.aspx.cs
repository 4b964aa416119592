/*
 * Page that PrintReceipt redirects to when a service call fails.
 */
using System;

public partial class ServiceNotAvailable : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
    }
}
