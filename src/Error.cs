#pragma warning disable 1591

/// <summary>
///Error class.
///</summary>
public partial class Error : global::System.Web.UI.Page, global::System.Web.SessionState.IRequiresSessionState {
    
    /// <summary>
    ///Profile property.
    ///</summary>
    protected global::System.Web.Profile.DefaultProfile Profile {
        get {
            // The cast expects the current profile to be a DefaultProfile; any other profile type
            // raises an InvalidCastException here.
            return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    /// <summary>
    ///ApplicationInstance property.
    ///</summary>
    protected global::System.Web.HttpApplication ApplicationInstance {
        get {
            // Gives the HttpApplication instance that is handling the current request.
            return this.Context.ApplicationInstance;
        }
    }
    
    /// <summary>
    ///Head1 control.
    ///</summary>
    protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
    
    /// <summary>
    ///div_main control.
    ///</summary>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_main;
    
    /// <summary>
    ///form1 control.
    ///</summary>
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
#pragma warning restore 1591
