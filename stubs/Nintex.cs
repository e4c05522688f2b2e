// Stand-in for Nintex Workflow, a SharePoint add-on that no package serves: the toolbox registry, the
// designer's adapter base and action config, the runtime context and the dialog controls that the
// project's code calls.
namespace Nintex.Workflow
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Workflow.ComponentModel;
    using System.Workflow.Runtime;
    using System.Xml;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WorkflowActions;
    using Nintex.Workflow.Activities.Adapters;

    /// <summary>
    /// An action of the toolbox, as an action definition (.nwa) describes it.
    /// </summary>
    public class ActivityReference
    {
        public int ActivityId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Category { get; set; }

        public string AdapterAssembly { get; set; }

        public string AdapterType { get; set; }

        public string HandlerUrl { get; set; }

        public string ConfigPage { get; set; }

        public string Icon { get; set; }

        public string ToolboxIcon { get; set; }

        public string WarningIcon { get; set; }

        public string ListTypeFilter { get; set; }

        public string ActivityAssembly { get; set; }

        public string ActivityType { get; set; }

        public string RenderBehaviour { get; set; }

        public bool QuickAccess { get; set; }

        /// <summary>
        /// Reads the definition: each element under the root sets the property of its name.
        /// </summary>
        public static ActivityReference ReadFromNWA(XmlDocument nwa)
        {
            ActivityReference activityReference = new ActivityReference();
            foreach (XmlElement element in nwa.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                PropertyInfo property = typeof(ActivityReference).GetProperty(element.Name);
                property.SetValue(activityReference, Convert.ChangeType(element.InnerText, property.PropertyType));
            }
            return activityReference;
        }
    }

    /// <summary>
    /// The farm's toolbox: the registered actions.
    /// </summary>
    public static class ActivityReferenceCollection
    {
        public static readonly List<ActivityReference> Activities = new List<ActivityReference>();

        private static int lastActivityId;

        public static ActivityReference FindByAdapter(string adapterType, string adapterAssembly) => Activities.Find(activity => activity.AdapterType == adapterType && IsSameAssembly(activity.AdapterAssembly, adapterAssembly));

        public static ActivityReference FindByAdapter(GenericRenderingAction adapter) => FindByAdapter(adapter.GetType().FullName, adapter.GetType().Assembly.FullName);

        public static void AddActivity(string name, string description, string category, string activityAssembly, string activityType, string adapterAssembly, string adapterType, string handlerUrl, string configPage, string renderBehaviour, string icon, string toolboxIcon, string warningIcon, bool quickAccess, string listTypeFilter)
        {
            Activities.Add(new ActivityReference { ActivityId = ++lastActivityId });
            UpdateActivity(lastActivityId, name, description, category, activityAssembly, activityType, adapterAssembly, adapterType, handlerUrl, configPage, renderBehaviour, icon, toolboxIcon, warningIcon, quickAccess, listTypeFilter);
        }

        public static void UpdateActivity(int activityId, string name, string description, string category, string activityAssembly, string activityType, string adapterAssembly, string adapterType, string handlerUrl, string configPage, string renderBehaviour, string icon, string toolboxIcon, string warningIcon, bool quickAccess, string listTypeFilter)
        {
            ActivityReference activity = Activities.Find(registered => registered.ActivityId == activityId);
            activity.Name = name;
            activity.Description = description;
            activity.Category = category;
            activity.ActivityAssembly = activityAssembly;
            activity.ActivityType = activityType;
            activity.AdapterAssembly = adapterAssembly;
            activity.AdapterType = adapterType;
            activity.HandlerUrl = handlerUrl;
            activity.ConfigPage = configPage;
            activity.RenderBehaviour = renderBehaviour;
            activity.Icon = icon;
            activity.ToolboxIcon = toolboxIcon;
            activity.WarningIcon = warningIcon;
            activity.QuickAccess = quickAccess;
            activity.ListTypeFilter = listTypeFilter;
        }

        public static void RemoveAction(int activityId)
        {
            Activities.RemoveAll(activity => activity.ActivityId == activityId);
        }

        /// <summary>
        /// Empties the toolbox and its activation references, as a new farm has them.
        /// </summary>
        internal static void Clear()
        {
            Activities.Clear();
            ActivityActivationReference.References.Clear();
        }

        /// <summary>
        /// Assembly names are compared by simple name, since the built assembly is not signed.
        /// </summary>
        internal static bool IsSameAssembly(string assembly, string otherAssembly) => new AssemblyName(assembly).Name == new AssemblyName(otherAssembly).Name;
    }

    /// <summary>
    /// Allows a registered action on a site and web; Guid.Empty stands for all of them.
    /// </summary>
    public class ActivityActivationReference
    {
        internal static readonly List<ActivityActivationReference> References = new List<ActivityActivationReference>();

        private readonly int activityId;
        private readonly Guid siteId;
        private readonly Guid webId;

        public ActivityActivationReference(int activityId, Guid siteId, Guid webId)
        {
            this.activityId = activityId;
            this.siteId = siteId;
            this.webId = webId;
        }

        public void AddOrUpdateActivationReference()
        {
            References.RemoveAll(reference => reference.activityId == activityId && reference.siteId == siteId && reference.webId == webId);
            References.Add(this);
        }

        /// <summary>
        /// Throws unless the activity's registered action is activated for the web.
        /// </summary>
        public static void IsAllowed(Activity activity, SPWeb web)
        {
            Type type = activity.GetType();
            ActivityReference action = ActivityReferenceCollection.Activities.Find(registered => registered.ActivityType == type.FullName && ActivityReferenceCollection.IsSameAssembly(registered.ActivityAssembly, type.Assembly.FullName));
            if (action == null || !References.Exists(reference => reference.activityId == action.ActivityId && (reference.webId == Guid.Empty || reference.webId == web.ID)))
            {
                throw new InvalidOperationException("The action " + type.FullName + " is not activated for " + web.Url + ".");
            }
        }
    }

    public class NWActionConfig
    {
        public NWActionConfig(GenericRenderingAction adapter)
        {
        }

        public ActivityParameter[] Parameters { get; set; }

        public ErrorHandling ErrorHandling { get; set; }

        public string TLabel { get; set; }

        public bool IsValid { get; set; }

        public Dictionary<string, ActivityParameterHelper> GetParameterHelpers() => Parameters.ToDictionary(parameter => parameter.Name, parameter => new ActivityParameterHelper(parameter));
    }

    public class ActivityParameter
    {
        public string Name { get; set; }

        public PrimitiveValue PrimitiveValue { get; set; }

        public NWWorkflowVariable Variable { get; set; }
    }

    public class PrimitiveValue
    {
        public string Value { get; set; }

        public string ValueType { get; set; }
    }

    public class NWWorkflowVariable
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Whether the action captures its errors, and the workflow variables that then receive them.
    /// </summary>
    public class ErrorHandling
    {
        public bool CaptureErrors { get; set; }

        public string ErrorOccurredVariable { get; set; }

        public string ErrorMessageVariable { get; set; }

        public void AssignTo(Activity activity, DependencyProperty captureErrorsProperty, DependencyProperty errorOccurredProperty, DependencyProperty errorMessageProperty, PublishContext context)
        {
            activity.SetValue(captureErrorsProperty, CaptureErrors);
            if (!string.IsNullOrEmpty(ErrorOccurredVariable))
            {
                activity.SetBinding(errorOccurredProperty, new ActivityBind(context.ParentWorkflow.Name, ErrorOccurredVariable));
            }
            if (!string.IsNullOrEmpty(ErrorMessageVariable))
            {
                activity.SetBinding(errorMessageProperty, new ActivityBind(context.ParentWorkflow.Name, ErrorMessageVariable));
            }
        }

        public void RetrieveValue(Activity activity, DependencyProperty captureErrorsProperty, DependencyProperty errorOccurredProperty, DependencyProperty errorMessageProperty)
        {
            CaptureErrors = (bool)activity.GetValue(captureErrorsProperty);
            ErrorOccurredVariable = activity.GetBinding(errorOccurredProperty)?.Path;
            ErrorMessageVariable = activity.GetBinding(errorMessageProperty)?.Path;
        }
    }

    /// <summary>
    /// Moves one parameter of the config to and from a property of the runtime activity: a variable
    /// as a binding to the workflow's variable, a primitive as the property's value.
    /// </summary>
    public class ActivityParameterHelper
    {
        public ActivityParameterHelper(ActivityParameter parameter)
        {
            Parameter = parameter;
        }

        public ActivityParameter Parameter { get; }

        /// <summary>
        /// Fails when the parameter holds no value.
        /// </summary>
        public bool Validate(Type type, ActivityContext context) => !string.IsNullOrEmpty(Parameter.Variable != null ? Parameter.Variable.Name : Parameter.PrimitiveValue.Value);

        public void AssignTo(Activity activity, DependencyProperty property, PublishContext context)
        {
            if (Parameter.Variable != null)
            {
                activity.SetBinding(property, new ActivityBind(context.ParentWorkflow.Name, Parameter.Variable.Name));
            }
            else
            {
                activity.SetValue(property, Parameter.PrimitiveValue.Value);
            }
        }

        public static void RetrieveValue(Activity activity, DependencyProperty property, ActivityParameter parameter, RetrieveConfigContext context)
        {
            ActivityBind bind = activity.GetBinding(property);
            if (bind != null)
            {
                parameter.Variable = new NWWorkflowVariable { Name = bind.Path };
            }
            else
            {
                parameter.PrimitiveValue.Value = (string)activity.GetValue(property);
            }
        }
    }

    /// <summary>
    /// Carries the config's label onto the runtime activity, as its description.
    /// </summary>
    public class ActivityFlags
    {
        private string label;

        public void AddLabelsFromConfig(PublishContext context)
        {
            label = context.Config.TLabel;
        }

        public void AssignTo(Activity activity)
        {
            activity.Description = label;
        }
    }

    public class ActionSummary
    {
        public ActionSummary(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public enum ValidationSummaryErrorType
    {
        TextFieldIsEmpty
    }

    /// <summary>
    /// The errors that validation found, one line each.
    /// </summary>
    public class ValidationSummary : List<string>
    {
        public void AddError(string fieldName, ValidationSummaryErrorType errorType)
        {
            Add(fieldName + ": " + errorType);
        }
    }

    /// <summary>
    /// The running workflow as an action sees it: its web and its variables.
    /// </summary>
    public class NWWorkflowContext
    {
        private Hashtable variables;

        public SPWeb Web { get; private set; }

        public static NWWorkflowContext GetContext(WorkflowContext workflowContext, Guid listId, int itemId, Guid workflowInstanceId, Activity activity)
        {
            while (activity.Parent != null)
            {
                activity = activity.Parent;
            }
            return new NWWorkflowContext { Web = workflowContext.Web, variables = ((HostWorkflow)activity).Values };
        }

        /// <summary>
        /// Replaces each {WorkflowVariable:Name} in text with that variable's value.
        /// </summary>
        public string AddContextDataToString(string text, bool plainText) => Regex.Replace(text, @"\{WorkflowVariable:([^}]*)\}", match => Convert.ToString(variables[match.Groups[1].Value]));
    }
}

namespace Nintex.Workflow.Activities.Adapters
{
    using System.Workflow.ComponentModel;

    /// <summary>
    /// The designer's base for an action's adapter.
    /// </summary>
    public abstract class GenericRenderingAction
    {
        /// <summary>
        /// Public so that the host's part can read what ValidateConfig found.
        /// </summary>
        public readonly ValidationSummary validationSummary = new ValidationSummary();

        public abstract NWActionConfig GetDefaultConfig(GetDefaultConfigContext context);

        public abstract bool ValidateConfig(ActivityContext context);

        public abstract NWActionConfig GetConfig(RetrieveConfigContext context);

        public abstract CompositeActivity AddActivityToWorkflow(PublishContext context);

        public abstract ActionSummary BuildSummary(ActivityContext context);

        /// <summary>
        /// By default the runtime summary is the design summary.
        /// </summary>
        public virtual ActionSummary BuildRuntimeSummary(ActivityRuntimeContext context) => BuildSummary(context);
    }

    public class GetDefaultConfigContext
    {
    }

    public class RetrieveConfigContext : GetDefaultConfigContext
    {
        /// <summary>
        /// The published activity whose config is read back.
        /// </summary>
        public Activity Activity { get; set; }
    }

    public class ActivityContext
    {
        public NWActionConfig Configuration { get; set; }
    }

    public class ActivityRuntimeContext : ActivityContext
    {
    }

    public class PublishContext
    {
        public PublishContext(NWActionConfig config, CompositeActivity workflow)
        {
            Config = config;
            ParentWorkflow = workflow;
            ParentActivity = workflow;
        }

        public NWActionConfig Config { get; }

        public Activity ParentWorkflow { get; }

        /// <summary>
        /// Where the adapter adds the activity; here the workflow itself.
        /// </summary>
        public CompositeActivity ParentActivity { get; }
    }
}

namespace Nintex.Workflow.ServerControls
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public class NintexLayoutsBase : Page
    {
    }

    /// <summary>
    /// The base of the designer's dialog controls that hold others: the controls of ContentTemplate
    /// go into the control named Holder in the control's own markup.
    /// </summary>
    public class TemplatedDialogControl : UserControl
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateInstance(TemplateInstance.Single)]
        public ITemplate ContentTemplate { get; set; }

        public string Title { get; set; }

        protected override void OnInit(EventArgs e)
        {
            ContentTemplate.InstantiateIn(FindControl("Holder"));
            base.OnInit(e);
        }
    }

    /// <summary>
    /// A drop-down of the workflow's variables, which the designer hands to the dialog in the
    /// request's "variables" field, separated by commas.
    /// </summary>
    public class VariableSelector : DropDownList
    {
        protected override void OnLoad(EventArgs e)
        {
            foreach (string variable in (Page.Request["variables"] ?? string.Empty).Split(','))
            {
                Items.Add(variable);
            }
            base.OnLoad(e);
        }
    }
}
