#pragma warning disable 1591

/// <summary>
///PrintReceipt class.
///</summary>
public partial class PrintReceipt : global::System.Web.UI.Page, global::System.Web.SessionState.IRequiresSessionState {
    
    /// <summary>
    ///Profile property.
    ///</summary>
    protected global::System.Web.Profile.DefaultProfile Profile {
        get {
            // Casts the request's profile to DefaultProfile; a profile of another type raises
            // InvalidCastException.
            return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    /// <summary>
    ///ApplicationInstance property.
    ///</summary>
    protected global::System.Web.HttpApplication ApplicationInstance {
        get {
            // Returns the HttpApplication instance serving the current request.
            return this.Context.ApplicationInstance;
        }
    }
    
    /// <summary>
    ///div_printButton control.
    ///</summary>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_printButton;
    
    /// <summary>
    ///div_main control.
    ///</summary>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_main;
}
#pragma warning restore 1591
