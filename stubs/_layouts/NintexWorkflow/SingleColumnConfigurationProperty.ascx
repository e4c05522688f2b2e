<%-- Stand-in for the designer's single-column property row: its title above its input. --%>
<%@ Control Inherits="Nintex.Workflow.ServerControls.TemplatedDialogControl" %>
<tr><td colspan="2"><%= Title %><br /><asp:PlaceHolder ID="Holder" runat="server" /></td></tr>
