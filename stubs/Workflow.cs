// Stand-in for Windows Workflow Foundation 3 (System.Workflow.*), whose Mono assemblies are empty shells:
// the members that the project's code calls, and the host's part that runs a published workflow.
namespace System.Workflow.ComponentModel
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Workflow.Runtime;

    public sealed class DependencyProperty
    {
        private DependencyProperty(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// What GetValue gives for a property that holds no value: the default of its type.
        /// </summary>
        public object DefaultValue { get; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType) => new DependencyProperty(propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null);
    }

    /// <summary>
    /// Points a property at the value named Path of the workflow named Name.
    /// </summary>
    public class ActivityBind
    {
        public ActivityBind(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; }

        public string Path { get; }
    }

    public enum ActivityExecutionStatus
    {
        Closed
    }

    public class ActivityExecutionContext
    {
        private readonly object[] services;

        public ActivityExecutionContext(params object[] services)
        {
            this.services = services;
        }

        public object GetService(Type serviceType) => Array.Find(services, serviceType.IsInstanceOfType);
    }

    public class Activity
    {
        private readonly Hashtable values = new Hashtable();
        private readonly Dictionary<DependencyProperty, ActivityBind> bindings = new Dictionary<DependencyProperty, ActivityBind>();
        private readonly Guid instanceId = Guid.NewGuid();

        public string Name { get; set; }

        public string Description { get; set; }

        public CompositeActivity Parent { get; internal set; }

        public Guid WorkflowInstanceId => Parent == null ? instanceId : Parent.WorkflowInstanceId;

        /// <summary>
        /// The property's value, read through its binding where it has one.
        /// </summary>
        public object GetValue(DependencyProperty dependencyProperty)
        {
            ActivityBind bind = GetBinding(dependencyProperty);
            return (bind == null ? values[dependencyProperty] : BoundWorkflow(bind).Values[bind.Path]) ?? dependencyProperty.DefaultValue;
        }

        /// <summary>
        /// Sets the property's value, written through its binding where it has one.
        /// </summary>
        public void SetValue(DependencyProperty dependencyProperty, object value)
        {
            ActivityBind bind = GetBinding(dependencyProperty);
            if (bind == null)
            {
                values[dependencyProperty] = value;
            }
            else
            {
                BoundWorkflow(bind).Values[bind.Path] = value;
            }
        }

        public void SetBinding(DependencyProperty dependencyProperty, ActivityBind bind)
        {
            bindings[dependencyProperty] = bind;
        }

        public ActivityBind GetBinding(DependencyProperty dependencyProperty)
        {
            ActivityBind bind;
            bindings.TryGetValue(dependencyProperty, out bind);
            return bind;
        }

        protected internal virtual ActivityExecutionStatus Execute(ActivityExecutionContext executionContext) => ActivityExecutionStatus.Closed;

        protected internal virtual ActivityExecutionStatus HandleFault(ActivityExecutionContext executionContext, Exception exception) => ActivityExecutionStatus.Closed;

        private HostWorkflow BoundWorkflow(ActivityBind bind)
        {
            Activity activity = this;
            while (activity.Name != bind.Name)
            {
                activity = activity.Parent;
            }
            return (HostWorkflow)activity;
        }
    }

    public class CompositeActivity : Activity
    {
        public CompositeActivity()
        {
            Activities = new ActivityCollection(this);
        }

        public ActivityCollection Activities { get; }
    }

    /// <summary>
    /// A composite's children; adding one makes the composite its parent.
    /// </summary>
    public class ActivityCollection : Collection<Activity>
    {
        private readonly CompositeActivity owner;

        public ActivityCollection(CompositeActivity owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, Activity item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }
    }
}

namespace System.Workflow.ComponentModel.Compiler
{
    public enum ValidationOption
    {
        Optional,
        Required
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ValidationOptionAttribute : Attribute
    {
        public ValidationOptionAttribute(ValidationOption validationOption)
        {
        }
    }
}

namespace System.Workflow.Runtime
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Workflow.ComponentModel;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Workflow;
    using Microsoft.SharePoint.WorkflowActions;

    /// <summary>
    /// The host's part: a workflow started on an item of a web, holding the named values that bindings
    /// point at (__context, __item, __list and the workflow variables), which runs its activities as
    /// the runtime would and keeps the history they log.
    /// </summary>
    public class HostWorkflow : CompositeActivity, ISharePointService
    {
        public HostWorkflow(SPWeb web, int itemId)
        {
            Name = "Workflow";
            Values["__context"] = new WorkflowContext { Web = web };
            Values["__item"] = new SPItemKey { Id = itemId };
            Values["__list"] = Guid.NewGuid().ToString();
        }

        public Hashtable Values { get; } = new Hashtable();

        public List<string> History { get; } = new List<string>();

        /// <summary>
        /// The exception that faulted the run, if one did.
        /// </summary>
        public Exception Fault { get; private set; }

        /// <summary>
        /// Executes each activity in turn; one that throws gets HandleFault, and the run stops.
        /// </summary>
        public void Run()
        {
            ActivityExecutionContext executionContext = new ActivityExecutionContext(this);
            foreach (Activity activity in Activities)
            {
                try
                {
                    activity.Execute(executionContext);
                }
                catch (Exception exception)
                {
                    Fault = exception;
                    activity.HandleFault(executionContext, exception);
                    return;
                }
            }
        }

        public void LogToHistoryList(Guid workflowId, SPWorkflowHistoryEventType eventId, int userId, TimeSpan duration, string outcome, string description, string otherData)
        {
            History.Add(eventId + " " + outcome + ": " + description);
        }
    }
}
