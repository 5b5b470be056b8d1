/*
 * Defines fixed sets of typed constants: a catalog of entity kinds, each with a byte code and a
 * name, and a larger catalog of relationship kinds, each with an int code, a node category and an
 * optional container kind. Each catalog is a closed set of static readonly instances created
 * through private constructors, so callers compare them by reference and cannot create new ones.
 * Lookups go from a code to an instance through a linear scan of the matching values iterator, and
 * from a name to an entity kind through a string switch. Any miss returns the Unknown instance
 * instead of null or an exception. Adding a constant means adding it to the values iterator too,
 * and for entity kinds also to the switch, or the lookups will not find it.
 */
using System.Collections.Generic;
using System.Collections;

namespace com.quararex.relationships
{
    /// <summary>
    /// Acts only as a holder for two shared int codes and three nested types; it has no instance
    /// state of its own, and the nested catalogs read its static fields while they are being built.
    /// </summary>
    public class RelationshipTypes
    {
        /// <summary>
        /// Unknown node type.
        /// </summary>
        public static readonly int UNKNOWN_NODE_TYPE = -1;
        /// <summary>
        /// The unique ID of the QuararexNodeTypes.Server node.
        /// </summary>
        public static readonly int SERVER_NODE_TYPE = 0;

        /// <summary>
        /// Works like a Java-style enum: each instance pairs a byte code with a display name. The
        /// constructor is private, so the static fields below are the only instances, and == on
        /// references is enough to tell two kinds apart. Nothing changes _code or _name after
        /// construction, so the instances can be shared across threads once the type initializer
        /// has run.
        /// </summary>
        public class QuararexEntityTypes
        {
            /// <summary>
            /// Uses 255, the largest byte value, and is yielded first by values. It is the fallback
            /// result of both valueOf and fromCode, so a caller cannot tell an explicit "Unknown"
            /// or code 255 from a failed lookup.
            /// </summary>
            public static readonly QuararexEntityTypes Unknown = new QuararexEntityTypes(255, Constants.Unknown_Name);
            /// <summary>
            /// The codes form numbered bands with gaps, such as 10 to 15, 20 to 21, 30 to 36, 40,
            /// 50 to 54, 60 to 61, 70 and 80. They cannot serve as array indexes, and turning a
            /// code back into an instance must go through fromCode.
            /// </summary>
            public static readonly QuararexEntityTypes Things = new QuararexEntityTypes(10, Constants.Things_Name);
            public static readonly QuararexEntityTypes ThingShapes = new QuararexEntityTypes(11, Constants.ThingShapes_Name);
            public static readonly QuararexEntityTypes ThingTemplates = new QuararexEntityTypes(12, Constants.ThingTemplates_Name);
            public static readonly QuararexEntityTypes ThingPackages = new QuararexEntityTypes(13, Constants.ThingPackages_Name);
            public static readonly QuararexEntityTypes Networks = new QuararexEntityTypes(14, Constants.Networks_Name);
            public static readonly QuararexEntityTypes DataShapes = new QuararexEntityTypes(15, Constants.DataShapes_Name);
            /// <summary>
            /// ModelTags and DataTags sit at 20 and 21, the band after 10 to 15. Each literal
            /// passed here must fit in a byte; anything above 255 would be a compile-time error
            /// because the constructor parameter is byte.
            /// </summary>
            public static readonly QuararexEntityTypes ModelTags = new QuararexEntityTypes(20, Constants.ModelTags_Name);
            public static readonly QuararexEntityTypes DataTags = new QuararexEntityTypes(21, Constants.DataTags_Name);
            /// <summary>
            /// The band from 30 to 36 covers Mashups through LocalizationTables. A new kind added
            /// inside a band must keep its code distinct from the others, because fromCode returns
            /// the first match in values order.
            /// </summary>
            public static readonly QuararexEntityTypes Mashups = new QuararexEntityTypes(30, Constants.Mashups_Name);
            public static readonly QuararexEntityTypes Widgets = new QuararexEntityTypes(31, Constants.Widgets_Name);
            public static readonly QuararexEntityTypes StyleDefinitions = new QuararexEntityTypes(32, Constants.StyleDefinitions_Name);
            public static readonly QuararexEntityTypes StateDefinitions = new QuararexEntityTypes(33, Constants.StateDefinitions_Name);
            public static readonly QuararexEntityTypes Menus = new QuararexEntityTypes(34, Constants.Menus_Name);
            public static readonly QuararexEntityTypes MediaEntities = new QuararexEntityTypes(35, Constants.MediaEntities_Name);
            public static readonly QuararexEntityTypes LocalizationTables = new QuararexEntityTypes(36, Constants.LocalizationTables_Name);
            public static readonly QuararexEntityTypes Logs = new QuararexEntityTypes(40, Constants.Logs_Name);
            /// <summary>
            /// The codes from 50 to 54 run Users, Groups, Organizations, ApplicationKeys and
            /// DirectoryServices in order. The separate relationship catalog below uses unrelated
            /// int codes for items with the same names.
            /// </summary>
            public static readonly QuararexEntityTypes Users = new QuararexEntityTypes(50, Constants.Users_Name);
            public static readonly QuararexEntityTypes Groups = new QuararexEntityTypes(51, Constants.Groups_Name);
            public static readonly QuararexEntityTypes Organizations = new QuararexEntityTypes(52, Constants.Organizations_Name);
            public static readonly QuararexEntityTypes ApplicationKeys = new QuararexEntityTypes(53, Constants.ApplicationKeys_Name);
            public static readonly QuararexEntityTypes DirectoryServices = new QuararexEntityTypes(54, Constants.DirectoryServices_Name);
            public static readonly QuararexEntityTypes Resources = new QuararexEntityTypes(60, Constants.Resources_Name);
            public static readonly QuararexEntityTypes ScriptFunctionLibraries = new QuararexEntityTypes(61, Constants.ScriptFunctionLibraries_Name);
            public static readonly QuararexEntityTypes ExtensionPackages = new QuararexEntityTypes(70, Constants.ExtensionPackages_Name);
            /// <summary>
            /// Subsystems, at 80, is the last instance and is also yielded last by values. Its name
            /// constant is the last case handled by valueOf.
            /// </summary>
            public static readonly QuararexEntityTypes Subsystems = new QuararexEntityTypes(80, Constants.Subsystems_Name);

            /// <summary>
            /// Set only by the private constructor and read through code(). Being a byte, it bounds
            /// every entity code to the range 0 to 255.
            /// </summary>
            private byte _code;
            /// <summary>
            /// Holds the string passed in from Constants; name() returns it as is. valueOf maps
            /// this exact string back to the same instance.
            /// </summary>
            private string _name;

            /// <summary>
            /// Rebuilt as a fresh iterator on each enumeration and yields the same shared instances
            /// in declaration order. fromCode walks it, so an instance missing from this list can
            /// never be found by code even though its static field exists.
            /// </summary>
            public static System.Collections.Generic.IEnumerable<QuararexEntityTypes> values
            {
                get
                {
                    // Unknown comes first, so if another kind were ever given code 255 by mistake,
                    // fromCode(255) would still return Unknown.
                    yield return Unknown;
                    yield return Things;
                    yield return ThingShapes;
                    yield return ThingTemplates;
                    yield return ThingPackages;
                    yield return Networks;
                    yield return DataShapes;
                    yield return ModelTags;
                    yield return DataTags;
                    yield return Mashups;
                    yield return Widgets;
                    yield return StyleDefinitions;
                    yield return StateDefinitions;
                    yield return Menus;
                    yield return MediaEntities;
                    yield return LocalizationTables;
                    yield return Logs;
                    yield return Users;
                    yield return Groups;
                    yield return Organizations;
                    yield return ApplicationKeys;
                    yield return DirectoryServices;
                    yield return Resources;
                    yield return ScriptFunctionLibraries;
                    yield return ExtensionPackages;
                    yield return Subsystems;
                    // The iterator would end here even without this line; after Subsystems there
                    // is nothing left to yield.
                    yield break;
                }
            }

            /// <summary>
            /// The constructor is private, so code outside this class, including the enclosing
            /// RelationshipTypes, cannot add instances. Every integer literal passed to it must be
            /// a constant that fits in a byte.
            /// </summary>
            private QuararexEntityTypes(byte code, string name)
            {
                _code = code;
                _name = name;
            }

            /// <summary>
            /// Returns the byte fixed at construction. For example, Things.code() gives 10, and
            /// fromCode(10) gives back Things.
            /// </summary>
            public byte code()
            {
                return _code;
            }

            /// <summary>
            /// Returns the name exactly as stored. Passing it to valueOf returns the same instance
            /// for each of the 26 kinds, because every name constant has a matching case.
            /// </summary>
            public string name()
            {
                return _name;
            }

            /// <summary>
            /// Maps a name to its instance through a switch over the constant strings. The match is
            /// exact and case-sensitive, so "things" or " Things" falls through to Unknown. This
            /// type has no reverse map other than this switch, so it has to be kept in line with
            /// the static fields.
            /// </summary>
            public static QuararexEntityTypes valueOf(string name)
            {
                // Preset to Unknown so that any string matching no case, including an empty
                // string, is returned as Unknown without a default branch.
                QuararexEntityTypes returnValue = Unknown;

                // A C# switch on a string does not throw when the value is null; it simply matches
                // no case here. So valueOf(null) returns Unknown. The case labels have to be
                // compile-time constants, which is why the names live in the const fields of
                // Constants rather than in the instances.
                switch(name)
                {
                    // This case returns the same value as the preset, but it makes an explicit
                    // "Unknown" an ordinary match rather than a miss.
                    case Constants.Unknown_Name:
                        returnValue = Unknown;
                        break;
                    case Constants.Things_Name:
                        returnValue = Things;
                        break;
                    case Constants.ThingShapes_Name:
                        returnValue = ThingShapes;
                        break;
                    case Constants.ThingTemplates_Name:
                        returnValue = ThingTemplates;
                        break;
                    case Constants.ThingPackages_Name:
                        returnValue = ThingPackages;
                        break;
                    case Constants.Networks_Name:
                        returnValue = Networks;
                        break;
                    case Constants.DataShapes_Name:
                        returnValue = DataShapes;
                        break;
                    case Constants.ModelTags_Name:
                        returnValue = ModelTags;
                        break;
                    case Constants.DataTags_Name:
                        returnValue = DataTags;
                        break;
                    case Constants.Mashups_Name:
                        returnValue = Mashups;
                        break;
                    case Constants.Widgets_Name:
                        returnValue = Widgets;
                        break;
                    case Constants.StyleDefinitions_Name:
                        returnValue = StyleDefinitions;
                        break;
                    case Constants.StateDefinitions_Name:
                        returnValue = StateDefinitions;
                        break;
                    case Constants.Menus_Name:
                        returnValue = Menus;
                        break;
                    case Constants.MediaEntities_Name:
                        returnValue = MediaEntities;
                        break;
                    case Constants.LocalizationTables_Name:
                        returnValue = LocalizationTables;
                        break;
                    case Constants.Logs_Name:
                        returnValue = Logs;
                        break;
                    case Constants.Users_Name:
                        returnValue = Users;
                        break;
                    case Constants.Groups_Name:
                        returnValue = Groups;
                        break;
                    case Constants.Organizations_Name:
                        returnValue = Organizations;
                        break;
                    case Constants.ApplicationKeys_Name:
                        returnValue = ApplicationKeys;
                        break;
                    case Constants.DirectoryServices_Name:
                        returnValue = DirectoryServices;
                        break;
                    case Constants.Resources_Name:
                        returnValue = Resources;
                        break;
                    case Constants.ScriptFunctionLibraries_Name:
                        returnValue = ScriptFunctionLibraries;
                        break;
                    case Constants.ExtensionPackages_Name:
                        returnValue = ExtensionPackages;
                        break;
                    case Constants.Subsystems_Name:
                        returnValue = Subsystems;
                        break;
 
                }
    
                // The method returns exactly one instance and never null. The result is either the
                // matched kind or the Unknown preset.
                return returnValue;
            }

            /// <summary>
            /// Finds an instance by its byte code with a linear scan of values, returning the first
            /// match. For example, fromCode(31) checks Unknown(255), Things(10) and so on until it
            /// reaches Widgets(31) and returns it. An unused code such as 16 goes through all 26
            /// items and ends at Unknown.
            /// </summary>
            public static QuararexEntityTypes fromCode(byte code)
            {
                // Each call starts a new enumeration of values, so the cost grows with the number
                // of kinds. For 26 items this is a short scan.
                foreach(QuararexEntityTypes em in QuararexEntityTypes.values)
                {
                    if( em.code() == code )
                    {
                        return em;
                    }
                }
                // Returns the Unknown fallback, so callers never receive null. A caller that needs
                // to detect a miss has to compare the result with Unknown.
                return QuararexEntityTypes.Unknown;
            }

            /// <summary>
            /// These are const strings, so they are usable as switch case labels in valueOf and as
            /// constructor arguments for the static instances. The class is private, so the strings
            /// are reachable from outside only through name().
            /// </summary>
            private static class Constants
            {
                /// <summary>
                /// The compiler rejects duplicate case labels, so these strings must stay distinct
                /// from one another for valueOf to compile. As things stand, each one matches its
                /// field name.
                /// </summary>
                public const string Unknown_Name = "Unknown"; //$NON-NLS-1$
                public const string Things_Name = "Things"; //$NON-NLS-1$
                public const string ThingShapes_Name = "ThingShapes"; //$NON-NLS-1$
                public const string ThingTemplates_Name = "ThingTemplates"; //$NON-NLS-1$
                public const string ThingPackages_Name = "ThingPackages"; //$NON-NLS-1$
                public const string Networks_Name = "Networks"; //$NON-NLS-1$
                public const string DataShapes_Name = "DataShapes"; //$NON-NLS-1$
                public const string ModelTags_Name = "ModelTags"; //$NON-NLS-1$
                public const string DataTags_Name = "DataTags"; //$NON-NLS-1$
                public const string Mashups_Name = "Mashups"; //$NON-NLS-1$
                public const string Widgets_Name = "Widgets"; //$NON-NLS-1$
                public const string StyleDefinitions_Name = "StyleDefinitions"; //$NON-NLS-1$
                public const string StateDefinitions_Name = "StateDefinitions"; //$NON-NLS-1$
                public const string Menus_Name = "Menus"; //$NON-NLS-1$
                public const string MediaEntities_Name = "MediaEntities"; //$NON-NLS-1$
                public const string LocalizationTables_Name = "LocalizationTables"; //$NON-NLS-1$
                public const string Logs_Name = "Logs"; //$NON-NLS-1$
                public const string Users_Name = "Users"; //$NON-NLS-1$
                public const string Groups_Name = "Groups"; //$NON-NLS-1$
                public const string Organizations_Name = "Organizations"; //$NON-NLS-1$
                public const string ApplicationKeys_Name = "ApplicationKeys"; //$NON-NLS-1$
                public const string DirectoryServices_Name = "DirectoryServices"; //$NON-NLS-1$
                public const string Resources_Name = "Resources"; //$NON-NLS-1$
                public const string ScriptFunctionLibraries_Name = "ScriptFunctionLibraries"; //$NON-NLS-1$
                public const string ExtensionPackages_Name = "ExtensionPackages"; //$NON-NLS-1$
                public const string Subsystems_Name = "Subsystems"; //$NON-NLS-1$
            }
        }

        /// <summary>
        /// Classifies each relationship kind so the predicate methods of QuararexRelationshipTypes
        /// can group them. There are no explicit values, so Entity is 0 and each later member is
        /// one higher, up to Other at 7; reordering the members changes those integers.
        /// </summary>
        public enum QuararexNodeTypes : int
        {
            /// <summary>
            /// isEntity tests for this value. It is given to most member kinds whose container is
            /// an EntityCollection kind, such as Log, Mashup and Thing.
            /// </summary>
            Entity,
            /// <summary>
            /// isTopLevelEntityCollection tests for this value. It is given to kinds such as Logs,
            /// Mashups and Things, which other kinds name as their container.
            /// </summary>
            EntityCollection,
            /// <summary>
            /// isContainer is true for this value and for CollaborationContainer alone;
            /// EntityCollection does not count as a container in that test.
            /// </summary>
            DataContainer,
            /// <summary>
            /// isData tests for this value. It is given to entry kinds such as LogEntry and
            /// StreamEntry, whose container kind is a DataContainer.
            /// </summary>
            Data,
            CollaborationContainer,
            /// <summary>
            /// isCollaboration tests for this value. It is given to BlogEntry, WikiPage,
            /// WikiHistory and Comment.
            /// </summary>
            Collaboration,
            /// <summary>
            /// Only OrganizationalUnit uses this value, and no predicate method tests for it, so it
            /// shows up only through getNodeType.
            /// </summary>
            SubEntity,
            /// <summary>
            /// This is the default category. The two-argument constructor assigns it, so every kind
            /// built with only a code and a name ends up here along with a null container.
            /// </summary>
            Other
        }

        /// <summary>
        /// A closed catalog of relationship kinds, following the same private-constructor pattern
        /// as QuararexEntityTypes but with int codes. Each instance can point to another instance
        /// as its container, forming a one-level parent link; for example, Log points to Logs.
        /// Nothing changes an instance after construction.
        /// </summary>
        public class QuararexRelationshipTypes
        {
            /// <summary>
            /// Holds an int code rather than a byte, so codes range from -1 (Unknown) to above
            /// 50000. fromCode is the only way to get from a code back to an instance.
            /// </summary>
            private int _code;
            /// <summary>
            /// Read by getNodeType and by every predicate method. It is set once, in the
            /// four-argument constructor.
            /// </summary>
            private QuararexNodeTypes _nodeType;
            /// <summary>
            /// This is null unless the four-argument constructor was given a container, so
            /// getContainerType can return null and callers have to check for it.
            /// </summary>
            private QuararexRelationshipTypes _containerType;

            /// <summary>
            /// The code comes from the enclosing class's static field, which the runtime
            /// initializes before this class's type initializer reads it, so the value is -1. This
            /// is also the fallback returned by fromCode.
            /// </summary>
            public static readonly QuararexRelationshipTypes Unknown = new QuararexRelationshipTypes(UNKNOWN_NODE_TYPE, "Unknown");
            /// <summary>
            /// Built with the two-argument constructor, so its node type is Other and it has no
            /// container, even though its code comes from SERVER_NODE_TYPE.
            /// </summary>
            public static readonly QuararexRelationshipTypes Server = new QuararexRelationshipTypes(SERVER_NODE_TYPE, "Server");
            /// <summary>
            /// Like most kinds in this list, it is built from a code and a name alone, so
            /// isContainer, isEntity and the other predicates all return false for it.
            /// </summary>
            public static readonly QuararexRelationshipTypes RootEntities = new QuararexRelationshipTypes(100, "RootEntities");
            public static readonly QuararexRelationshipTypes RootEntity = new QuararexRelationshipTypes(101, "RootEntity");
            /// <summary>
            /// Static readonly fields are initialized in textual order. Logs has to be declared
            /// before Log, because Log passes Logs as its container; if Log came first, it would
            /// capture null.
            /// </summary>
            public static readonly QuararexRelationshipTypes Logs = new QuararexRelationshipTypes(200, QuararexNodeTypes.EntityCollection, "Logs");
            /// <summary>
            /// Log's code is one more than Logs's code (200 then 201), a pattern many collection
            /// and member pairs follow. Log.getContainerType() returns the Logs instance, so
            /// Log.getContainerType().isTopLevelEntityCollection() is true.
            /// </summary>
            public static readonly QuararexRelationshipTypes Log = new QuararexRelationshipTypes(201, QuararexNodeTypes.Entity, Logs, "Log");
            /// <summary>
            /// A DataContainer kind. isContainer returns true for it, while
            /// isTopLevelEntityCollection returns false.
            /// </summary>
            public static readonly QuararexRelationshipTypes LogEntries = new QuararexRelationshipTypes(202, QuararexNodeTypes.DataContainer, "LogEntries");
            /// <summary>
            /// A Data kind whose container is LogEntries, declared just above it. fromCode(203)
            /// returns this instance, isData() is true, and getContainerType().isContainer() is
            /// true.
            /// </summary>
            public static readonly QuararexRelationshipTypes LogEntry = new QuararexRelationshipTypes(203, QuararexNodeTypes.Data, LogEntries, "LogEntry");
            /// <summary>
            /// ConfigurationChanges and ConfigurationChange both use the two-argument constructor.
            /// Their codes are adjacent, but unlike Log and Logs, no container link joins them.
            /// </summary>
            public static readonly QuararexRelationshipTypes ConfigurationChanges = new QuararexRelationshipTypes(300, "ConfigurationChanges");
            public static readonly QuararexRelationshipTypes ConfigurationChange = new QuararexRelationshipTypes(301, "ConfigurationChange");
            /// <summary>
            /// Given Other explicitly. The result is the same as the two-argument constructor would
            /// produce, since the container is still null.
            /// </summary>
            public static readonly QuararexRelationshipTypes Vocabulary = new QuararexRelationshipTypes(500, QuararexNodeTypes.Other, "Vocabulary");
            public static readonly QuararexRelationshipTypes VocabularyTerms = new QuararexRelationshipTypes(501, QuararexNodeTypes.Other, "VocabularyTerms");
            public static readonly QuararexRelationshipTypes VocabularyTerm = new QuararexRelationshipTypes(502, QuararexNodeTypes.Other, "VocabularyTerm");
            /// <summary>
            /// ModelTags here (code 510) and QuararexEntityTypes.ModelTags (code 20) are different
            /// objects of different types, with codes that have no relation to each other.
            /// Converting from one catalog to the other has to go through names, not codes.
            /// </summary>
            public static readonly QuararexRelationshipTypes ModelTags = new QuararexRelationshipTypes(510, QuararexNodeTypes.EntityCollection, "ModelTags");
            /// <summary>
            /// An Entity kind whose container is ModelTags, following the same pattern as Log and
            /// Logs.
            /// </summary>
            public static readonly QuararexRelationshipTypes ModelTagVocabulary = new QuararexRelationshipTypes(511, QuararexNodeTypes.Entity, ModelTags, "ModelTagVocabulary");
            public static readonly QuararexRelationshipTypes DataTags = new QuararexRelationshipTypes(520, QuararexNodeTypes.EntityCollection, "DataTags");
            public static readonly QuararexRelationshipTypes DataTagVocabulary = new QuararexRelationshipTypes(521, QuararexNodeTypes.Entity, DataTags, "DataTagVocabulary");
            /// <summary>
            /// A reference link like this one depends on Mashups being declared above Mashup; the
            /// same ordering rule applies to every container argument in this list.
            /// </summary>
            public static readonly QuararexRelationshipTypes Mashups = new QuararexRelationshipTypes(600, QuararexNodeTypes.EntityCollection, "Mashups");
            public static readonly QuararexRelationshipTypes Mashup = new QuararexRelationshipTypes(601, QuararexNodeTypes.Entity, Mashups, "Mashup");
            public static readonly QuararexRelationshipTypes Widgets = new QuararexRelationshipTypes(700, QuararexNodeTypes.EntityCollection, "Widgets");
            public static readonly QuararexRelationshipTypes Widget = new QuararexRelationshipTypes(701, QuararexNodeTypes.Entity, Widgets, "Widget");
            public static readonly QuararexRelationshipTypes StyleDefinitions = new QuararexRelationshipTypes(710, QuararexNodeTypes.EntityCollection, "StyleDefinitions");
            public static readonly QuararexRelationshipTypes StyleDefinition = new QuararexRelationshipTypes(711, QuararexNodeTypes.Entity, StyleDefinitions, "StyleDefinition");
            public static readonly QuararexRelationshipTypes StateDefinitions = new QuararexRelationshipTypes(720, QuararexNodeTypes.EntityCollection, "StateDefinitions");
            public static readonly QuararexRelationshipTypes StateDefinition = new QuararexRelationshipTypes(721, QuararexNodeTypes.Entity, StateDefinitions, "StateDefinition");
            /// <summary>
            /// Blog (800) and Blogs (801) are both Other with no container. BlogEntries and
            /// BlogEntry below are the only kinds in this group that carry a container link.
            /// </summary>
            public static readonly QuararexRelationshipTypes Blog = new QuararexRelationshipTypes(800, QuararexNodeTypes.Other, "Blog");
            public static readonly QuararexRelationshipTypes Blogs = new QuararexRelationshipTypes(801, QuararexNodeTypes.Other, "Blogs");
            /// <summary>
            /// A CollaborationContainer kind, so isContainer is true for it. BlogEntry names it as
            /// its container.
            /// </summary>
            public static readonly QuararexRelationshipTypes BlogEntries = new QuararexRelationshipTypes(802, QuararexNodeTypes.CollaborationContainer, "BlogEntries");
            /// <summary>
            /// A Collaboration kind whose container is BlogEntries. isCollaboration() is true, and
            /// getContainerType().isContainer() is true.
            /// </summary>
            public static readonly QuararexRelationshipTypes BlogEntry = new QuararexRelationshipTypes(803, QuararexNodeTypes.Collaboration, BlogEntries, "BlogEntry");
            public static readonly QuararexRelationshipTypes CollaborationEntries = new QuararexRelationshipTypes(900, "CollaborationEntries");
            public static readonly QuararexRelationshipTypes CollaborationEntry = new QuararexRelationshipTypes(901, "CollaborationEntry");
            public static readonly QuararexRelationshipTypes Wiki = new QuararexRelationshipTypes(1000, QuararexNodeTypes.Other, "Wiki");
            public static readonly QuararexRelationshipTypes Wikis = new QuararexRelationshipTypes(1001, QuararexNodeTypes.Other, "Wikis");
            public static readonly QuararexRelationshipTypes WikiPages = new QuararexRelationshipTypes(1002, QuararexNodeTypes.CollaborationContainer, "WikiPages");
            public static readonly QuararexRelationshipTypes WikiPage = new QuararexRelationshipTypes(1003, QuararexNodeTypes.Collaboration, WikiPages, "WikiPage");
            /// <summary>
            /// Built with the two-argument constructor, so its node type is Other. isContainer()
            /// returns false for it, even though WikiHistory below names it as its container. The
            /// container link and the container predicate are set independently.
            /// </summary>
            public static readonly QuararexRelationshipTypes WikiHistories = new QuararexRelationshipTypes(1004, "WikiHistories");
            /// <summary>
            /// A Collaboration kind whose container, WikiHistories, is an Other kind. Code that
            /// walks from a child to its container cannot assume the parent reports isContainer.
            /// </summary>
            public static readonly QuararexRelationshipTypes WikiHistory = new QuararexRelationshipTypes(1005, QuararexNodeTypes.Collaboration, WikiHistories, "WikiHistory");
            /// <summary>
            /// Like WikiHistories, this is an Other kind with no container that still serves as the
            /// container argument for Comment.
            /// </summary>
            public static readonly QuararexRelationshipTypes Comments = new QuararexRelationshipTypes(1100, "Comments");
            /// <summary>
            /// A Collaboration kind linked to Comments. Its code, 1101, is one more than its
            /// container's code.
            /// </summary>
            public static readonly QuararexRelationshipTypes Comment = new QuararexRelationshipTypes(1101, QuararexNodeTypes.Collaboration, Comments, "Comment");
            public static readonly QuararexRelationshipTypes Stream = new QuararexRelationshipTypes(1200, QuararexNodeTypes.Other, "Stream");
            public static readonly QuararexRelationshipTypes Streams = new QuararexRelationshipTypes(1201, QuararexNodeTypes.Other, "Streams");
            /// <summary>
            /// A DataContainer kind. StreamEntry below points to it, which is the same pairing as
            /// LogEntries and LogEntry.
            /// </summary>
            public static readonly QuararexRelationshipTypes StreamEntries = new QuararexRelationshipTypes(1202, QuararexNodeTypes.DataContainer, "StreamEntries");
            public static readonly QuararexRelationshipTypes StreamEntry = new QuararexRelationshipTypes(1203, QuararexNodeTypes.Data, StreamEntries, "StreamEntry");
            public static readonly QuararexRelationshipTypes ThingTemplates = new QuararexRelationshipTypes(1300, QuararexNodeTypes.EntityCollection, "ThingTemplates");
            public static readonly QuararexRelationshipTypes ThingTemplate = new QuararexRelationshipTypes(1301, QuararexNodeTypes.Entity, ThingTemplates, "ThingTemplate");
            public static readonly QuararexRelationshipTypes DataTable = new QuararexRelationshipTypes(1400, QuararexNodeTypes.Other, "DataTable");
            public static readonly QuararexRelationshipTypes DataTables = new QuararexRelationshipTypes(1401, QuararexNodeTypes.Other, "DataTables");
            public static readonly QuararexRelationshipTypes DataTableEntries = new QuararexRelationshipTypes(1402, QuararexNodeTypes.DataContainer, "DataTableEntries");
            public static readonly QuararexRelationshipTypes DataTableEntry = new QuararexRelationshipTypes(1403, QuararexNodeTypes.Data, DataTableEntries, "DataTableEntry");
            public static readonly QuararexRelationshipTypes PropertyStream = new QuararexRelationshipTypes(1500, QuararexNodeTypes.Other, "PropertyStream");
            public static readonly QuararexRelationshipTypes PropertyStreams = new QuararexRelationshipTypes(1501, QuararexNodeTypes.Other, "PropertyStreams");
            public static readonly QuararexRelationshipTypes PropertyStreamEntries = new QuararexRelationshipTypes(1502, QuararexNodeTypes.DataContainer, "PropertyStreamEntries");
            public static readonly QuararexRelationshipTypes PropertyStreamEntry = new QuararexRelationshipTypes(1503, QuararexNodeTypes.Data, PropertyStreamEntries, "PropertyStreamEntry");
            public static readonly QuararexRelationshipTypes DataShapes = new QuararexRelationshipTypes(1600, QuararexNodeTypes.EntityCollection, "DataShapes");
            public static readonly QuararexRelationshipTypes DataShape = new QuararexRelationshipTypes(1601, QuararexNodeTypes.Entity, DataShapes, "DataShape");
            /// <summary>
            /// Categories is an EntityCollection with no counterpart in QuararexEntityTypes, so
            /// name-based mapping between the two catalogs does not cover every kind.
            /// </summary>
            public static readonly QuararexRelationshipTypes Categories = new QuararexRelationshipTypes(1800, QuararexNodeTypes.EntityCollection, "Categories");
            public static readonly QuararexRelationshipTypes Category = new QuararexRelationshipTypes(1801, QuararexNodeTypes.Entity, Categories, "Category");
            public static readonly QuararexRelationshipTypes LocalizationTables = new QuararexRelationshipTypes(1900, QuararexNodeTypes.EntityCollection, "LocalizationTables");
            public static readonly QuararexRelationshipTypes LocalizationTable = new QuararexRelationshipTypes(1901, QuararexNodeTypes.Entity, LocalizationTables, "LocalizationTable");
            public static readonly QuararexRelationshipTypes ApplicationKeys = new QuararexRelationshipTypes(2000, QuararexNodeTypes.EntityCollection, "ApplicationKeys");
            public static readonly QuararexRelationshipTypes ApplicationKey = new QuararexRelationshipTypes(2001, QuararexNodeTypes.Entity, ApplicationKeys, "ApplicationKey");
            /// <summary>
            /// ThingTemplates is declared earlier at 1300, while Things is 2400. Declaration order
            /// follows the codes in most places, but the codes are not contiguous.
            /// </summary>
            public static readonly QuararexRelationshipTypes Things = new QuararexRelationshipTypes(2400, QuararexNodeTypes.EntityCollection, "Things");
            public static readonly QuararexRelationshipTypes Thing = new QuararexRelationshipTypes(2401, QuararexNodeTypes.Entity, Things, "Thing");
            public static readonly QuararexRelationshipTypes ThingShapes = new QuararexRelationshipTypes(2500, QuararexNodeTypes.EntityCollection, "ThingShapes");
            public static readonly QuararexRelationshipTypes ThingShape = new QuararexRelationshipTypes(2501, QuararexNodeTypes.Entity, ThingShapes, "ThingShape");
            public static readonly QuararexRelationshipTypes ThingPackages = new QuararexRelationshipTypes(2600, QuararexNodeTypes.EntityCollection, "ThingPackages");
            public static readonly QuararexRelationshipTypes ThingPackage = new QuararexRelationshipTypes(2601, QuararexNodeTypes.Entity, ThingPackages, "ThingPackage");
            public static readonly QuararexRelationshipTypes Users = new QuararexRelationshipTypes(2700, QuararexNodeTypes.EntityCollection, "Users");
            public static readonly QuararexRelationshipTypes User = new QuararexRelationshipTypes(2701, QuararexNodeTypes.Entity, Users, "User");
            public static readonly QuararexRelationshipTypes Groups = new QuararexRelationshipTypes(2800, QuararexNodeTypes.EntityCollection, "Groups");
            public static readonly QuararexRelationshipTypes Group = new QuararexRelationshipTypes(2801, QuararexNodeTypes.Entity, Groups, "Group");
            /// <summary>
            /// Roles and Role use the same collection and member pattern, but the entity catalog
            /// has no Roles kind.
            /// </summary>
            public static readonly QuararexRelationshipTypes Roles = new QuararexRelationshipTypes(2900, QuararexNodeTypes.EntityCollection, "Roles");
            public static readonly QuararexRelationshipTypes Role = new QuararexRelationshipTypes(2901, QuararexNodeTypes.Entity, Roles, "Role");
            public static readonly QuararexRelationshipTypes MediaEntities = new QuararexRelationshipTypes(3000, QuararexNodeTypes.EntityCollection, "MediaEntities");
            public static readonly QuararexRelationshipTypes MediaEntity = new QuararexRelationshipTypes(3001, QuararexNodeTypes.Entity, MediaEntities, "MediaEntity");
            public static readonly QuararexRelationshipTypes DirectoryServices = new QuararexRelationshipTypes(4000, QuararexNodeTypes.EntityCollection, "DirectoryServices");
            public static readonly QuararexRelationshipTypes DirectoryService = new QuararexRelationshipTypes(4001, QuararexNodeTypes.Entity, DirectoryServices, "DirectoryService");
            public static readonly QuararexRelationshipTypes Networks = new QuararexRelationshipTypes(4600, QuararexNodeTypes.EntityCollection, "Networks");
            public static readonly QuararexRelationshipTypes Network = new QuararexRelationshipTypes(4601, QuararexNodeTypes.Entity, Networks, "Network");
            /// <summary>
            /// Connections and Connection sit next to Networks by code (4610 and 4611) but have no
            /// container link to Network. getContainerType returns null for both.
            /// </summary>
            public static readonly QuararexRelationshipTypes Connections = new QuararexRelationshipTypes(4610, "Connections");
            public static readonly QuararexRelationshipTypes Connection = new QuararexRelationshipTypes(4611, "Connection");
            public static readonly QuararexRelationshipTypes ScriptFunctionLibraries = new QuararexRelationshipTypes(4800, QuararexNodeTypes.EntityCollection, "ScriptFunctionLibraries");
            public static readonly QuararexRelationshipTypes ScriptFunctionLibrary = new QuararexRelationshipTypes(4801, QuararexNodeTypes.Entity, ScriptFunctionLibraries, "ScriptFunctionLibrary");
            public static readonly QuararexRelationshipTypes Resources = new QuararexRelationshipTypes(4900, QuararexNodeTypes.EntityCollection, "Resources");
            public static readonly QuararexRelationshipTypes Resource = new QuararexRelationshipTypes(4901, QuararexNodeTypes.Entity, Resources, "Resource");
            public static readonly QuararexRelationshipTypes ExtensionPackages = new QuararexRelationshipTypes(5000, QuararexNodeTypes.EntityCollection, "ExtensionPackages");
            public static readonly QuararexRelationshipTypes ExtensionPackage = new QuararexRelationshipTypes(5001, QuararexNodeTypes.Entity, ExtensionPackages, "ExtensionPackage");
            public static readonly QuararexRelationshipTypes Menus = new QuararexRelationshipTypes(5200, QuararexNodeTypes.EntityCollection, "Menus");
            public static readonly QuararexRelationshipTypes Menu = new QuararexRelationshipTypes(5201, QuararexNodeTypes.Entity, Menus, "Menu");
            /// <summary>
            /// MenuItems and MenuItem are built without a node type or container, so none of the
            /// predicates identify them, even though their codes follow Menus.
            /// </summary>
            public static readonly QuararexRelationshipTypes MenuItems = new QuararexRelationshipTypes(5210, "MenuItems");
            public static readonly QuararexRelationshipTypes MenuItem = new QuararexRelationshipTypes(5211, "MenuItem");
            public static readonly QuararexRelationshipTypes GroupReferences = new QuararexRelationshipTypes(5230, "GroupReferences");
            public static readonly QuararexRelationshipTypes GroupReference = new QuararexRelationshipTypes(5231, "GroupReference");
            public static readonly QuararexRelationshipTypes Subsystems = new QuararexRelationshipTypes(7000, QuararexNodeTypes.EntityCollection, "Subsystems");
            public static readonly QuararexRelationshipTypes Subsystem = new QuararexRelationshipTypes(7001, QuararexNodeTypes.Entity, Subsystems, "Subsystem");
            /// <summary>
            /// Organizations is an EntityCollection whose member Organization names it as its
            /// container. Organization in turn is used as a container on a later line.
            /// </summary>
            public static readonly QuararexRelationshipTypes Organizations = new QuararexRelationshipTypes(8010, QuararexNodeTypes.EntityCollection, "Organizations");
            public static readonly QuararexRelationshipTypes Organization = new QuararexRelationshipTypes(8011, QuararexNodeTypes.Entity, Organizations, "Organization");
            public static readonly QuararexRelationshipTypes OrganizationalUnits = new QuararexRelationshipTypes(8100, "OrganizationalUnits");
            /// <summary>
            /// The only SubEntity kind. Its container is the Organization entity kind, not the
            /// OrganizationalUnits kind declared just above, so getContainerType() returns
            /// Organization, and getContainerType().isEntity() is true.
            /// </summary>
            public static readonly QuararexRelationshipTypes OrganizationalUnit = new QuararexRelationshipTypes(8101, QuararexNodeTypes.SubEntity, Organization, "OrganizationalUnit");
            /// <summary>
            /// From here on, every kind is built with the two-argument constructor, so each has
            /// node type Other, a null container, and false from every predicate. Only its code and
            /// name tell these kinds apart.
            /// </summary>
            public static readonly QuararexRelationshipTypes FieldDefinitions = new QuararexRelationshipTypes(10000, "FieldDefinitions");
            public static readonly QuararexRelationshipTypes FieldDefinition = new QuararexRelationshipTypes(10001, "FieldDefinition");
            public static readonly QuararexRelationshipTypes ImplementedShapes = new QuararexRelationshipTypes(10100, "ImplementedShapes");
            public static readonly QuararexRelationshipTypes ImplementedShape = new QuararexRelationshipTypes(10101, "ImplementedShape");
            public static readonly QuararexRelationshipTypes ThingProperties = new QuararexRelationshipTypes(10200, "ThingProperties");
            public static readonly QuararexRelationshipTypes ThingProperty = new QuararexRelationshipTypes(10201, "ThingProperty");
            public static readonly QuararexRelationshipTypes ParameterDefinitions = new QuararexRelationshipTypes(10300, "ParameterDefinitions");
            /// <summary>
            /// ResultType (10400) comes before ResultTypes (10401), the reverse of the usual
            /// collection-then-member order. The codes matter only through fromCode.
            /// </summary>
            public static readonly QuararexRelationshipTypes ResultType = new QuararexRelationshipTypes(10400, "ResultType");
            public static readonly QuararexRelationshipTypes ResultTypes = new QuararexRelationshipTypes(10401, "ResultTypes");
            public static readonly QuararexRelationshipTypes Inputs = new QuararexRelationshipTypes(10402, "Inputs");
            public static readonly QuararexRelationshipTypes Outputs = new QuararexRelationshipTypes(10403, "Outputs");
            public static readonly QuararexRelationshipTypes EventData = new QuararexRelationshipTypes(10404, "EventData");
            public static readonly QuararexRelationshipTypes Properties = new QuararexRelationshipTypes(10405, "Properties");
            public static readonly QuararexRelationshipTypes PropertyDefinitions = new QuararexRelationshipTypes(10500, "PropertyDefinitions");
            public static readonly QuararexRelationshipTypes PropertyDefinition = new QuararexRelationshipTypes(10501, "PropertyDefinition");
            public static readonly QuararexRelationshipTypes AlertConfigurations = new QuararexRelationshipTypes(10550, "AlertConfigurations");
            public static readonly QuararexRelationshipTypes AlertDefinitions = new QuararexRelationshipTypes(10560, "AlertDefinitions");
            public static readonly QuararexRelationshipTypes AlertDefinition = new QuararexRelationshipTypes(10561, "AlertDefinition");
            public static readonly QuararexRelationshipTypes AlertAttributes = new QuararexRelationshipTypes(10570, "AlertAttributes");
            public static readonly QuararexRelationshipTypes ServiceDefinitions = new QuararexRelationshipTypes(10600, "ServiceDefinitions");
            public static readonly QuararexRelationshipTypes ServiceDefinition = new QuararexRelationshipTypes(10601, "ServiceDefinition");
            public static readonly QuararexRelationshipTypes ServiceMappings = new QuararexRelationshipTypes(10602, "ServiceMappings");
            public static readonly QuararexRelationshipTypes ServiceMapping = new QuararexRelationshipTypes(10603, "ServiceMapping");
            public static readonly QuararexRelationshipTypes EventDefinitions = new QuararexRelationshipTypes(10700, "EventDefinitions");
            public static readonly QuararexRelationshipTypes EventDefinition = new QuararexRelationshipTypes(10701, "EventDefinition");
            public static readonly QuararexRelationshipTypes PropertyBindings = new QuararexRelationshipTypes(10800, "PropertyBindings");
            public static readonly QuararexRelationshipTypes PropertyBinding = new QuararexRelationshipTypes(10801, "PropertyBinding");
            public static readonly QuararexRelationshipTypes ServiceBindings = new QuararexRelationshipTypes(10810, "ServiceBindings");
            public static readonly QuararexRelationshipTypes ServiceBinding = new QuararexRelationshipTypes(10811, "ServiceBinding");
            public static readonly QuararexRelationshipTypes RemotePropertyBindings = new QuararexRelationshipTypes(10820, "RemotePropertyBindings");
            public static readonly QuararexRelationshipTypes RemotePropertyBinding = new QuararexRelationshipTypes(10821, "RemotePropertyBinding");
            public static readonly QuararexRelationshipTypes RemoteServiceBindings = new QuararexRelationshipTypes(10830, "RemoteServiceBindings");
            public static readonly QuararexRelationshipTypes RemoteServiceBinding = new QuararexRelationshipTypes(10831, "RemoteServiceBinding");
            /// <summary>
            /// GenericBinding has no plural counterpart; 10840 is the only code in its band of ten.
            /// </summary>
            public static readonly QuararexRelationshipTypes GenericBinding = new QuararexRelationshipTypes(10840, "GenericBinding");
            public static readonly QuararexRelationshipTypes RemoteEventBindings = new QuararexRelationshipTypes(10850, "RemoteEventBindings");
            public static readonly QuararexRelationshipTypes RemoteEventBinding = new QuararexRelationshipTypes(10851, "RemoteEventBinding");
            public static readonly QuararexRelationshipTypes HandlerDefinitions = new QuararexRelationshipTypes(10900, "HandlerDefinitions");
            public static readonly QuararexRelationshipTypes HandlerDefinition = new QuararexRelationshipTypes(10901, "HandlerDefinition");
            public static readonly QuararexRelationshipTypes ServiceImplementations = new QuararexRelationshipTypes(11000, "ServiceImplementations");
            public static readonly QuararexRelationshipTypes ServiceImplementation = new QuararexRelationshipTypes(11001, "ServiceImplementation");
            public static readonly QuararexRelationshipTypes ConfigurationTables = new QuararexRelationshipTypes(11100, "ConfigurationTables");
            public static readonly QuararexRelationshipTypes ConfigurationTable = new QuararexRelationshipTypes(11101, "ConfigurationTable");
            public static readonly QuararexRelationshipTypes SharedConfigurationTables = new QuararexRelationshipTypes(11102, "SharedConfigurationTables");
            public static readonly QuararexRelationshipTypes Subscriptions = new QuararexRelationshipTypes(11200, "Subscriptions");
            public static readonly QuararexRelationshipTypes Subscription = new QuararexRelationshipTypes(11201, "Subscription");
            public static readonly QuararexRelationshipTypes FunctionDefinitions = new QuararexRelationshipTypes(11500, "FunctionDefinitions");
            public static readonly QuararexRelationshipTypes FunctionDefinition = new QuararexRelationshipTypes(11501, "FunctionDefinition");
            /// <summary>
            /// The permission kinds are spread across bands such as 12000 to 12201, 13000 to 13004,
            /// 14000 to 14003, 15000 to 15002 and 16000 to 16001, and all of them are Other kinds
            /// with no container.
            /// </summary>
            public static readonly QuararexRelationshipTypes DesignTimePermissions = new QuararexRelationshipTypes(12000, "DesignTimePermissions");
            public static readonly QuararexRelationshipTypes RunTimePermissions = new QuararexRelationshipTypes(12100, "RunTimePermissions");
            public static readonly QuararexRelationshipTypes Permissions = new QuararexRelationshipTypes(12200, "Permissions");
            public static readonly QuararexRelationshipTypes Permission = new QuararexRelationshipTypes(12201, "Permission");
            public static readonly QuararexRelationshipTypes PropertyReadPermissions = new QuararexRelationshipTypes(13000, "PropertyReadPermissions");
            public static readonly QuararexRelationshipTypes PropertyWritePermissions = new QuararexRelationshipTypes(13001, "PropertyWritePermissions");
            public static readonly QuararexRelationshipTypes ServiceExecutePermissions = new QuararexRelationshipTypes(13002, "ServiceExecutePermissions");
            public static readonly QuararexRelationshipTypes EventExecutePermissions = new QuararexRelationshipTypes(13003, "EventExecutePermissions");
            public static readonly QuararexRelationshipTypes EventSubscribePermissions = new QuararexRelationshipTypes(13004, "EventSubscribePermissions");
            public static readonly QuararexRelationshipTypes CreatePermissions = new QuararexRelationshipTypes(14000, "CreatePermissions");
            public static readonly QuararexRelationshipTypes ReadPermissions = new QuararexRelationshipTypes(14001, "ReadPermissions");
            public static readonly QuararexRelationshipTypes UpdatePermissions = new QuararexRelationshipTypes(14002, "UpdatePermissions");
            public static readonly QuararexRelationshipTypes DeletePermissions = new QuararexRelationshipTypes(14003, "DeletePermissions");
            public static readonly QuararexRelationshipTypes InstanceRunTimePermissions = new QuararexRelationshipTypes(15000, "InstanceRunTimePermissions");
            public static readonly QuararexRelationshipTypes InstanceDesignTimePermissions = new QuararexRelationshipTypes(15001, "InstanceDesignTimePermissions");
            public static readonly QuararexRelationshipTypes InstanceVisibilityPermissions = new QuararexRelationshipTypes(15002, "InstanceVisibilityPermissions");
            public static readonly QuararexRelationshipTypes VisibilityPermissions = new QuararexRelationshipTypes(16000, "VisibilityPermissions");
            public static readonly QuararexRelationshipTypes VisibilityPermission = new QuararexRelationshipTypes(16001, "VisibilityPermission");
            /// <summary>
            /// IndexFirst, IndexLast, IndexNext and IndexPrevious have consecutive codes from 20000
            /// to 20003. They are ordinary instances and do not index anything in this class.
            /// </summary>
            public static readonly QuararexRelationshipTypes IndexFirst = new QuararexRelationshipTypes(20000, "IndexFirst");
            public static readonly QuararexRelationshipTypes IndexLast = new QuararexRelationshipTypes(20001, "IndexLast");
            public static readonly QuararexRelationshipTypes IndexNext = new QuararexRelationshipTypes(20002, "IndexNext");
            public static readonly QuararexRelationshipTypes IndexPrevious = new QuararexRelationshipTypes(20003, "IndexPrevious");
            /// <summary>
            /// The band from 31303 to 31321 holds Members, Member, Owner, Principals and Principal.
            /// Gaps such as the one between 31304 and 31310 are unused codes, which fromCode maps
            /// to Unknown.
            /// </summary>
            public static readonly QuararexRelationshipTypes Members = new QuararexRelationshipTypes(31303, "Members");
            public static readonly QuararexRelationshipTypes Member = new QuararexRelationshipTypes(31304, "Member");
            public static readonly QuararexRelationshipTypes Owner = new QuararexRelationshipTypes(31310, "Owner");
            public static readonly QuararexRelationshipTypes Principals = new QuararexRelationshipTypes(31320, "Principals");
            public static readonly QuararexRelationshipTypes Principal = new QuararexRelationshipTypes(31321, "Principal");
            /// <summary>
            /// Activity, Task, TaskHistory and TaskData are the last instances. Their codes are the
            /// largest in the catalog and still fit comfortably in an int.
            /// </summary>
            public static readonly QuararexRelationshipTypes Activity = new QuararexRelationshipTypes(50000, "Activity");
            public static readonly QuararexRelationshipTypes Task = new QuararexRelationshipTypes(50100, "Task");
            public static readonly QuararexRelationshipTypes TaskHistory = new QuararexRelationshipTypes(50101, "TaskHistory");
            /// <summary>
            /// TaskData has to be declared before any other field that might refer to it; it is
            /// also the last item yielded by values.
            /// </summary>
            public static readonly QuararexRelationshipTypes TaskData = new QuararexRelationshipTypes(50102, "TaskData");

            /// <summary>
            /// Instance field initializers run at the start of each constructor, before its body,
            /// so this empty string is always overwritten by the name argument. Its position after
            /// the static fields does not matter.
            /// </summary>
            private string _name = "";

            /// <summary>
            /// Yields every instance in declaration order and is the only source fromCode searches.
            /// A static field added to the class but not added here can never be returned by
            /// fromCode.
            /// </summary>
            public static System.Collections.Generic.IEnumerable<QuararexRelationshipTypes> values
            {
                get
                {
                    // Unknown is first and Server second, so fromCode(-1) and fromCode(0) each
                    // finish after one or two comparisons.
                    yield return Unknown;
                    yield return Server;
                    yield return RootEntities;
                    yield return RootEntity;
                    yield return Logs;
                    yield return Log;
                    yield return LogEntries;
                    yield return LogEntry;
                    yield return ConfigurationChanges;
                    yield return ConfigurationChange;
                    yield return Vocabulary;
                    yield return VocabularyTerms;
                    yield return VocabularyTerm;
                    yield return ModelTags;
                    yield return ModelTagVocabulary;
                    yield return DataTags;
                    yield return DataTagVocabulary;
                    yield return Mashups;
                    yield return Mashup;
                    yield return Widgets;
                    yield return Widget;
                    yield return StyleDefinitions;
                    yield return StyleDefinition;
                    yield return StateDefinitions;
                    yield return StateDefinition;
                    yield return Blog;
                    yield return Blogs;
                    yield return BlogEntries;
                    yield return BlogEntry;
                    yield return CollaborationEntries;
                    yield return CollaborationEntry;
                    yield return Wiki;
                    yield return Wikis;
                    yield return WikiPages;
                    yield return WikiPage;
                    yield return WikiHistories;
                    yield return WikiHistory;
                    yield return Comments;
                    yield return Comment;
                    yield return Stream;
                    yield return Streams;
                    yield return StreamEntries;
                    yield return StreamEntry;
                    yield return ThingTemplates;
                    yield return ThingTemplate;
                    yield return DataTable;
                    yield return DataTables;
                    yield return DataTableEntries;
                    yield return DataTableEntry;
                    yield return PropertyStream;
                    yield return PropertyStreams;
                    yield return PropertyStreamEntries;
                    yield return PropertyStreamEntry;
                    yield return DataShapes;
                    yield return DataShape;
                    yield return Categories;
                    yield return Category;
                    yield return LocalizationTables;
                    yield return LocalizationTable;
                    yield return ApplicationKeys;
                    yield return ApplicationKey;
                    yield return Things;
                    yield return Thing;
                    yield return ThingShapes;
                    yield return ThingShape;
                    yield return ThingPackages;
                    yield return ThingPackage;
                    yield return Users;
                    yield return User;
                    yield return Groups;
                    yield return Group;
                    yield return Roles;
                    yield return Role;
                    yield return MediaEntities;
                    yield return MediaEntity;
                    yield return DirectoryServices;
                    yield return DirectoryService;
                    yield return Networks;
                    yield return Network;
                    yield return Connections;
                    yield return Connection;
                    yield return ScriptFunctionLibraries;
                    yield return ScriptFunctionLibrary;
                    yield return Resources;
                    yield return Resource;
                    yield return ExtensionPackages;
                    yield return ExtensionPackage;
                    yield return Menus;
                    yield return Menu;
                    yield return MenuItems;
                    yield return MenuItem;
                    yield return GroupReferences;
                    yield return GroupReference;
                    yield return Subsystems;
                    yield return Subsystem;
                    yield return Organizations;
                    yield return Organization;
                    yield return OrganizationalUnits;
                    yield return OrganizationalUnit;
                    yield return FieldDefinitions;
                    yield return FieldDefinition;
                    yield return ImplementedShapes;
                    yield return ImplementedShape;
                    yield return ThingProperties;
                    yield return ThingProperty;
                    yield return ParameterDefinitions;
                    yield return ResultType;
                    yield return ResultTypes;
                    yield return Inputs;
                    yield return Outputs;
                    yield return EventData;
                    yield return Properties;
                    yield return PropertyDefinitions;
                    yield return PropertyDefinition;
                    yield return AlertConfigurations;
                    yield return AlertDefinitions;
                    yield return AlertDefinition;
                    yield return AlertAttributes;
                    yield return ServiceDefinitions;
                    yield return ServiceDefinition;
                    yield return ServiceMappings;
                    yield return ServiceMapping;
                    yield return EventDefinitions;
                    yield return EventDefinition;
                    yield return PropertyBindings;
                    yield return PropertyBinding;
                    yield return ServiceBindings;
                    yield return ServiceBinding;
                    yield return RemotePropertyBindings;
                    yield return RemotePropertyBinding;
                    yield return RemoteServiceBindings;
                    yield return RemoteServiceBinding;
                    yield return GenericBinding;
                    yield return RemoteEventBindings;
                    yield return RemoteEventBinding;
                    yield return HandlerDefinitions;
                    yield return HandlerDefinition;
                    yield return ServiceImplementations;
                    yield return ServiceImplementation;
                    yield return ConfigurationTables;
                    yield return ConfigurationTable;
                    yield return SharedConfigurationTables;
                    yield return Subscriptions;
                    yield return Subscription;
                    yield return FunctionDefinitions;
                    yield return FunctionDefinition;
                    yield return DesignTimePermissions;
                    yield return RunTimePermissions;
                    yield return Permissions;
                    yield return Permission;
                    yield return PropertyReadPermissions;
                    yield return PropertyWritePermissions;
                    yield return ServiceExecutePermissions;
                    yield return EventExecutePermissions;
                    yield return EventSubscribePermissions;
                    yield return CreatePermissions;
                    yield return ReadPermissions;
                    yield return UpdatePermissions;
                    yield return DeletePermissions;
                    yield return InstanceRunTimePermissions;
                    yield return InstanceDesignTimePermissions;
                    yield return InstanceVisibilityPermissions;
                    yield return VisibilityPermissions;
                    yield return VisibilityPermission;
                    yield return IndexFirst;
                    yield return IndexLast;
                    yield return IndexNext;
                    yield return IndexPrevious;
                    yield return Members;
                    yield return Member;
                    yield return Owner;
                    yield return Principals;
                    yield return Principal;
                    yield return Activity;
                    yield return Task;
                    yield return TaskHistory;
                    yield return TaskData;
                    // Reached after TaskData. The enumeration ends the same way without this line.
                    yield break;
                }
            }

            /// <summary>
            /// Forwards to the full constructor with node type Other and a null container. Most
            /// kinds in the catalog are built through this overload.
            /// </summary>
            private QuararexRelationshipTypes(int code, string name)
                : this(code, QuararexNodeTypes.Other, null, name)
            {}

            /// <summary>
            /// Forwards with a null container. Collection kinds like Logs and Other kinds like
            /// Vocabulary use this overload.
            /// </summary>
            private QuararexRelationshipTypes(int code, QuararexNodeTypes nodeType, string name)
                : this(code, nodeType, null, name)
            {}


            /// <summary>
            /// The only constructor that sets fields. It is private, so outside code cannot create
            /// new instances, and the object passed as a container must already be initialized,
            /// which the textual order of the static fields guarantees.
            /// </summary>
            private QuararexRelationshipTypes(int code, QuararexNodeTypes nodeType, QuararexRelationshipTypes containerType, string name)
            {
                _code = code;
                _nodeType = nodeType;
                // The reference is stored as it is given, so a container argument that was still
                // null during initialization would stay null for the life of the instance.
                _containerType = containerType;
                _name = name;
            }

            /// <summary>
            /// Returns the parent kind given at construction, or null. For example,
            /// DataShape.getContainerType() returns DataShapes, while Thing's container Things
            /// returns null, so a walk up the chain ends after one step.
            /// </summary>
            public QuararexRelationshipTypes getContainerType()
            {
                return _containerType;
            }

            /// <summary>
            /// Returns the stored category. For kinds built with the two-argument constructor, this
            /// is Other.
            /// </summary>
            public QuararexNodeTypes getNodeType()
            {
                return _nodeType;
            }

            /// <summary>
            /// Returns the int code. For example, Widget.code() is 701, and fromCode(701) returns
            /// Widget.
            /// </summary>
            public int code()
            {
                return _code;
            }

            /// <summary>
            /// Returns the name string from the constructor. This class has no valueOf, so a name
            /// cannot be turned back into an instance here.
            /// </summary>
            public string name()
            {
                return _name;
            }

            /// <summary>
            /// True only for DataContainer and CollaborationContainer kinds, such as LogEntries,
            /// StreamEntries, BlogEntries and WikiPages. EntityCollection kinds and Other kinds
            /// return false.
            /// </summary>
            public bool isContainer()
            {
                return (_nodeType == QuararexNodeTypes.DataContainer || _nodeType == QuararexNodeTypes.CollaborationContainer);
            }
    
            /// <summary>
            /// True only for EntityCollection kinds, such as Logs, Mashups and Things. These are
            /// the kinds that Entity members point to as their container.
            /// </summary>
            public bool isTopLevelEntityCollection()
            {
                return (_nodeType == QuararexNodeTypes.EntityCollection);
            }

            /// <summary>
            /// True for every Entity kind, such as Log, Mashup and Organization. It is false for
            /// OrganizationalUnit, whose node type is SubEntity.
            /// </summary>
            public bool isEntity()
            {
                return (_nodeType == QuararexNodeTypes.Entity);
            }

            /// <summary>
            /// True only for the Data kinds LogEntry, StreamEntry, DataTableEntry and
            /// PropertyStreamEntry.
            /// </summary>
            public bool isData()
            {
                return (_nodeType == QuararexNodeTypes.Data);
            }

            /// <summary>
            /// True only for the Collaboration kinds BlogEntry, WikiPage, WikiHistory and Comment.
            /// </summary>
            public bool isCollaboration()
            {
                return (_nodeType == QuararexNodeTypes.Collaboration);
            }

            /// <summary>
            /// Scans values in order and returns the first instance whose code matches. For
            /// example, fromCode(201) compares Unknown(-1), Server(0), RootEntities(100),
            /// RootEntity(101) and Logs(200) before returning Log(201).
            /// </summary>
            public static QuararexRelationshipTypes fromCode(int code)
            {
                // Each call creates a new iterator and can compare against every kind in the
                // catalog. A lookup at the end of the list, such as TaskData at 50102, or a miss
                // costs the full scan.
                foreach(QuararexRelationshipTypes quararexType in QuararexRelationshipTypes.values)
                {
                    if( quararexType.code() == code )
                    {
                        return quararexType;
                    }
                }
                // Any code not in the catalog, such as 202000 or 16002, returns Unknown, so the
                // method never returns null. Callers compare the result with Unknown to detect a
                // miss.
                return QuararexRelationshipTypes.Unknown;
            }
        }
    }
}
