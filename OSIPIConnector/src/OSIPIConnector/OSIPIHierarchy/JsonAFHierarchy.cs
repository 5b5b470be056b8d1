/*
 * Compares two snapshots of AF templates and elements and stores snapshots on disk.
 * HierarchyComparator walks a previous and a current collection at each level. It uses record
 * equality to skip unchanged items, then pairs changed items by UniqueID, or by Name for
 * attributes, producing Added, Modified and Deleted items that it bundles into a
 * HierarchyChangeSet. HierarchyFilesManager writes each hierarchy to a .json file under a root and
 * subdirectory. Before overwriting that file it moves the old contents to a Previous_ file, with
 * an older Previous_ kept as .backup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using OSIPIConnector.OSIPIHierarchy.JSON;
using OSIPIConnector.OSIPIHierarchy.JSON.Model;
using Change = OSIPIConnector.OSIPIHierarchy.JSON.Model.Change;

namespace OSIPIConnector.OSIPIHierarchy
{
    internal class HierarchyComparator
    {
        /// <summary>
        /// Each level is compared only when its target hierarchy is non-null; otherwise that side
        /// of the change set is null rather than an empty list.
        /// </summary>
        public Change.HierarchyChangeSet GetHierarchyChangeSet(AFElementTemplateHierarchyJson templateSource, AFElementTemplateHierarchyJson templateTarget, AFElementHierarchyJson elementSource, AFElementHierarchyJson elementTarget)
        {
            ICollection<Change.AFElementTemplateChangeItem> templateChangeItems = null;
            if (templateTarget != null)
            {
                templateChangeItems = GetChangedElementTemplateItems(templateTarget.Templates, templateSource.Templates);
            }
            ICollection<Change.AFElementChangeItem> elementChangeItems = null;
            if (elementTarget != null)
            {
                elementChangeItems = GetChangedElementItems(elementTarget.Elements, elementSource.Elements);
            }
            return new Change.HierarchyChangeSet(templateChangeItems, elementChangeItems);
        }

        /// <summary>
        /// With a null target this returns an empty list. Otherwise, each source element missing
        /// from target is paired with target elements that have the same UniqueID; each match
        /// yields Modified with the target record and its attribute diff, and no match yields
        /// Deleted. Target elements absent from source and not already paired become Added. For
        /// example, source {A(id1), B(id2)} and target {A'(id1, changed), C(id3)} give A' Modified,
        /// B Deleted, C Added.
        /// </summary>
        private ICollection<Change.AFElementChangeItem> GetChangedElementItems(ICollection<AFElementJson> source, ICollection<AFElementJson> target)
        {
            ICollection<Change.AFElementChangeItem> changeItems = new List<Change.AFElementChangeItem>();
            ICollection<AFElementJson> modifiedCache = new List<AFElementJson>();
            if (target != null)
            {
                foreach (AFElementJson pastElement in source)
                {
                    if (target.Contains(pastElement) == false)
                    {
                        string modification = "Deleted";
                        foreach (AFElementJson currentElement in target)
                        {
                            // Several target elements sharing one UniqueID each produce their own
                            // Modified item.
                            if (currentElement.UniqueID == pastElement.UniqueID)
                            {
                                modification = "Modified";
                                ICollection<Change.AFAttributeChangeItem> attributeChangeItems = GetChangedAttributesItems(pastElement.Attributes, currentElement.Attributes);
                                // Remembering the paired record keeps the final loop from also
                                // reporting it as Added, since it matches no source item.
                                modifiedCache.Add(currentElement);
                                changeItems.Add(new Change.AFElementChangeItem(currentElement, modification, attributeChangeItems));
                            }
                        }
                        if (modification == "Deleted")
                        {
                            // Deleted items carry the previous record and no attribute changes.
                            changeItems.Add(new Change.AFElementChangeItem(pastElement, modification, new List<Change.AFAttributeChangeItem>()));
                        }
                    }
                }
                foreach (AFElementJson currentElement in target)
                {
                    if (source.Contains(currentElement) == false && modifiedCache.Contains(currentElement) == false)
                    {
                        ICollection<Change.AFAttributeChangeItem> attributeChangeItems = Change.AFAttributeChangeItem.ParseAFAttributeJsonCollection(currentElement.Attributes, "Added");
                        changeItems.Add(new Change.AFElementChangeItem(currentElement, "Added", attributeChangeItems));
                    }
                }
            }
            return changeItems;
        }

        /// <summary>
        /// Same three passes as for elements, applied to templates paired by UniqueID, with the
        /// same empty result for a null target.
        /// </summary>
        public ICollection<Change.AFElementTemplateChangeItem> GetChangedElementTemplateItems(ICollection<AFElementTemplateJson> source, ICollection<AFElementTemplateJson> target)
        {
            ICollection<Change.AFElementTemplateChangeItem> changeItems = new List<Change.AFElementTemplateChangeItem>();
            ICollection<AFElementTemplateJson> modifiedCache = new List<AFElementTemplateJson>();
            if (target != null)
            {
                foreach (AFElementTemplateJson pastTemplate in source)
                {
                    if (target.Contains(pastTemplate) == false)
                    {
                        string modification = "Deleted";
                        foreach (AFElementTemplateJson currentTemplate in target)
                        {
                            if (currentTemplate.UniqueID == pastTemplate.UniqueID)
                            {
                                modification = "Modified";
                                ICollection<Change.AFAttributeChangeItem> attributeChangeItems = GetChangedAttributesItems(pastTemplate.Attributes, currentTemplate.Attributes);
                                modifiedCache.Add(currentTemplate);
                                changeItems.Add(new Change.AFElementTemplateChangeItem(currentTemplate, modification, attributeChangeItems));
                            }
                        }
                        if (modification == "Deleted")
                        {
                            changeItems.Add(new Change.AFElementTemplateChangeItem(pastTemplate, modification, new List<Change.AFAttributeChangeItem>()));
                        }
                    }
                }
                foreach (AFElementTemplateJson currentTemplate in target)
                {
                    if (source.Contains(currentTemplate) == false && modifiedCache.Contains(currentTemplate) == false)
                    {
                        ICollection<Change.AFAttributeChangeItem> attributeChangeItems = Change.AFAttributeChangeItem.ParseAFAttributeJsonCollection(currentTemplate.Attributes, "Added");
                        changeItems.Add(new Change.AFElementTemplateChangeItem(currentTemplate, "Added", attributeChangeItems));
                    }
                }
            }
            return changeItems;
        }

        /// <summary>
        /// Attributes are paired by Name rather than by an ID, so a renamed attribute shows as one
        /// Deleted and one Added item. There is no null check here, so a null source or target
        /// throws.
        /// </summary>
        public ICollection<Change.AFAttributeChangeItem> GetChangedAttributesItems(ICollection<AFAttributeJson> source, ICollection<AFAttributeJson> target)
        {
            ICollection<Change.AFAttributeChangeItem> changeItems = new List<Change.AFAttributeChangeItem>();
            ICollection<AFAttributeJson> modifiedCache = new List<AFAttributeJson>();
            foreach (AFAttributeJson pastAttribute in source)
            {
                if (target.Contains(pastAttribute) == false)
                {
                    string modification = "Deleted";
                    foreach (AFAttributeJson currentAttribute in target)
                    {
                        if (currentAttribute.Name == pastAttribute.Name)
                        {
                            modification = "Modified";
                            modifiedCache.Add(currentAttribute);
                            // Modified items carry the current attribute, not the previous one.
                            changeItems.Add(new Change.AFAttributeChangeItem(currentAttribute, modification));
                        }
                    }
                    if (modification == "Deleted")
                    {
                        changeItems.Add(new Change.AFAttributeChangeItem(pastAttribute, modification));
                    }
                }
            }
            foreach (AFAttributeJson currentAttribute in target)
            {
                // An attribute is Added only if it matches no source attribute exactly and was not
                // already paired by name above.
                if (source.Contains(currentAttribute) == false && modifiedCache.Contains(currentAttribute) == false)
                {
                    changeItems.Add(new Change.AFAttributeChangeItem(currentAttribute, "Added"));
                }
            }
            return changeItems;
        }
    }

    internal class HierarchyFilesManager
    {
        /// <summary>
        /// Must be set before SubDirectory, because that setter combines its value with this path.
        /// </summary>
        public string RootDirectoryPath { get; set; }
        private string subDirectory;

        public string SubDirectory
        {
            get { return subDirectory; }
            // Assigning a subdirectory creates it under the root if it is missing; a null root or
            // value throws from Path.Combine.
            set
            {
                string newDirectory = Path.Combine(RootDirectoryPath, value);
                if (!Directory.Exists(newDirectory))
                {
                    Directory.CreateDirectory(newDirectory);
                }
                subDirectory = value;
            }
        }

        private const string PREVIOUS_FILE_PREFIX = "Previous_";
        private const string BACKUP_FILE_EXTENSION = ".backup";
        private const string FILE_EXTENSION = ".json";


        public HierarchyFilesManager(string rootDirectoryPath) : this(rootDirectoryPath, "") {}

        /// <summary>
        /// RootDirectoryPath is assigned before SubDirectory because the SubDirectory setter reads
        /// it.
        /// </summary>
        public HierarchyFilesManager(string rootDirectoryPath, string subDirectory)
        {
            string fullPath = Path.Combine(rootDirectoryPath, subDirectory);
            if (!Directory.Exists(fullPath))
            {
                Directory.CreateDirectory(fullPath);
            }
            RootDirectoryPath = rootDirectoryPath;
            SubDirectory = subDirectory;
        }

        /// <summary>
        /// Built from the hierarchy's GetFilename, for example Previous_AFElementHierarchy.json, so
        /// it matches the file CreateHierarchyFile rotates only when that method was given the same
        /// name.
        /// </summary>
        public string GetPreviousHierarchyFilePath(JsonHierarchy hierarchy)
        {
            return Path.Combine(RootDirectoryPath, SubDirectory, PREVIOUS_FILE_PREFIX + hierarchy.GetFilename() + FILE_EXTENSION);
        }

        /// <summary>
        /// Rotates before writing. With no existing file it just writes. With an existing file but
        /// no Previous_ file, it copies the file to Previous_. With both, the current file replaces
        /// Previous_ and the old Previous_ is kept as Previous_&lt;name&gt;.backup. The new
        /// snapshot then goes to &lt;name&gt;.json and that path is returned.
        /// </summary>
        public string CreateHierarchyFile(JsonHierarchy hierarchy, string filename)
        {
            string hierarchyFilePath = Path.Combine(RootDirectoryPath, SubDirectory, filename + FILE_EXTENSION);
            if (File.Exists(hierarchyFilePath))
            {
                string previousHierarchyFilePath = Path.Combine(RootDirectoryPath, SubDirectory, PREVIOUS_FILE_PREFIX + filename + FILE_EXTENSION);
                if (File.Exists(previousHierarchyFilePath))
                {
                    string previousHierarchyBackupFilePath = Path.Combine(RootDirectoryPath, SubDirectory, PREVIOUS_FILE_PREFIX + filename + BACKUP_FILE_EXTENSION);
                    // File.Replace moves the current file onto Previous_ and removes it from its
                    // old path, so ToJsonFile then creates it fresh.
                    File.Replace(hierarchyFilePath, previousHierarchyFilePath, previousHierarchyBackupFilePath);
                }
                else
                {
                    // File.Copy leaves the current file in place; ToJsonFile then overwrites it
                    // through FileMode.Create.
                    File.Copy(hierarchyFilePath, previousHierarchyFilePath);
                }
            }
            hierarchy.ToJsonFile(hierarchyFilePath);
            return hierarchyFilePath;
        }
    }
}
