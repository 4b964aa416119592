public partial class NewTank
{
    protected global::System.Web.UI.HtmlControls.HtmlAnchor div_progVers;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_image;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_connectedTo;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_searchText;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_searchAddress;
    protected global::System.Web.UI.WebControls.TextBox TextBox_Address;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_name;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_address;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_zip;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_town;
    protected global::System.Web.UI.WebControls.DropDownList DropDownList_TankCollectSettle;
    protected global::System.Web.UI.WebControls.DropDownList DropDownList_TankTanktype;
    protected global::System.Web.UI.WebControls.HiddenField HiddenField_SiteLng;
    protected global::System.Web.UI.WebControls.HiddenField HiddenField_SiteLat;
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
