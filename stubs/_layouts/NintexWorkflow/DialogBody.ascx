<%-- Stand-in for the designer's dialog body: a table around the dialog's properties. --%>
<%@ Control Inherits="Nintex.Workflow.ServerControls.TemplatedDialogControl" %>
<table><asp:PlaceHolder ID="Holder" runat="server" /></table>
