/*
 * Code-behind for the action's configuration dialog page. ASP.NET fills the protected fields from
 * the page markup by matching control IDs, so renaming a field without changing its markup ID
 * leaves that field null. Page_Load is empty, so the page's behavior comes from NintexLayoutsBase
 * and the controls declared in the markup.
 */
namespace VTListItemGetAttachmentAction
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Nintex.Workflow;
    using Nintex.Workflow.ServerControls;
    using Microsoft.SharePoint;

    public class VTListItemGetAttachmentActionDialog : NintexLayoutsBase
    {
        protected global::System.Web.UI.UserControl DialogLoad1;

        protected global::System.Web.UI.UserControl MainControls1;

        protected global::System.Web.UI.UserControl ConfigurationProperty1;

        protected global::System.Web.UI.UserControl refListName;

        protected global::System.Web.UI.UserControl ConfigurationProperty2;

        protected global::System.Web.UI.UserControl refItemID;

        protected global::System.Web.UI.UserControl ConfigurationProperty3;

        protected global::System.Web.UI.UserControl refAttachmentURL;

        protected global::System.Web.UI.UserControl SingleColumnConfigurationProperty1;

        /// <summary>
        /// The only control typed more specifically than UserControl, so code-behind can use the
        /// variable selector's own members directly.
        /// </summary>
        protected global::Nintex.Workflow.ServerControls.VariableSelector resultOutput;

        protected global::System.Web.UI.UserControl errorHandlingConfig1;

        protected global::System.Web.UI.UserControl DialogBody;

        /// <param name="sender">Used to reference the control or object that raised this event.</param>
        /// <param name="e">used to pass event arguments specific to the event being handled.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
