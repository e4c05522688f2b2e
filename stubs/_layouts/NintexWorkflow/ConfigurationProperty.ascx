<%-- Stand-in for the designer's property row: its title beside its input. --%>
<%@ Control Inherits="Nintex.Workflow.ServerControls.TemplatedDialogControl" %>
<tr><td><%= Title %></td><td><asp:PlaceHolder ID="Holder" runat="server" /></td></tr>
