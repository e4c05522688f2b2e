// Stand-in for the SharePoint server object model, a Windows server product that no package serves:
// the members that the project's code calls, and the host's part that fills a web from the user's input.
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;

    public enum SPFieldType
    {
        Text
    }

    /// <summary>
    /// A site with its lists and its folders; the host's part fills them with AddAttachment.
    /// </summary>
    public class SPWeb
    {
        public SPWeb(string url)
        {
            Url = url;
        }

        public Guid ID { get; } = Guid.NewGuid();

        public string Url { get; }

        public SPListCollection Lists { get; } = new SPListCollection();

        public SPFolderCollection Folders { get; } = new SPFolderCollection(string.Empty);

        /// <summary>
        /// The host's part: adds the item to the list titled listTitle, made with its folder
        /// Lists/folderName when missing, and the file on disk as one of the item's attachments.
        /// </summary>
        public void AddAttachment(string listTitle, string folderName, int itemId, string filePath)
        {
            if (!Lists.Contains(listTitle))
            {
                Lists.Add(new SPList(listTitle) { RootFolder = Folders.Ensure("Lists").SubFolders.Ensure(folderName) });
            }
            if (!Lists[listTitle].Items.Contains(itemId))
            {
                Lists[listTitle].Items.Add(new SPListItem(itemId));
            }
            SPFolder folder = Lists[listTitle].RootFolder.SubFolders.Ensure("Attachments").SubFolders.Ensure(itemId.ToString());
            folder.Files.Add(new SPFile(folder.Url + "/" + Path.GetFileName(filePath), filePath));
        }
    }

    public class SPList
    {
        public SPList(string title)
        {
            Title = title;
        }

        public string Title { get; }

        public SPFolder RootFolder { get; internal set; }

        public SPListItemCollection Items { get; } = new SPListItemCollection();
    }

    /// <summary>
    /// Lists by title, ignoring case; the indexer throws for a title that no list has.
    /// </summary>
    public class SPListCollection : KeyedCollection<string, SPList>
    {
        public SPListCollection() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        protected override string GetKeyForItem(SPList list) => list.Title;
    }

    public class SPListItem
    {
        public SPListItem(int id)
        {
            ID = id;
        }

        public int ID { get; }
    }

    public class SPListItemCollection : KeyedCollection<int, SPListItem>
    {
        /// <summary>
        /// Throws when the list has no item with that ID.
        /// </summary>
        public SPListItem GetItemById(int id) => this[id];

        protected override int GetKeyForItem(SPListItem item) => item.ID;
    }

    public class SPFolder
    {
        public SPFolder(string url)
        {
            Url = url;
            SubFolders = new SPFolderCollection(url + "/");
        }

        /// <summary>
        /// The folder's URL relative to its web.
        /// </summary>
        public string Url { get; }

        public string Name => Path.GetFileName(Url);

        public SPFolderCollection SubFolders { get; }

        public List<SPFile> Files { get; } = new List<SPFile>();
    }

    /// <summary>
    /// Folders by name, ignoring case; the indexer throws for a name that no folder has.
    /// </summary>
    public class SPFolderCollection : KeyedCollection<string, SPFolder>
    {
        private readonly string urlPrefix;

        public SPFolderCollection(string urlPrefix) : base(StringComparer.OrdinalIgnoreCase)
        {
            this.urlPrefix = urlPrefix;
        }

        /// <summary>
        /// The host's part: the folder of that name, made when missing.
        /// </summary>
        public SPFolder Ensure(string name)
        {
            if (!Contains(name))
            {
                Add(new SPFolder(urlPrefix + name));
            }
            return this[name];
        }

        protected override string GetKeyForItem(SPFolder folder) => folder.Name;
    }

    /// <summary>
    /// A file whose content is read from a file on disk.
    /// </summary>
    public class SPFile
    {
        private readonly string filePath;

        public SPFile(string url, string filePath)
        {
            Url = url;
            this.filePath = filePath;
        }

        /// <summary>
        /// The file's URL relative to its web.
        /// </summary>
        public string Url { get; }

        public byte[] OpenBinary() => File.ReadAllBytes(filePath);
    }

    public abstract class SPFeatureReceiver
    {
        public abstract void FeatureActivated(SPFeatureReceiverProperties properties);

        public abstract void FeatureDeactivating(SPFeatureReceiverProperties properties);
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; set; }

        public SPFeatureDefinition Definition { get; set; }
    }

    public class SPFeature
    {
        /// <summary>
        /// The web service for a farm-scoped feature.
        /// </summary>
        public object Parent { get; set; }

        public SPFeatureDefinition Definition { get; set; }
    }

    public class SPFeatureDefinition
    {
        public Guid Id { get; set; }

        /// <summary>
        /// The feature's folder under the deployment's TEMPLATE/Features.
        /// </summary>
        public string RootDirectory { get; set; }

        public Stream GetFile(string name) => File.OpenRead(Path.Combine(RootDirectory, name));
    }

    /// <summary>
    /// The features activated on a web application; the Guid indexer gives null for one that is not.
    /// </summary>
    public class SPFeatureCollection : List<SPFeature>
    {
        public SPFeature this[Guid featureId] => Find(feature => feature.Definition.Id == featureId);
    }
}

namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Xml;

    public class SPWebService
    {
        /// <summary>
        /// The farm's web service; the host's part sets it when it builds the farm.
        /// </summary>
        public static SPWebService ContentService { get; set; }

        public SPWebApplicationCollection WebApplications { get; } = new SPWebApplicationCollection();

        /// <summary>
        /// Writes each web application's saved modifications into a new copy of its web.config.
        /// </summary>
        public void ApplyWebConfigModifications()
        {
            foreach (SPWebApplication webApplication in WebApplications)
            {
                XmlDocument webConfig = new XmlDocument();
                webConfig.LoadXml("<configuration />");
                foreach (SPWebConfigModification modification in webApplication.SavedWebConfigModifications)
                {
                    XmlNode parent = webConfig;
                    foreach (string name in modification.Path.Split('/'))
                    {
                        parent = parent.SelectSingleNode(name) ?? parent.AppendChild(webConfig.CreateElement(name));
                    }
                    if (parent.SelectSingleNode(modification.Name) == null)
                    {
                        XmlDocumentFragment node = webConfig.CreateDocumentFragment();
                        node.InnerXml = modification.Value;
                        parent.AppendChild(node);
                    }
                }
                webApplication.WebConfig = webConfig;
            }
        }

        /// <summary>
        /// The host's part: a new farm of webApplicationCount web applications, with an empty toolbox,
        /// and the properties of its farm-scoped feature deployed from the build's TEMPLATE folder.
        /// </summary>
        public static SPFeatureReceiverProperties CreateFarm(int webApplicationCount, string featureFolder)
        {
            Nintex.Workflow.ActivityReferenceCollection.Clear();
            ContentService = new SPWebService();
            for (int index = 0; index < webApplicationCount; index++)
            {
                ContentService.WebApplications.Add(new SPWebApplication());
            }
            SPFeatureDefinition definition = new SPFeatureDefinition { Id = Guid.NewGuid(), RootDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEMPLATE", "Features", featureFolder) };
            return new SPFeatureReceiverProperties { Definition = definition, Feature = new SPFeature { Parent = ContentService, Definition = definition } };
        }
    }

    public class SPWebApplicationCollection : List<SPWebApplication>
    {
    }

    public class SPWebApplication
    {
        public Collection<SPWebConfigModification> WebConfigModifications { get; } = new Collection<SPWebConfigModification>();

        public SPFeatureCollection Features { get; } = new SPFeatureCollection();

        /// <summary>
        /// The web.config as the last ApplyWebConfigModifications wrote it.
        /// </summary>
        public XmlDocument WebConfig { get; internal set; }

        /// <summary>
        /// The modifications as the last Update saved them.
        /// </summary>
        internal List<SPWebConfigModification> SavedWebConfigModifications { get; private set; } = new List<SPWebConfigModification>();

        /// <summary>
        /// Saves the web application's modifications, for ApplyWebConfigModifications to write.
        /// </summary>
        public void Update()
        {
            SavedWebConfigModifications = new List<SPWebConfigModification>(WebConfigModifications);
        }
    }

    public class SPWebConfigModification
    {
        public enum SPWebConfigModificationType
        {
            EnsureChildNode
        }

        public SPWebConfigModificationType Type { get; set; }

        /// <summary>
        /// The XPath, under Path, of the node that Value adds.
        /// </summary>
        public string Name { get; set; }

        public string Path { get; set; }

        public string Owner { get; set; }

        public uint Sequence { get; set; }

        public string Value { get; set; }
    }
}

namespace Microsoft.SharePoint.Workflow
{
    public class SPItemKey
    {
        public int Id { get; set; }
    }

    public class SPWorkflowActivationProperties
    {
    }

    public enum SPWorkflowHistoryEventType
    {
        WorkflowError
    }
}

namespace Microsoft.SharePoint.WorkflowActions
{
    using System;
    using Microsoft.SharePoint.Workflow;

    public class WorkflowContext
    {
        public SPWeb Web { get; set; }
    }

    public interface ISharePointService
    {
        void LogToHistoryList(Guid workflowId, SPWorkflowHistoryEventType eventId, int userId, TimeSpan duration, string outcome, string description, string otherData);
    }
}
