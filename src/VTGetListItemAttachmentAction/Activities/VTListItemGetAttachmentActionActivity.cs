/*
 * Workflow activity that reads one attachment of a SharePoint list item and returns its bytes as
 * Base64 text in OutputItem. The adapter in this document fills ListName, AttachmentURL and
 * ItemID, and binds __Context, __ListId and __ListItem to the parent workflow. Execute resolves
 * workflow tokens in the three inputs and finds the item's attachment folder. It then matches a
 * file by its web-relative URL and encodes that file. When CaptureErrors is true, a failure inside
 * the try block is written to the two error outputs; otherwise it is rethrown and HandleFault logs
 * it to the workflow history list.
 */
using System;
using System.ComponentModel;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.Runtime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;
using Nintex.Workflow;
using System.Collections.Generic;

namespace VTGetListItemAttachmentAction.Activities
{ 
    /// <summary>
    /// Values are held in dependency properties so that AddActivityToWorkflow can attach them with
    /// SetBinding and AssignTo instead of plain field assignment.
    /// </summary>
    public class VTListItemGetAttachmentActionActivity : Activity
    {
        #region Constructors

        public VTListItemGetAttachmentActionActivity()
        {
        }

        #endregion

        public SPWorkflowActivationProperties workflowProperties = new SPWorkflowActivationProperties();

        # region Activity Properties

 #region Hashtable
public static DependencyProperty CurrentWorkflowVariableValuesProperty = DependencyProperty.Register("CurrentWorkflowVariableValues", typeof(System.Collections.Hashtable), typeof(VTListItemGetAttachmentActionActivity));[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible), ValidationOption(ValidationOption.Required), Browsable(true)]
public System.Collections.Hashtable CurrentWorkflowVariableValues
{
  get { return (System.Collections.Hashtable)GetValue(CurrentWorkflowVariableValuesProperty); }
  set { SetValue(CurrentWorkflowVariableValuesProperty, value); }
}
#endregion 
 #region __ListItem Property

/// <summary>
/// Bound to the parent workflow's __item. Execute passes only its Id to
/// NWWorkflowContext.GetContext, so this is the running workflow's item, not the item whose
/// attachment is read.
/// </summary>
public static DependencyProperty __ListItemProperty = DependencyProperty.Register("__ListItem", typeof(SPItemKey), typeof(VTListItemGetAttachmentActionActivity));[Browsable(true), ValidationOption(ValidationOption.Required), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
public SPItemKey __ListItem
{
	get { return (SPItemKey)GetValue(__ListItemProperty); }
	set { SetValue(__ListItemProperty, value); }
}

#endregion

#region __Context Property

/// <summary>
/// Bound to the parent workflow's __context. It supplies the web that is checked by
/// ActivityActivationReference.IsAllowed and the base for NWWorkflowContext.
/// </summary>
public static DependencyProperty __ContextProperty = DependencyProperty.Register("__Context", typeof(Microsoft.SharePoint.WorkflowActions.WorkflowContext), typeof(VTListItemGetAttachmentActionActivity));[Browsable(true), ValidationOption(ValidationOption.Required), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
public Microsoft.SharePoint.WorkflowActions.WorkflowContext __Context
{
	get { return (Microsoft.SharePoint.WorkflowActions.WorkflowContext)GetValue(__ContextProperty); }
	set { SetValue(__ContextProperty, value); }
}

#endregion

#region __ListId Property

/// <summary>
/// Bound to __list. It must be text that new Guid can parse, or Execute throws inside the try block
/// and the CaptureErrors rule applies.
/// </summary>
public static DependencyProperty __ListIdProperty = DependencyProperty.Register("__ListId", typeof(System.String), typeof(VTListItemGetAttachmentActionActivity));[Browsable(true), ValidationOption(ValidationOption.Required), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
public String __ListId
{
	get { return (String)GetValue(__ListIdProperty); }
	set { SetValue(__ListIdProperty, value); }
}

#endregion

#region CaptureErrors Property

/// <summary>
/// When true, an exception inside Execute's try block is stored in the two outputs below and the
/// activity still closes normally. When false, the exception is rethrown.
/// </summary>
public static DependencyProperty CaptureErrorsProperty = DependencyProperty.Register("CaptureErrors", typeof(System.Boolean), typeof(VTListItemGetAttachmentActionActivity));[Browsable(true), ValidationOption(ValidationOption.Optional), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
public System.Boolean CaptureErrors
{
	get { return (System.Boolean)GetValue(CaptureErrorsProperty); }
	set { SetValue(CaptureErrorsProperty, value); }
}

#endregion

#region ErrorOccurredOutput Property

/// <summary>
/// Set only to true, and only in the catch block. Execute never resets it to false.
/// </summary>
public static DependencyProperty ErrorOccurredOutputProperty = DependencyProperty.Register("ErrorOccurredOutput", typeof(System.Boolean), typeof(VTListItemGetAttachmentActionActivity));[Browsable(true), ValidationOption(ValidationOption.Optional), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
public System.Boolean ErrorOccurredOutput
{
	get { return (System.Boolean)GetValue(ErrorOccurredOutputProperty); }
	set { SetValue(ErrorOccurredOutputProperty, value); }
}

#endregion

#region ErrorMessageOutput Property

/// <summary>
/// Receives ex.ToString(), so it holds the exception type, message and stack trace, not just the
/// message.
/// </summary>
public static DependencyProperty ErrorMessageOutputProperty = DependencyProperty.Register("ErrorMessageOutput", typeof(System.String), typeof(VTListItemGetAttachmentActionActivity));[Browsable(true), ValidationOption(ValidationOption.Optional), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
public System.String ErrorMessageOutput
{
	get { return (System.String)GetValue(ErrorMessageOutputProperty); }
	set { SetValue(ErrorMessageOutputProperty, value); }
}

#endregion

#region ListName Property

/// <summary>
/// Tokens are resolved by AddContextDataToString before the result is used as the key into
/// web.Lists. A name that matches no list throws there.
/// </summary>
public static DependencyProperty ListNameProperty = DependencyProperty.Register("ListName", typeof(System.String), typeof(VTListItemGetAttachmentActionActivity));[Browsable(true), ValidationOption(ValidationOption.Required), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
public System.String ListName
{
	get { return (System.String)GetValue(ListNameProperty); }
	set { SetValue(ListNameProperty, value); }
}

#endregion

#region AttachmentURL Property

/// <summary>
/// Must begin with the web's URL followed by a slash, because Execute cuts exactly that many
/// characters after unescaping. Text shorter than that prefix makes Remove throw.
/// </summary>
public static DependencyProperty AttachmentURLProperty = DependencyProperty.Register("AttachmentURL", typeof(System.String), typeof(VTListItemGetAttachmentActionActivity));[Browsable(true), ValidationOption(ValidationOption.Required), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
public System.String AttachmentURL
{
	get { return (System.String)GetValue(AttachmentURLProperty); }
	set { SetValue(AttachmentURLProperty, value); }
}

#endregion

#region ItemID Property

/// <summary>
/// After token resolution the text must parse with Convert.ToInt32. For example "12" selects item
/// 12, and non-numeric text throws a FormatException.
/// </summary>
public static DependencyProperty ItemIDProperty = DependencyProperty.Register("ItemID", typeof(System.String), typeof(VTListItemGetAttachmentActionActivity));[Browsable(true), ValidationOption(ValidationOption.Required), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
public System.String ItemID
{
	get { return (System.String)GetValue(ItemIDProperty); }
	set { SetValue(ItemIDProperty, value); }
}

#endregion

#region OutputItem Property

/// <summary>
/// Base64 text of the matched attachment. It keeps its previous value when no file URL matches.
/// </summary>
public static DependencyProperty OutputItemProperty = DependencyProperty.Register("OutputItem", typeof(System.String), typeof(VTListItemGetAttachmentActionActivity));[Browsable(true), ValidationOption(ValidationOption.Required), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
public System.String OutputItem
{
	get { return (System.String)GetValue(OutputItemProperty); }
	set { SetValue(OutputItemProperty, value); }
}

#endregion

        #endregion
        
       #region Activity Implementation

        /// <summary>
        /// Runs when an exception escapes Execute, for example when CaptureErrors is false. It logs
        /// exception.Message as a WorkflowError history entry and then defers to the base fault
        /// handling.
        /// </summary>
        protected override ActivityExecutionStatus HandleFault(ActivityExecutionContext executionContext, Exception exception)
        {
            ISharePointService SPService = (ISharePointService)executionContext.GetService(typeof(ISharePointService));
            SPService.LogToHistoryList(WorkflowInstanceId, SPWorkflowHistoryEventType.WorkflowError, -1, TimeSpan.MinValue, "Error", string.Format("Error performing database action. {0}", exception.Message), string.Empty);

            return base.HandleFault(executionContext, exception);
        }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // This check sits before the try block, so any exception it raises is never captured
            // into the error outputs, whatever CaptureErrors says.
            ActivityActivationReference.IsAllowed(this,
            __Context.Web);           
                    try
                    {
			// The context is built from the running workflow's list and item. It is what turns
			// tokens in ListName, AttachmentURL and ItemID into literal text.
			NWWorkflowContext context = NWWorkflowContext.GetContext(__Context, new Guid(__ListId), __ListItem.Id, WorkflowInstanceId, this);
			string listName = context.AddContextDataToString(ListName, true);
			string attachmentURL = context.AddContextDataToString(AttachmentURL, true);
			
			SPWeb web = context.Web;
            SPList spList = web.Lists[listName];
			SPListItem myListItem = spList.Items.GetItemById(Convert.ToInt32(context.AddContextDataToString(ItemID, true)));
			// The attachment folder is found by matching the list's folder under "Lists" against
			// the name of the list's root folder, ignoring case. For example, the list "My-List"
			// kept in the folder "mylist" matches that folder.
			SPFolderCollection listFolders = web.Folders["Lists"].SubFolders;
			SPFolder attachmentFolder = null;		
			foreach (SPFolder listFolder in listFolders)
			{
				if (listFolder.Name.ToLower() == spList.RootFolder.Name.ToLower())
				{
					// Attachments live under <list folder>/Attachments/<item ID>, so item 7's
					// files are in Attachments/7.
					attachmentFolder = listFolder.SubFolders["Attachments"].SubFolders[myListItem.ID.ToString()];				
					break;
				}
			}
			// Percent-encoded characters, such as %20 for a space, are decoded.
			string webRelativeUrl = Uri.UnescapeDataString(attachmentURL).Remove(0, web.Url.Length + 1);
			// If no folder name matched, attachmentFolder is still null and this throws.
			foreach (SPFile attachment in attachmentFolder.Files)
			{
				// Both sides are lowered, so the match ignores case. The first matching file wins
				// and ends the loop.
				if(webRelativeUrl.ToLower() == attachment.Url.ToLower())
				{
					// OpenBinary loads the whole file into memory. Base64 then grows it by about a
					// third, for example 3 bytes become 4 characters.
					byte[] bytes = attachment.OpenBinary();
					OutputItem = Convert.ToBase64String(bytes);
					break;
				}
			}	
			
                    }
                    catch (Exception ex)
                    {
                        if (CaptureErrors)
                        {
                            ErrorOccurredOutput = true;
                            ErrorMessageOutput = ex.ToString();
                        }
                        else
                            throw;
                    }
            // Returned both on success and after a captured error, so the workflow carries on past
            // a captured failure.
            return ActivityExecutionStatus.Closed;
        }

        #endregion
        
    }
    
}
