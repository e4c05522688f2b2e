<%-- Stand-in for the designer's dialog buttons, and where it shows the config XML saved. --%>
<%@ Control Language="C#" %>
<input type="button" value="Save" onclick="saveDialog()" />
<pre id="savedConfig"></pre>
