// The example: plays the parts of SharePoint, the workflow designer and the workflow runtime around
// the action, from the command line, through the stand-ins in stubs/.
namespace Example
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Workflow.Runtime;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Nintex.Workflow;
    using Nintex.Workflow.Activities.Adapters;
    using VTGetListItemAttachmentAction.Activities;
    using VTGetListItemAttachmentAction.Adapters;
    using VTGetListItemAttachmentAction.Features.VTGetListItemAttachmentAction_Feature;

    public static class Program
    {
        /// <summary>
        /// Activates the feature on a farm of two web applications, builds a web holding the files
        /// given as attachments, configures, validates and publishes the action, runs it, prints what
        /// it gave, and deactivates the feature. Arguments are name=value pairs, see the README.
        /// </summary>
        public static int Main(string[] args)
        {
            ILookup<string, string> arguments = args.Select(argument => argument.Split(new[] { '=' }, 2)).ToLookup(pair => pair[0], pair => pair.Length > 1 ? pair[1] : string.Empty);

            // CreateFarm empties the static toolbox first, so the listing below shows only what
            // this activation registered.
            SPFeatureReceiverProperties feature = SPWebService.CreateFarm(2, "VTGetListItemAttachmentAction");
            VTGetListItemAttachmentAction_FeatureEventReceiver receiver = new VTGetListItemAttachmentAction_FeatureEventReceiver();
            receiver.FeatureActivated(feature);
            foreach (ActivityReference action in ActivityReferenceCollection.Activities)
            {
                Console.WriteLine("Toolbox: {0} ({1}), {2}", action.Name, action.ActivityType, action.ConfigPage);
            }
            foreach (SPWebApplication webApplication in SPWebService.ContentService.WebApplications)
            {
                Console.WriteLine("web.config: " + webApplication.WebConfig.SelectSingleNode("//authorizedTypes").InnerXml);
            }

            try
            {
                SPWeb web = new SPWeb(arguments["web"].FirstOrDefault() ?? "http://localhost");
                // int.Parse throws on a non-numeric item before anything runs, and the finally
                // block still deactivates.
                int itemId = int.Parse(arguments["item"].FirstOrDefault() ?? "1");
                foreach (string file in arguments["file"])
                {
                    // Single throws unless list and folder are each given exactly once, and it is
                    // only reached when at least one file is given.
                    web.AddAttachment(arguments["list"].Single(), arguments["folder"].Single(), itemId, file);
                }

                VTListItemGetAttachmentActionAdapter adapter = new VTListItemGetAttachmentActionAdapter();
                NWActionConfig config = adapter.GetDefaultConfig(new GetDefaultConfigContext());
                foreach (ActivityParameter parameter in config.Parameters)
                {
                    // A parameter with no matching argument gets an empty string, leaving
                    // ValidateConfig to decide whether that is acceptable.
                    string value = arguments[parameter.Name].FirstOrDefault() ?? string.Empty;
                    if (parameter.Variable != null)
                    {
                        parameter.Variable.Name = value;
                    }
                    else
                    {
                        parameter.PrimitiveValue.Value = value;
                    }
                }
                config.ErrorHandling.CaptureErrors = arguments.Contains("CaptureErrors");
                config.IsValid = adapter.ValidateConfig(new ActivityContext { Configuration = config });
                if (!config.IsValid)
                {
                    adapter.validationSummary.ForEach(error => Console.WriteLine("Invalid: " + error));
                    return 1;
                }
                Console.WriteLine("Summary: " + adapter.BuildSummary(new ActivityContext { Configuration = config }).Text);

                HostWorkflow workflow = new HostWorkflow(web, itemId);
                foreach (IGrouping<string, string> variable in arguments.Where(argument => argument.Key.StartsWith("var.")))
                {
                    // Substring(4) strips "var.", so "var.Count=3" sets variable Count to "3".
                    // Only the first value of a repeated name is used.
                    workflow.Values[variable.Key.Substring(4)] = variable.First();
                }
                adapter.AddActivityToWorkflow(new PublishContext(config, workflow));
                workflow.Run();

                // The cast relies on the adapter having added its activity as the workflow's first
                // child.
                VTListItemGetAttachmentActionActivity activity = (VTListItemGetAttachmentActionActivity)workflow.Activities[0];
                // A fault is reported before the activity's captured error is checked, and each
                // case returns 1.
                if (workflow.Fault != null)
                {
                    workflow.History.ForEach(entry => Console.WriteLine("History: " + entry));
                    Console.WriteLine("Fault: " + workflow.Fault.Message);
                    return 1;
                }
                if (activity.ErrorOccurredOutput)
                {
                    Console.WriteLine("Error captured: " + activity.ErrorMessageOutput);
                    return 1;
                }
                // Single throws unless the config has exactly one variable parameter, whose
                // variable name labels the output.
                Console.WriteLine("{0} = {1}", config.Parameters.Single(parameter => parameter.Variable != null).Variable.Name, activity.OutputItem);
                return 0;
            }
            finally
            {
                receiver.FeatureDeactivating(feature);
                // The count shows whether deactivation removed the actions that activation
                // registered.
                Console.WriteLine("Deactivated; actions left in the toolbox: " + ActivityReferenceCollection.Activities.Count);
            }
        }
    }
}
