namespace AutoDiscoverWeb
{
    public partial class Express
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead headExpress;

        protected global::System.Web.UI.HtmlControls.HtmlForm formDevList;

        protected global::System.Web.UI.WebControls.Literal projNameLiteral;

        protected global::System.Web.UI.WebControls.TextBox projNameTextBox;

        protected global::System.Web.UI.WebControls.Literal nodeNameLiteral;

        protected global::System.Web.UI.WebControls.TextBox nodeNameTextBox;

        protected global::System.Web.UI.WebControls.Literal totalPointsLiteral;
    }
}
