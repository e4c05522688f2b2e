<%@ Page Language="C#" Inherits="VTListItemGetAttachmentAction.VTListItemGetAttachmentActionDialog, VTGetListItemAttachmentAction" %>
<%@ Register TagPrefix="Nintex" TagName="DialogLoad" Src="~/_layouts/NintexWorkflow/DialogLoad.ascx" %>
<%@ Register TagPrefix="Nintex" TagName="MainControls" Src="~/_layouts/NintexWorkflow/MainControls.ascx" %>
<%@ Register TagPrefix="Nintex" TagName="DialogBody" Src="~/_layouts/NintexWorkflow/DialogBody.ascx" %>
<%@ Register TagPrefix="Nintex" TagName="ConfigurationProperty" Src="~/_layouts/NintexWorkflow/ConfigurationProperty.ascx" %>
<%@ Register TagPrefix="Nintex" TagName="SingleColumnConfigurationProperty" Src="~/_layouts/NintexWorkflow/SingleColumnConfigurationProperty.ascx" %>
<%@ Register TagPrefix="Nintex" TagName="ErrorHandlingConfig" Src="~/_layouts/NintexWorkflow/ErrorHandlingConfig.ascx" %>
<%@ Register TagPrefix="Nintex" TagName="TextInput" Src="~/_layouts/NintexWorkflow/TextInput.ascx" %>
<!DOCTYPE html>
<html>
<head>
    <title>Get List Item Attachment</title>
    <Nintex:DialogLoad ID="DialogLoad1" runat="server" />
    <script type="text/javascript">
        // The fields by the names of the config's parameters; the designer calls readConfig when the
        // dialog opens, and writeConfig when it is saved.
        var configFields = { ListName: '<%= refListName.ClientID %>', ItemID: '<%= refItemID.ClientID %>', AttachmentURL: '<%= refAttachmentURL.ClientID %>', Output: '<%= resultOutput.ClientID %>' };
        var actionConfig;

        function configValue(name) {
            var value = actionConfig.querySelector('Parameter[Name="' + name + '"] > *');
            return { element: value, attribute: value.tagName == 'Variable' ? 'Name' : 'Value' };
        }

        function readConfig(config) {
            actionConfig = config;
            for (var name in configFields) {
                var value = configValue(name);
                document.getElementById(configFields[name]).value = value.element.getAttribute(value.attribute);
            }
        }

        function writeConfig() {
            for (var name in configFields) {
                var value = configValue(name);
                value.element.setAttribute(value.attribute, document.getElementById(configFields[name]).value);
            }
            return actionConfig;
        }
    </script>
</head>
<body>
    <form runat="server">
        <Nintex:DialogBody ID="DialogBody" runat="server">
            <ContentTemplate>
                <Nintex:ConfigurationProperty ID="ConfigurationProperty1" runat="server" Title="List Name">
                    <ContentTemplate><Nintex:TextInput ID="refListName" runat="server" /></ContentTemplate>
                </Nintex:ConfigurationProperty>
                <Nintex:ConfigurationProperty ID="ConfigurationProperty2" runat="server" Title="Item ID">
                    <ContentTemplate><Nintex:TextInput ID="refItemID" runat="server" /></ContentTemplate>
                </Nintex:ConfigurationProperty>
                <Nintex:ConfigurationProperty ID="ConfigurationProperty3" runat="server" Title="Attachment URL">
                    <ContentTemplate><Nintex:TextInput ID="refAttachmentURL" runat="server" /></ContentTemplate>
                </Nintex:ConfigurationProperty>
                <Nintex:SingleColumnConfigurationProperty ID="SingleColumnConfigurationProperty1" runat="server" Title="Store the attachment, as base64, in">
                    <ContentTemplate><Nintex:VariableSelector ID="resultOutput" runat="server" /></ContentTemplate>
                </Nintex:SingleColumnConfigurationProperty>
                <Nintex:ErrorHandlingConfig ID="errorHandlingConfig1" runat="server" />
            </ContentTemplate>
        </Nintex:DialogBody>
        <Nintex:MainControls ID="MainControls1" runat="server" />
    </form>
</body>
</html>
