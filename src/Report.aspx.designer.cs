public partial class Report
{
    protected global::System.Web.UI.HtmlControls.HtmlAnchor div_progVers;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_image;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_connectedTo;
    protected global::System.Web.UI.WebControls.TextBox TextBox_Report1_DateBegin;
    protected global::System.Web.UI.WebControls.TextBox TextBox_Report1_DateEnd;
    protected global::System.Web.UI.WebControls.DropDownList DropDownList_Report1_District;
    protected global::System.Web.UI.WebControls.TextBox TextBox_Report2_DateBegin;
    protected global::System.Web.UI.WebControls.TextBox TextBox_Report2_DateEnd;
    protected global::System.Web.UI.WebControls.DropDownList DropDownList_Report2_District;
    protected global::System.Web.UI.WebControls.DropDownList DropDownList_Report2_ExecutedBy;
    protected global::System.Web.UI.WebControls.DropDownList DropDownList_Report2_TankUnit;
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
