<%-- Stand-in for the designer's part of a dialog: hands the page the action's config XML from the request, and shows what the page writes back on save. --%>
<%@ Control Language="C#" %>
<script type="text/javascript">
var dialogConfig = new DOMParser().parseFromString('<%= HttpUtility.JavaScriptStringEncode(Request["config"]) %>', 'text/xml');
window.addEventListener('load', function () { readConfig(dialogConfig); });
function saveDialog() { document.getElementById('savedConfig').textContent = new XMLSerializer().serializeToString(writeConfig()); }
</script>
