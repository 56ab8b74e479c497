#pragma warning disable 1591

namespace DeviceCommunication.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DeviceCommunication.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string CheckCredentionalsErrorMessage {
            get {
                return ResourceManager.GetString("CheckCredentionalsErrorMessage", resourceCulture);
            }
        }

        internal static string CommunicationTimeoutErrorTitle {
            get {
                return ResourceManager.GetString("CommunicationTimeoutErrorTitle", resourceCulture);
            }
        }

        internal static string ConnectionErrorTitle {
            get {
                return ResourceManager.GetString("ConnectionErrorTitle", resourceCulture);
            }
        }

        internal static string DeviceBusyErrorMessage {
            get {
                return ResourceManager.GetString("DeviceBusyErrorMessage", resourceCulture);
            }
        }

        internal static string EnterOnlineModeDeviceProjectMismatchErrorMessage {
            get {
                return ResourceManager.GetString("EnterOnlineModeDeviceProjectMismatchErrorMessage", resourceCulture);
            }
        }

        internal static string EnterOnlineModeErrorMessage {
            get {
                return ResourceManager.GetString("EnterOnlineModeErrorMessage", resourceCulture);
            }
        }

        internal static string EnterOnlineModeFailedTitle {
            get {
                return ResourceManager.GetString("EnterOnlineModeFailedTitle", resourceCulture);
            }
        }

        internal static string EnterOnlineModeImpossibleTitle {
            get {
                return ResourceManager.GetString("EnterOnlineModeImpossibleTitle", resourceCulture);
            }
        }

        internal static string InvalidIpAddress {
            get {
                return ResourceManager.GetString("InvalidIpAddress", resourceCulture);
            }
        }

        internal static string InvalidPort {
            get {
                return ResourceManager.GetString("InvalidPort", resourceCulture);
            }
        }

        internal static string WriteToDeviceCancelled {
            get {
                return ResourceManager.GetString("WriteToDeviceCancelled", resourceCulture);
            }
        }

        internal static string WrongInputDataErrorMessage {
            get {
                return ResourceManager.GetString("WrongInputDataErrorMessage", resourceCulture);
            }
        }

        internal static string WrongInputDataErrorTitle {
            get {
                return ResourceManager.GetString("WrongInputDataErrorTitle", resourceCulture);
            }
        }
    }
}
#pragma warning restore 1591
