public partial class TankDetails
{
    protected global::System.Web.UI.HtmlControls.HtmlAnchor div_progVers;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_image;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_connectedTo;
    protected global::System.Web.UI.HtmlControls.HtmlAnchor a_backLink;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_tank_seq_no;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_tank_type_name;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_last_flushing_date;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_address;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_noti;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_file;
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
