/*
 * Exercises the action end to end. xUnit builds a fresh instance for each test, so before every
 * test body the constructor writes two small files into a new temporary folder, attaches them to a
 * new web and activates the feature. Config fills a designer config and checks that it validates.
 * Publish turns that config into a HostWorkflow whose first activity is the published action, and
 * Run then executes it. Tests read the outcome from the workflow's Values, Fault and History. The
 * registered actions are read through static members, so they are state shared across tests.
 */
namespace Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Workflow.Runtime;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Nintex.Workflow;
    using Nintex.Workflow.Activities.Adapters;
    using VTGetListItemAttachmentAction.Activities;
    using VTGetListItemAttachmentAction.Adapters;
    using VTGetListItemAttachmentAction.Features.VTGetListItemAttachmentAction_Feature;
    using Xunit;

    /// <summary>
    /// The jobs as the example joins them: a farm whose feature is activated, a web with two
    /// attachments of item 7 of the list My-List (kept in the folder mylist), the designer's calls
    /// to the adapter, and a workflow that runs the published activity.
    /// </summary>
    public class ActionTests
    {
        private const string WebUrl = "http://portal/sites/team";
        /// <summary>
        /// The farm's feature properties, handed to the receiver for both activation and
        /// deactivation.
        /// </summary>
        private readonly SPFeatureReceiverProperties feature = SPWebService.CreateFarm(2, "VTGetListItemAttachmentAction");
        private readonly VTGetListItemAttachmentAction_FeatureEventReceiver receiver = new VTGetListItemAttachmentAction_FeatureEventReceiver();
        private readonly VTListItemGetAttachmentActionAdapter adapter = new VTListItemGetAttachmentActionAdapter();
        private readonly SPWeb web = new SPWeb(WebUrl);

        public ActionTests()
        {
            // A GUID-named folder per test instance keeps one test's attachment files apart from
            // another's.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.WriteAllText(Path.Combine(folder, "a.txt"), "first");
            File.WriteAllText(Path.Combine(folder, "b c.txt"), "second");
            // Both files become attachments of item 7 of My-List, stored under the folder mylist;
            // the item id matches the 7 that Publish gives HostWorkflow.
            web.AddAttachment("My-List", "mylist", 7, Path.Combine(folder, "a.txt"));
            web.AddAttachment("My-List", "mylist", 7, Path.Combine(folder, "b c.txt"));
            // A second list holding only "b c.txt" lets the first Run test show that the list
            // name, not just the URL, picks the attachment.
            web.AddAttachment("Team Files", "TeamFiles", 7, Path.Combine(folder, "b c.txt"));
            receiver.FeatureActivated(feature);
        }

        [Fact]
        public void ActivationRegistersTheActionAndItsAuthorizedType()
        {
            // Single also asserts that activation registered exactly one action.
            ActivityReference action = ActivityReferenceCollection.Activities.Single();
            Assert.Equal("Get List Item Attachment", action.Name);
            Assert.Equal(typeof(VTListItemGetAttachmentActionActivity).FullName, action.ActivityType);
            Assert.Equal(typeof(VTListItemGetAttachmentActionAdapter).FullName, action.AdapterType);
            Assert.All(SPWebService.ContentService.WebApplications, webApplication => Assert.NotNull(webApplication.WebConfig.SelectSingleNode("//authorizedTypes/authorizedType[@Namespace='VTGetListItemAttachmentAction.Activities']")));
            // No assertion follows: the test fails only if this call throws for the activated
            // feature.
            ActivityActivationReference.IsAllowed(new VTListItemGetAttachmentActionActivity(), web);
        }

        [Fact]
        public void ReactivationUpdatesTheRegisteredAction()
        {
            int activityId = ActivityReferenceCollection.Activities.Single().ActivityId;
            // Activating again must keep one registration with the same id rather than add a
            // second one.
            receiver.FeatureActivated(feature);

            Assert.Equal(activityId, ActivityReferenceCollection.Activities.Single().ActivityId);
        }

        [Fact]
        public void DeactivationRemovesTheActionAndItsAuthorizedType()
        {
            receiver.FeatureDeactivating(feature);

            Assert.Empty(ActivityReferenceCollection.Activities);
            // After deactivation no web application may keep pending web.config modifications, and
            // no authorizedType element may remain.
            Assert.All(SPWebService.ContentService.WebApplications, webApplication => Assert.Empty(webApplication.WebConfigModifications));
            Assert.All(SPWebService.ContentService.WebApplications, webApplication => Assert.Null(webApplication.WebConfig.SelectSingleNode("//authorizedType")));
        }

        [Fact]
        public void DeactivationKeepsTheActionWhileOtherWebApplicationsHaveTheFeature()
        {
            // Marks the feature as present on every web application, so the deactivation that
            // follows must leave the action registered.
            SPWebService.ContentService.WebApplications.ForEach(webApplication => webApplication.Features.Add(feature.Feature));
            receiver.FeatureDeactivating(feature);

            Assert.Single(ActivityReferenceCollection.Activities);
        }

        [Fact]
        public void DefaultConfigHasTheFourParametersAndIsNotValid()
        {
            NWActionConfig config = adapter.GetDefaultConfig(new GetDefaultConfigContext());

            // Parameter order matters: the rest of the file addresses parameters by index, with 0
            // as list name, 1 as URL, 2 as item id and 3 as output.
            Assert.Equal(new[] { "ListName", "AttachmentURL", "ItemID", "Output" }, config.Parameters.Select(parameter => parameter.Name));
            Assert.NotNull(config.Parameters[3].Variable);
            Assert.NotNull(config.ErrorHandling);
            Assert.Equal("Get List Item Attachment", config.TLabel);
            // A default config has empty fields, so it must not validate yet.
            Assert.False(config.IsValid);
        }

        [Fact]
        public void ValidationListsEveryEmptyField()
        {
            Assert.False(adapter.ValidateConfig(new ActivityContext { Configuration = adapter.GetDefaultConfig(new GetDefaultConfigContext()) }));
            // Each summary entry starts with a field label before a colon. The expected labels
            // follow the dialog's wording, with Output Item last.
            Assert.Equal(new[] { "List Name", "Attachment URL", "Item ID", "Output Item" }, adapter.validationSummary.Select(error => error.Split(':')[0]));
        }

        [Fact]
        public void ReopeningAPublishedActionGivesItsValuesBack()
        {
            HostWorkflow workflow = Publish(Config("My-List", "7", "a.txt", true));

            // GetConfig reads the values back from the activity that publishing placed in the
            // workflow.
            NWActionConfig config = adapter.GetConfig(new RetrieveConfigContext { Activity = workflow.Activities[0] });

            // The URL is the one Config builds: the web URL, then /Lists/mylist/Attachments/7/,
            // then the file name.
            Assert.Equal(new[] { "My-List", WebUrl + "/Lists/mylist/Attachments/7/a.txt", "7" }, config.Parameters.Take(3).Select(parameter => parameter.PrimitiveValue.Value));
            Assert.Equal("Result", config.Parameters[3].Variable.Name);
            Assert.True(config.ErrorHandling.CaptureErrors);
        }

        [Fact]
        public void PublishingSetsTheValuesBindingsLabelAndErrorHandling()
        {
            HostWorkflow workflow = Publish(Config("My-List", "7", "a.txt", true));
            VTListItemGetAttachmentActionActivity activity = (VTListItemGetAttachmentActionActivity)workflow.Activities[0];

            Assert.Equal(new[] { "My-List", "7", WebUrl + "/Lists/mylist/Attachments/7/a.txt" }, new[] { activity.ListName, activity.ItemID, activity.AttachmentURL });
            // The output property is bound to path Result. Through the stub's SetValue, a write to
            // it lands in workflow.Values["Result"].
            Assert.Equal("Result", activity.GetBinding(VTListItemGetAttachmentActionActivity.OutputItemProperty).Path);
            // These three come from the __context, __item and __list values that the HostWorkflow
            // constructor stores.
            Assert.Same(web, activity.__Context.Web);
            Assert.Equal(7, activity.__ListItem.Id);
            Assert.Equal(workflow.Values["__list"], activity.__ListId);
            Assert.Equal("Get List Item Attachment", activity.Description);
            Assert.True(activity.CaptureErrors);
        }

        [Fact]
        public void SummariesNameTheAction()
        {
            NWActionConfig config = Config("My-List", "7", "a.txt", false);

            // The design-time and runtime summaries must give the same text.
            Assert.Equal("VELVALIA Get List Item Attachment", adapter.BuildSummary(new ActivityContext { Configuration = config }).Text);
            Assert.Equal("VELVALIA Get List Item Attachment", adapter.BuildRuntimeSummary(new ActivityRuntimeContext { Configuration = config }).Text);
        }

        [Fact]
        public void RunningPutsTheAttachmentIntoTheOutputVariableAsBase64()
        {
            HostWorkflow workflow = Run(Config("My-List", "7", "a.txt", false));

            Assert.Null(workflow.Fault);
            Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("first")), workflow.Values["Result"]);

            NWActionConfig config = Config("Team Files", "7", "a.txt", false);
            // Overwrites the mylist URL that Config set. The test expects "second", so the "Team
            // Files" list and the TeamFiles path must select that list's "b c.txt".
            config.Parameters[1].PrimitiveValue.Value = WebUrl + "/Lists/TeamFiles/Attachments/7/b%20c.txt";
            Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("second")), Run(config).Values["Result"]);
        }

        [Fact]
        public void RunningMatchesAnEncodedSpaceAndLeavesTheOutputWhenNothingMatches()
        {
            // The URL's %20 must match the stored name "b c.txt".
            Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("second")), Run(Config("My-List", "7", "b%20c.txt", false)).Values["Result"]);
            // "none.txt" matches nothing, so Result keeps the "unchanged" value that Publish
            // seeded.
            Assert.Equal("unchanged", Run(Config("My-List", "7", "none.txt", false)).Values["Result"]);
        }

        [Fact]
        public void RunningResolvesAWorkflowVariableInTheListName()
        {
            // The list name is a token that must be replaced by the workflow value ListTitle,
            // which Publish sets to My-List.
            HostWorkflow workflow = Run(Config("{WorkflowVariable:ListTitle}", "7", "a.txt", false));

            Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("first")), workflow.Values["Result"]);
        }

        [Fact]
        public void RunningIsRefusedBeforeAnyListIsTouchedWhenTheActionIsNotActivated()
        {
            HostWorkflow workflow = Publish(Config("No such list", "7", "a.txt", true));
            // Deactivating after publishing but before running means the check happens at run
            // time.
            receiver.FeatureDeactivating(feature);
            workflow.Run();

            Assert.IsType<InvalidOperationException>(workflow.Fault);
            // Errors are captured here, but Failed stays unset, so the refusal skips the capture
            // path that the next test uses.
            Assert.Null(workflow.Values["Failed"]);
        }

        [Fact]
        public void ACapturedErrorSetsTheErrorOutputsAndClosesTheStep()
        {
            // "No such list" fails the lookup. With capture on, the step closes normally: Fault
            // stays null and the error goes to Failed and Why.
            HostWorkflow workflow = Run(Config("No such list", "7", "a.txt", true));

            Assert.Null(workflow.Fault);
            Assert.Equal(true, workflow.Values["Failed"]);
            Assert.Contains("No such list", (string)workflow.Values["Why"]);
        }

        [Fact]
        public void AnUncapturedErrorIsWrittenToTheHistoryAndFaultsTheStep()
        {
            // Item 8 has no attachments. With capture off, the exception reaches the stub's Run
            // and becomes Fault, and exactly one history entry is logged.
            HostWorkflow workflow = Run(Config("My-List", "8", "a.txt", false));

            Assert.IsType<System.Collections.Generic.KeyNotFoundException>(workflow.Fault);
            Assert.Contains("Error performing database action", workflow.History.Single());
        }

        /// <summary>
        /// The designer's part: the default config filled as a user would fill the dialog, with the
        /// output in the variable Result and the error outputs in the variables Failed and Why.
        /// </summary>
        private NWActionConfig Config(string listName, string itemId, string fileName, bool captureErrors)
        {
            NWActionConfig config = adapter.GetDefaultConfig(new GetDefaultConfigContext());
            config.Parameters[0].PrimitiveValue.Value = listName;
            config.Parameters[1].PrimitiveValue.Value = WebUrl + "/Lists/mylist/Attachments/7/" + fileName;
            config.Parameters[2].PrimitiveValue.Value = itemId;
            config.Parameters[3].Variable.Name = "Result";
            config.ErrorHandling.CaptureErrors = captureErrors;
            config.ErrorHandling.ErrorOccurredVariable = "Failed";
            config.ErrorHandling.ErrorMessageVariable = "Why";
            // Asserting validity here means every test starts from a config that the adapter
            // accepts.
            Assert.True(adapter.ValidateConfig(new ActivityContext { Configuration = config }));
            return config;
        }

        private HostWorkflow Publish(NWActionConfig config)
        {
            // Item 7 matches the attachments the constructor added; the stub names this workflow
            // "Workflow".
            HostWorkflow workflow = new HostWorkflow(web, 7);
            workflow.Values["ListTitle"] = "My-List";
            // A sentinel value, so a run that writes nothing to Result can be told apart from one
            // that does.
            workflow.Values["Result"] = "unchanged";
            adapter.AddActivityToWorkflow(new PublishContext(config, workflow));
            return workflow;
        }

        private HostWorkflow Run(NWActionConfig config)
        {
            HostWorkflow workflow = Publish(config);
            workflow.Run();
            return workflow;
        }
    }
}
