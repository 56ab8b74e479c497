/*
 * Strongly typed access to the texts of Strings.resx (SourceGenerator.Properties.Strings): the
 * messages of the source generator and two data keys compared with section names.
 */
namespace SourceGenerator.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceGenerator.Properties.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot create the component {1} for the connection {0}..
        /// </summary>
        internal static string CantCreateComponentsOfConnection {
            get {
                return ResourceManager.GetString("CantCreateComponentsOfConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to These project nodes cannot be linked to any connector of the target: {0}.
        /// </summary>
        internal static string CantLinkNodes {
            get {
                return ResourceManager.GetString("CantLinkNodes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The component has no sections..
        /// </summary>
        internal static string ComponentSectionsAreEmpty {
            get {
                return ResourceManager.GetString("ComponentSectionsAreEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The task name '{0}' is reserved and cannot be used..
        /// </summary>
        internal static string DepricatedTaskName {
            get {
                return ResourceManager.GetString("DepricatedTaskName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The target holds the component Id '{0}' more than once..
        /// </summary>
        internal static string DupIdsAtTarget {
            get {
                return ResourceManager.GetString("DupIdsAtTarget", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The tag {0} was not replaced in the file {1}..
        /// </summary>
        internal static string ErrorNotFullReplacedTags {
            get {
                return ResourceManager.GetString("ErrorNotFullReplacedTags", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The connection {1} of the component {0} holds one component, but several fit it: {2}.
        /// </summary>
        internal static string FoundAmbiguousConnections {
            get {
                return ResourceManager.GetString("FoundAmbiguousConnections", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instance names are repeated in the project.
        /// </summary>
        internal static string FoundDubledInstances {
            get {
                return ResourceManager.GetString("FoundDubledInstances", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The IO configuration has no channel data..
        /// </summary>
        internal static string GotEmptyChannalData {
            get {
                return ResourceManager.GetString("GotEmptyChannalData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A list of processed sections is empty..
        /// </summary>
        internal static string GotEmptySectionOfProcessed {
            get {
                return ResourceManager.GetString("GotEmptySectionOfProcessed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Got a null project node..
        /// </summary>
        internal static string GotNullProdjectLeaf {
            get {
                return ResourceManager.GetString("GotNullProdjectLeaf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No device target is set..
        /// </summary>
        internal static string GotTheNullTarget {
            get {
                return ResourceManager.GetString("GotTheNullTarget", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The channel could not be completed..
        /// </summary>
        internal static string GotWrongSingleChannal {
            get {
                return ResourceManager.GetString("GotWrongSingleChannal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The channel index {0} (channel Id {1}) is repeated in one IO configuration of the component {2}..
        /// </summary>
        internal static string HasDoubledChannalIndex {
            get {
                return ResourceManager.GetString("HasDoubledChannalIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Source generator logger created..
        /// </summary>
        internal static string LoggerCreated {
            get {
                return ResourceManager.GetString("LoggerCreated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The program {0} is called from several tasks: {1}.
        /// </summary>
        internal static string MultiCallOneProgFromManyTasks {
            get {
                return ResourceManager.GetString("MultiCallOneProgFromManyTasks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The program {0} is called more than once in the task {1}..
        /// </summary>
        internal static string MultiCallOneProgFromOneTask {
            get {
                return ResourceManager.GetString("MultiCallOneProgFromOneTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The environment variable '{0}' must be defined..
        /// </summary>
        internal static string MustDefineEnviromentVariable {
            get {
                return ResourceManager.GetString("MustDefineEnviromentVariable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The channel {0} needs a type..
        /// </summary>
        internal static string NeedTheTypeOfChannal {
            get {
                return ResourceManager.GetString("NeedTheTypeOfChannal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No declared section matched..
        /// </summary>
        internal static string NoMatchDeclaredSections {
            get {
                return ResourceManager.GetString("NoMatchDeclaredSections", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The if/else/endif tags are not paired correctly..
        /// </summary>
        internal static string NotCorrectIfElseEndif {
            get {
                return ResourceManager.GetString("NotCorrectIfElseEndif", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The environment variable '{0}' = '{1}' does not match the loaded target..
        /// </summary>
        internal static string NotEqToTarget {
            get {
                return ResourceManager.GetString("NotEqToTarget", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The required environment key '{0}' was not found..
        /// </summary>
        internal static string NotFoundRequredEnvKey {
            get {
                return ResourceManager.GetString("NotFoundRequredEnvKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to section_in_leaf_template.
        /// </summary>
        internal static string section_in_leaf_template {
            get {
                return ResourceManager.GetString("section_in_leaf_template", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The component {0} must have its sections filled..
        /// </summary>
        internal static string SectionsMustBeFilled {
            get {
                return ResourceManager.GetString("SectionsMustBeFilled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Source generation started..
        /// </summary>
        internal static string SourceGenStarts {
            get {
                return ResourceManager.GetString("SourceGenStarts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Source generation complete..
        /// </summary>
        internal static string SrcGenComplete {
            get {
                return ResourceManager.GetString("SrcGenComplete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A stop tag ended generation at the instance {0} ({1})..
        /// </summary>
        internal static string StopCommandAtInstance {
            get {
                return ResourceManager.GetString("StopCommandAtInstance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A string value must be enclosed in single quotes..
        /// </summary>
        internal static string StringNeedDelimiters {
            get {
                return ResourceManager.GetString("StringNeedDelimiters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to template_for_every_leaf_in_list.
        /// </summary>
        internal static string template_for_every_leaf_in_list {
            get {
                return ResourceManager.GetString("template_for_every_leaf_in_list", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The tag is not closed: .
        /// </summary>
        internal static string UnClosedTag {
            get {
                return ResourceManager.GetString("UnClosedTag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The connection group is not defined..
        /// </summary>
        internal static string UndefinedConnectionGroup {
            get {
                return ResourceManager.GetString("UndefinedConnectionGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The channel type is null..
        /// </summary>
        internal static string UnexpectedNullForTypeInChannal {
            get {
                return ResourceManager.GetString("UnexpectedNullForTypeInChannal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} cannot have child nodes..
        /// </summary>
        internal static string UnexpectedSubNodes {
            get {
                return ResourceManager.GetString("UnexpectedSubNodes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The component Id is not known in the target..
        /// </summary>
        internal static string Unknown_ID_ofComponent {
            get {
                return ResourceManager.GetString("Unknown_ID_ofComponent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown channel type or type size..
        /// </summary>
        internal static string UnknownChannalTypeOrTypeSize {
            get {
                return ResourceManager.GetString("UnknownChannalTypeOrTypeSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The channel mode is not known..
        /// </summary>
        internal static string UnknownChannelMode {
            get {
                return ResourceManager.GetString("UnknownChannelMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to unknown component.
        /// </summary>
        internal static string UnknownComponentName {
            get {
                return ResourceManager.GetString("UnknownComponentName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The connector {0} of the component {1} names an unknown default component..
        /// </summary>
        internal static string UnknownDefaultComponent {
            get {
                return ResourceManager.GetString("UnknownDefaultComponent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown link type in a section marker..
        /// </summary>
        internal static string UnknownEnumValue {
            get {
                return ResourceManager.GetString("UnknownEnumValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The target has no root component of the group PLC..
        /// </summary>
        internal static string UnknownRootComponent {
            get {
                return ResourceManager.GetString("UnknownRootComponent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown root node..
        /// </summary>
        internal static string UnknownRootNode {
            get {
                return ResourceManager.GetString("UnknownRootNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The component {0} has a malformed section {1}: {2}.
        /// </summary>
        internal static string UnknownSectionAtCode {
            get {
                return ResourceManager.GetString("UnknownSectionAtCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A section has no name..
        /// </summary>
        internal static string UnknownSectionName {
            get {
                return ResourceManager.GetString("UnknownSectionName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown type of variable: {0}.
        /// </summary>
        internal static string UnknownTypeOfVariable {
            get {
                return ResourceManager.GetString("UnknownTypeOfVariable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No value is defined for the byte code..
        /// </summary>
        internal static string UnknownValueForCalcByteCode {
            get {
                return ResourceManager.GetString("UnknownValueForCalcByteCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown type of project node..
        /// </summary>
        internal static string UnknowTypeOfProjectNode {
            get {
                return ResourceManager.GetString("UnknowTypeOfProjectNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to unnamed.
        /// </summary>
        internal static string UnspecifiedName {
            get {
                return ResourceManager.GetString("UnspecifiedName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wrong array index range..
        /// </summary>
        internal static string WrongArrayIndex {
            get {
                return ResourceManager.GetString("WrongArrayIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The environment key '{0}' has a wrong length; it must be {1} bytes..
        /// </summary>
        internal static string WrongEnvKeyLength {
            get {
                return ResourceManager.GetString("WrongEnvKeyLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A file of the target has no instance file name..
        /// </summary>
        internal static string WrongFileAtTarget {
            get {
                return ResourceManager.GetString("WrongFileAtTarget", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wrong file path: {0}.
        /// </summary>
        internal static string WrongFilePath {
            get {
                return ResourceManager.GetString("WrongFilePath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wrong minimal firmware version format: {0}.
        /// </summary>
        internal static string WrongMinFirmwareVersionFormat {
            get {
                return ResourceManager.GetString("WrongMinFirmwareVersionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An alignment must be even..
        /// </summary>
        internal static string WrongOddAlign {
            get {
                return ResourceManager.GetString("WrongOddAlign", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value {0} is out of range ({1}{2}) at {3}..
        /// </summary>
        internal static string WrongRangeOfValue {
            get {
                return ResourceManager.GetString("WrongRangeOfValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wrong task node..
        /// </summary>
        internal static string WrongTask {
            get {
                return ResourceManager.GetString("WrongTask", resourceCulture);
            }
        }
    }
}
