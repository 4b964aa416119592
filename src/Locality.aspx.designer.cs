public partial class Locality
{
    protected global::System.Web.UI.HtmlControls.HtmlAnchor div_progVers;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_image;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_searchText;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_searchAddress;
    protected global::System.Web.UI.WebControls.TextBox TextBox_Address;
    protected global::System.Web.UI.WebControls.TextBox TextBox_ContactName;
    protected global::System.Web.UI.WebControls.TextBox TextBox_ContactAddress;
    protected global::System.Web.UI.WebControls.TextBox TextBox_ContactTown;
    protected global::System.Web.UI.WebControls.TextBox TextBox_ContactPhone;
    protected global::System.Web.UI.WebControls.TextBox TextBox_ContactEmail;
    protected global::System.Web.UI.WebControls.DropDownList DropDownList_ContactHouseType;
    protected global::System.Web.UI.WebControls.TextBox TextBox_ContactSpecialConditions;
    protected global::System.Web.UI.HtmlControls.HtmlInputButton Button_SaveContactInfo;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_tank;
    protected global::System.Web.UI.WebControls.Button Button_NewTank;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_route;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_note;
    protected global::System.Web.UI.HtmlControls.HtmlInputButton Button_CreateNote;
    protected global::System.Web.UI.WebControls.HiddenField HiddenField_tank_seq_no;
    protected global::System.Web.UI.WebControls.Button Button_Select;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_connectedTo;
    protected global::System.Web.UI.HtmlControls.HtmlSelect SelectAddress;
    protected global::System.Web.UI.WebControls.DropDownList DropDownList_NoteType;
    protected global::System.Web.UI.WebControls.TextBox TextBox_Note;
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
