/*
 * Registers a custom Nintex Workflow action when the feature is activated on a web service, and
 * removes it when the feature is deactivated. On activation the receiver reads the action's NWA
 * definition file and adds or updates the matching entry in ActivityReferenceCollection. It then
 * adds an authorizedType web.config entry for the activity's namespace to every web application,
 * applies those changes and records an activation reference for the activity. On deactivation it
 * rereads the NWA, may drop the action from the collection, and removes the web.config entry
 * tagged with OWNER_TOKEN. Both callbacks first fill lEPActions through BuildEPActionList and then
 * loop over it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Xml;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using System.Reflection;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WorkflowActions;
using Microsoft.SharePoint;
using Nintex.Workflow;
using Nintex.Workflow.ServerControls;

namespace VTGetListItemAttachmentAction.Features.VTGetListItemAttachmentAction_Feature
{
    [Guid("f636b4e8-2995-4a76-be43-86202b5a9adc")]
    public class VTGetListItemAttachmentAction_FeatureEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Tags each web.config modification this receiver creates, and is the only filter
        /// deactivation uses to choose which of a web application's modifications it examines for
        /// removal.
        /// </summary>
        public const string OWNER_TOKEN = "VTGetListItemAttachmentAction";
        /// <summary>
        /// Holds the actions to register; BuildEPActionList fills it on first use, and both feature
        /// callbacks walk it.
        /// </summary>
        private List<VTActionInfo> lEPActions = new List<VTActionInfo>();
        private const string pathToNWA = "VTListItemGetAttachmentAction.nwa";
        private const string adapterType = "VTGetListItemAttachmentAction.Adapters.VTListItemGetAttachmentActionAdapter";
        private const string adapterAssembly = "VTGetListItemAttachmentAction, Version=1.0.0.0, Culture=neutral, PublicKeyToken=3d2b306284bf6cc6";
        /// <summary>
        /// Adds the single configured action only while the list is empty, so calling it from both
        /// callbacks on the same instance never adds a second entry. The properties argument is not
        /// read.
        /// </summary>
        private void BuildEPActionList(SPFeatureReceiverProperties properties)
        {
            if (lEPActions.Count == 0)
            {
                lEPActions.Add(new VTActionInfo(pathToNWA, adapterType, adapterAssembly));
            }
        }

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // The cast assumes the feature's parent is an SPWebService, which supplies the web
            // applications to change and applies their web.config modifications.
            SPWebService parentService = (SPWebService)properties.Feature.Parent;

            BuildEPActionList(properties);

            foreach (VTActionInfo epa in lEPActions)
            {
                /* Load the NWA - start */
                XmlDocument xdNWAAction = new XmlDocument();
                // A null resolver stops the loader from fetching any external DTDs or entities
                // that the NWA file references.
                xdNWAAction.XmlResolver = null;

                // Maps the feature's install folder to the Layouts custom-action folder by text
                // replacement, turning backslashes into the platform separator before matching.
                // The replacement ends with a separator so epa.NWA can be appended directly. If
                // RootDirectory lacks that segment, it is left unchanged.
                string filePath = properties.Definition.RootDirectory.Replace("Features\\VTGetListItemAttachmentAction".Replace('\\', Path.DirectorySeparatorChar), "Layouts\\NintexWorkflow\\CustomActions\\VTGetListITemAttachmentAction\\".Replace('\\', Path.DirectorySeparatorChar));

                // FileMode.Open throws if the NWA file is missing at that path, which ends
                // activation before anything is registered.
                using (Stream file = System.IO.File.Open(filePath + epa.NWA, FileMode.Open))
                {
                    xdNWAAction.Load(file);
                }


                ActivityReference nwaActivity = ActivityReference.ReadFromNWA(xdNWAAction);


                // Existing registrations are matched by adapter type and assembly, so reactivating
                // updates the entry in place under its existing ActivityId instead of adding a
                // second one.
                ActivityReference nwaActivityFromCollection = ActivityReferenceCollection.FindByAdapter(nwaActivity.AdapterType, nwaActivity.AdapterAssembly);
                                                                                     
                if (nwaActivityFromCollection != null)
                {
                    ActivityReferenceCollection.UpdateActivity(
                        nwaActivityFromCollection.ActivityId,
                        nwaActivity.Name,
                        nwaActivity.Description,
                        nwaActivity.Category,
                        nwaActivity.ActivityAssembly,
                        nwaActivity.ActivityType,
                        nwaActivity.AdapterAssembly,
                        nwaActivity.AdapterType,
                        nwaActivity.HandlerUrl,
                        nwaActivity.ConfigPage,
                        nwaActivity.RenderBehaviour,
                        nwaActivity.Icon,
                        nwaActivity.ToolboxIcon,
                        nwaActivity.WarningIcon,
                        nwaActivity.QuickAccess,
                        nwaActivity.ListTypeFilter);                   
                }
                else
                {
                    ActivityReferenceCollection.AddActivity(
                        nwaActivity.Name,
                        nwaActivity.Description,
                        nwaActivity.Category,
                        nwaActivity.ActivityAssembly,
                        nwaActivity.ActivityType,
                        nwaActivity.AdapterAssembly,
                        nwaActivity.AdapterType,
                        nwaActivity.HandlerUrl,
                        nwaActivity.ConfigPage,
                        nwaActivity.RenderBehaviour,
                        nwaActivity.Icon,
                        nwaActivity.ToolboxIcon,
                        nwaActivity.WarningIcon,
                        nwaActivity.QuickAccess,
                        nwaActivity.ListTypeFilter);

                    // Looks the entry up again after adding it, so its ActivityId is available to
                    // the activation reference at the end of the loop.
                    nwaActivityFromCollection = ActivityReferenceCollection.FindByAdapter(nwaActivity.AdapterType, nwaActivity.AdapterAssembly);

                }
                

                // Get the activity's namespace
                string authorizedTypeNamespace = Regex.Replace(nwaActivity.ActivityType, ".[a-zA-Z0-9]+$", "");

                foreach (SPWebApplication targetWebApp in parentService.WebApplications)
                {
                    // The namespace is derived by example as follows: ActivityType "A.B.Act" gives
                    // "A.B", because the pattern strips the final run of letters and digits
                    // together with the one character before it. The entry's TypeName='*'
                    // authorizes every type in that namespace from the activity assembly.
                    SPWebConfigModification addItem = GetAuthorizedTypeConfigNode(nwaActivity.ActivityAssembly, authorizedTypeNamespace);

                    targetWebApp.WebConfigModifications.Add(addItem);
                    // Update persists the new modification on the web application; the web.config
                    // files change only when ApplyWebConfigModifications runs after this loop.
                    targetWebApp.Update();
                }

                parentService.ApplyWebConfigModifications();                   

                // Uses the ActivityId from the collection rather than the NWA, so the reference
                // points at the entry just updated or added.
                ActivityActivationReference eActRef = new ActivityActivationReference(nwaActivityFromCollection.ActivityId, Guid.Empty, Guid.Empty);
                eActRef.AddOrUpdateActivationReference();
            }
        }

        /// <summary>
        /// Reverses activation, but reads the NWA from the feature definition's own files through
        /// GetFile rather than from the Layouts folder. Nothing is changed if the action is not
        /// registered.
        /// </summary>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            BuildEPActionList(properties);

            SPWebService parentService = (SPWebService)properties.Feature.Parent;
            
            foreach (VTActionInfo epa in this.lEPActions)
            {
                /* Load the NWA - start */
                XmlDocument xdNWAAction = new XmlDocument();
                xdNWAAction.XmlResolver = null;
                using (Stream file = properties.Definition.GetFile(epa.NWA))
                {
                    xdNWAAction.Load(file);
                }

                ActivityReference nwaActivity = ActivityReference.ReadFromNWA(xdNWAAction);
                ActivityReference nwaActivityFromCollection = ActivityReferenceCollection.FindByAdapter(nwaActivity.AdapterType, nwaActivity.AdapterAssembly);

                if (nwaActivityFromCollection != null)
                {
                    // Get the activity's type name
                    string authorizedTypeName = Regex.Replace(nwaActivity.ActivityType, "^.[a-zA-Z0-9.]+\\.", "");
                    // Get the activity's namespace
                    string authorizedTypeNamespace = Regex.Replace(nwaActivity.ActivityType, ".[a-zA-Z0-9]+$", "");

                    foreach (SPWebApplication targetWebApp in parentService.WebApplications)
                    {
                        // RemoveAction runs at most once, ended by the break, and only when some
                        // web application is found for which no other web application has this
                        // feature in its Features collection.
                        if (!IsFeatureActivatedInAnyWebApp(targetWebApp, properties.Definition.Id))
                        {
                            Nintex.Workflow.ActivityReferenceCollection.RemoveAction(nwaActivityFromCollection.ActivityId);
                            break;
                        }
                    }

                    foreach (SPWebApplication targetWebApp in parentService.WebApplications)
                    {
                        Collection<SPWebConfigModification> modifications = targetWebApp.WebConfigModifications;
                        foreach (SPWebConfigModification wbcModification in modifications)
                        {
                            if (wbcModification.Owner == OWNER_TOKEN)
                            {
                                // The type name is derived by example as follows: "A.B.Act" gives
                                // "Act", since the greedy pattern deletes everything up to the
                                // last dot. Entries written by activation carry TypeName='*',
                                // which IsAuthorizedTypeMatch also accepts.
                                if (IsAuthorizedTypeMatch(wbcModification.Value, nwaActivityFromCollection.ActivityAssembly, authorizedTypeName, authorizedTypeNamespace))
                                {
                                    // Only the first matching entry per web application is
                                    // removed, and the break ends the enumeration right after the
                                    // removal, so the loop never continues over a collection it
                                    // has just changed.
                                    modifications.Remove(wbcModification);
                                    break;
                                }
                            }
                        }
                        // Update saves the removal, so that it is applied below.
                        targetWebApp.Update();
                    }

                    // Applies the modifications now stored on the service's web applications to
                    // their web.config files, which drops the removed entries.
                    parentService.ApplyWebConfigModifications();
                }
            }
        }

        /// <summary>
        /// Parses one stored modification Value and reports whether it is an authorizedType element
        /// for the given assembly and namespace whose TypeName is either the activity's type name
        /// or "*". The caller passes the registered entry's assembly, not the one from the NWA.
        /// </summary>
        private bool IsAuthorizedTypeMatch(string modification, string activityAssembly, string activityType, string activityNamespace)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(modification);
            // typeName stays null for any other element, and the condition below fails on the
            // element name first, so values that are not authorizedType elements return false.
            string typeName = doc.FirstChild.Name == "authorizedType" ? doc.SelectSingleNode("//@TypeName").Value : null;
            if (doc.FirstChild.Name == "authorizedType" && (typeName == activityType || typeName == "*") && doc.SelectSingleNode("//@Namespace").Value == activityNamespace && doc.SelectSingleNode("//@Assembly").Value == activityAssembly)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true as soon as any content web application other than thisWebApplication lists
        /// the feature id in its Features collection. It returns false when no other web
        /// application does, including when there is only one.
        /// </summary>
        private bool IsFeatureActivatedInAnyWebApp(SPWebApplication thisWebApplication, Guid thisFeatureId)
        {
            SPWebService contentService = SPWebService.ContentService;

            if (contentService == null)
            {
                throw new ApplicationException("Cannot access ContentService");
            }

            SPWebApplicationCollection webApps = contentService.WebApplications;

            foreach (SPWebApplication webApp in webApps)
            {
                if (webApp != thisWebApplication)
                {
                    if (webApp.Features[thisFeatureId] != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds an EnsureChildNode modification under the workflow compiler's authorizedTypes
        /// section. Name is the XPath used to find an existing node with the same four attributes,
        /// and Value is the element inserted when none matches.
        /// </summary>
        private SPWebConfigModification GetAuthorizedTypeConfigNode(string assembly, string assemblyNamespace)
        {
            SPWebConfigModification wbcConfigModification = null;
            try
            {
                wbcConfigModification = new SPWebConfigModification();

                wbcConfigModification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
                wbcConfigModification.Name = String.Format("authorizedType[@Assembly='{0}'][@Namespace='{1}'][@TypeName='*'][@Authorized='True']", assembly, assemblyNamespace);
                wbcConfigModification.Path = "configuration/System.Workflow.ComponentModel.WorkflowCompiler/authorizedTypes";
                // Deactivation filters modifications on this owner, and IsAuthorizedTypeMatch
                // parses the Value set below back to compare its attributes.
                wbcConfigModification.Owner = OWNER_TOKEN;
                wbcConfigModification.Sequence = 0;
                wbcConfigModification.Value = String.Format("<authorizedType Assembly='{0}' Namespace='{1}' TypeName='*' Authorized='True' />", assembly, assemblyNamespace);
            }
            catch (Exception)
            {
            }

            return wbcConfigModification;

        }
    }
}
