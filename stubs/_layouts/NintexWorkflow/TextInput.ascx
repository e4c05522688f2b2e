<%-- Stand-in for the designer's text input. --%>
<%@ Control Language="C#" %>
<input type="text" id="<%= ClientID %>" />
