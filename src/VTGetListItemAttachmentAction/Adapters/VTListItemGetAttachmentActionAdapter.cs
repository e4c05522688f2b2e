/*
 * Designer-side adapter for the attachment activity. It describes the action's settings to the
 * workflow designer and turns saved settings into a configured activity at publish time.
 * GetDefaultConfig builds four parameters, three text inputs and one output variable, and
 * ValidateConfig checks them. GetConfig starts from that default and refills it from an existing
 * activity. AddActivityToWorkflow copies the settings onto a new activity and binds its context
 * properties to the parent workflow. Every method looks up parameter helpers by the same string
 * keys, so those names must stay consistent across all of them.
 */
namespace VTGetListItemAttachmentAction.Adapters
{
    using System;
    using System.Collections.Generic;
    using Microsoft.SharePoint.WorkflowActions;
    using Nintex.Workflow.Activities.Adapters;
    using Microsoft.SharePoint;
    using Nintex.Workflow;
    using System.Workflow.ComponentModel;

    public class VTListItemGetAttachmentActionAdapter : GenericRenderingAction
    {
       #region Public Members
        /// <summary>
        /// Used both as parameter Names and as helper keys in every method below. "Output" is
        /// paired with the activity's OutputItemProperty, not with a property of the same name.
        /// </summary>
        private const string ListNameProperty = "ListName";
        private const string AttachmentURLProperty = "AttachmentURL";
        private const string ItemIDProperty = "ItemID";
        private const string OutputProperty = "Output";

        public override NWActionConfig GetDefaultConfig(GetDefaultConfigContext context)
        {
            NWActionConfig defaultConfig = new NWActionConfig(this);
            // The array size of 4 must match the number of slots filled below, or a lookup by key
            // would find no helper.
            defaultConfig.Parameters = new ActivityParameter[4];

            defaultConfig.Parameters[0] = new ActivityParameter();
            defaultConfig.Parameters[0].Name = ListNameProperty;
            // Each text input starts as an empty value typed with SharePoint's Text field type.
            defaultConfig.Parameters[0].PrimitiveValue = new PrimitiveValue();
            defaultConfig.Parameters[0].PrimitiveValue.Value = string.Empty;
            defaultConfig.Parameters[0].PrimitiveValue.ValueType = SPFieldType.Text.ToString();

            defaultConfig.Parameters[1] = new ActivityParameter();
            defaultConfig.Parameters[1].Name = AttachmentURLProperty;
            defaultConfig.Parameters[1].PrimitiveValue = new PrimitiveValue();
            defaultConfig.Parameters[1].PrimitiveValue.Value = string.Empty;
            defaultConfig.Parameters[1].PrimitiveValue.ValueType = SPFieldType.Text.ToString();

            defaultConfig.Parameters[2] = new ActivityParameter();
            defaultConfig.Parameters[2].Name = ItemIDProperty;
            defaultConfig.Parameters[2].PrimitiveValue = new PrimitiveValue();
            defaultConfig.Parameters[2].PrimitiveValue.Value = string.Empty;
            defaultConfig.Parameters[2].PrimitiveValue.ValueType = SPFieldType.Text.ToString();

            defaultConfig.Parameters[3] = new ActivityParameter();
            defaultConfig.Parameters[3].Name = OutputProperty;
            // The output slot holds a workflow variable rather than a primitive value.
            // ValidateConfig checks the variable's Name.
            defaultConfig.Parameters[3].Variable = new NWWorkflowVariable();

            defaultConfig.ErrorHandling = new ErrorHandling();
            // The label is taken from the name of the activity reference registered for this
            // adapter.
            defaultConfig.TLabel = ActivityReferenceCollection.FindByAdapter(this).Name;
            // A fresh config is marked invalid, since its inputs are empty and no output variable
            // is chosen.
            defaultConfig.IsValid = false;

            return defaultConfig;
        }

        /// <summary>
        /// Checks every parameter instead of stopping at the first failure, so the summary lists
        /// all problems. For example, an empty list name plus no output variable gives two errors
        /// and a result of false.
        /// </summary>
        public override bool ValidateConfig(ActivityContext context)
        {
            bool isValid = true;

            Dictionary<string, ActivityParameterHelper> parameterHelpers = context.Configuration.GetParameterHelpers();

            if (!parameterHelpers[ListNameProperty].Validate(typeof(string), context))
            {
                isValid = false;
                validationSummary.AddError("List Name", ValidationSummaryErrorType.TextFieldIsEmpty);
            }

            if (!parameterHelpers[AttachmentURLProperty].Validate(typeof(string), context))
            {
                isValid = false;
                validationSummary.AddError("Attachment URL", ValidationSummaryErrorType.TextFieldIsEmpty);
            }

            if (!parameterHelpers[ItemIDProperty].Validate(typeof(string), context))
            {
                isValid = false;
                validationSummary.AddError("Item ID", ValidationSummaryErrorType.TextFieldIsEmpty);
            }

            // The output counts as set only when a variable name is chosen, that is, when Name is
            // neither null nor empty.
            if (string.IsNullOrEmpty(parameterHelpers[OutputProperty].Parameter.Variable.Name))
            {
                isValid = false;
                validationSummary.AddError("Output Item", ValidationSummaryErrorType.TextFieldIsEmpty);
            }

            return isValid;
        }

        public override NWActionConfig GetConfig(RetrieveConfigContext context)
        {
            // Starting from the default ensures all four parameters and ErrorHandling exist before
            // the saved activity's values are read into them.
            NWActionConfig actionConfig = GetDefaultConfig(context);
            Dictionary<string, ActivityParameterHelper> parameterHelpers = actionConfig.GetParameterHelpers();


            ActivityParameterHelper.RetrieveValue(context.Activity, Activities.VTListItemGetAttachmentActionActivity.ListNameProperty, parameterHelpers[ListNameProperty].Parameter, context);
            ActivityParameterHelper.RetrieveValue(context.Activity, Activities.VTListItemGetAttachmentActionActivity.AttachmentURLProperty, parameterHelpers[AttachmentURLProperty].Parameter, context);
            ActivityParameterHelper.RetrieveValue(context.Activity, Activities.VTListItemGetAttachmentActionActivity.ItemIDProperty, parameterHelpers[ItemIDProperty].Parameter, context);
            ActivityParameterHelper.RetrieveValue(context.Activity, Activities.VTListItemGetAttachmentActionActivity.OutputItemProperty, parameterHelpers[OutputProperty].Parameter, context);
            // The error-handling settings map onto CaptureErrors and the two error outputs of the
            // activity.
            actionConfig.ErrorHandling.RetrieveValue(context.Activity, Activities.VTListItemGetAttachmentActionActivity.CaptureErrorsProperty, Activities.VTListItemGetAttachmentActionActivity.ErrorOccurredOutputProperty, Activities.VTListItemGetAttachmentActionActivity.ErrorMessageOutputProperty);

            return actionConfig;
        }

        /// <summary>
        /// Builds the runtime activity from the config, assigns its inputs, output and error
        /// settings, binds its context properties, and adds it to the parent activity.
        /// </summary>
        public override CompositeActivity AddActivityToWorkflow(PublishContext context)
        {
            Activities.VTListItemGetAttachmentActionActivity action = new Activities.VTListItemGetAttachmentActionActivity();
            Dictionary<string, ActivityParameterHelper> parameterHelpers = context.Config.GetParameterHelpers();

            parameterHelpers[ListNameProperty].AssignTo(action, Activities.VTListItemGetAttachmentActionActivity.ListNameProperty, context);
            parameterHelpers[AttachmentURLProperty].AssignTo(action, Activities.VTListItemGetAttachmentActionActivity.AttachmentURLProperty, context);
            parameterHelpers[ItemIDProperty].AssignTo(action, Activities.VTListItemGetAttachmentActionActivity.ItemIDProperty, context);
            parameterHelpers[OutputProperty].AssignTo(action, Activities.VTListItemGetAttachmentActionActivity.OutputItemProperty, context);
            context.Config.ErrorHandling.AssignTo(action, Activities.VTListItemGetAttachmentActionActivity.CaptureErrorsProperty, Activities.VTListItemGetAttachmentActionActivity.ErrorOccurredOutputProperty, Activities.VTListItemGetAttachmentActionActivity.ErrorMessageOutputProperty, context);
      
            //Binding variables
            action.SetBinding(Activities.VTListItemGetAttachmentActionActivity.__ContextProperty, new ActivityBind(context.ParentWorkflow.Name, "__context"));
            // __item and __list come by name from the parent workflow. They are the item and list
            // that Execute passes to NWWorkflowContext.GetContext.
            action.SetBinding(Activities.VTListItemGetAttachmentActionActivity.__ListItemProperty, new ActivityBind(context.ParentWorkflow.Name, "__item"));
            action.SetBinding(Activities.VTListItemGetAttachmentActionActivity.__ListIdProperty, new ActivityBind(context.ParentWorkflow.Name, "__list"));

            ActivityFlags flags = new ActivityFlags();
            flags.AddLabelsFromConfig(context);
            flags.AssignTo(action);

            // The activity is added to the parent's children here, and the method returns null
            // instead of a container.
            context.ParentActivity.Activities.Add(action);

            return null;
        }

        public override ActionSummary BuildSummary(ActivityContext context)
        {
            Dictionary<string, ActivityParameterHelper> parameterHelpers = context.Configuration.GetParameterHelpers();

            // The summary is fixed text and does not reflect the chosen list, item or URL.
            return new ActionSummary("VELVALIA Get List Item Attachment");
        }

        public override ActionSummary BuildRuntimeSummary(ActivityRuntimeContext context)
        {
            return base.BuildRuntimeSummary(context);
        }

        #endregion
    }
}
