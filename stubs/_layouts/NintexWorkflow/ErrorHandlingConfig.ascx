<%-- Stand-in for the designer's error handling settings. --%>
<%@ Control Language="C#" %>
<tr><td>Error handling</td><td><label><input type="checkbox" id="<%= ClientID %>_CaptureErrors" /> Capture errors</label></td></tr>
