using Prism.Events;
using SerenityCompanion.Models;

namespace SerenityCompanion.Events
{
    // From the menu to the main view model.
    public class MenuStateChangeEvent : PubSubEvent<bool> { }
    public class CheckServiceStatusEvent : PubSubEvent { }
    public class ChangeServiceStateEvent : PubSubEvent<bool> { }
    public class ExitApplicationEvent : PubSubEvent { }
    public class ActivateEvent : PubSubEvent { }
    public class ChangePINEvent : PubSubEvent { }
    public class SyncTimeEvent : PubSubEvent { }
    public class CheckForUpdatesEvent : PubSubEvent { }
    public class ConnectEvent : PubSubEvent { }
    public class DisconnectEvent : PubSubEvent { }

    // From the main view model to the menu.
    public class ServiceStatusChangeEvent : PubSubEvent<ServiceStatus> { }
    public class DeviceInformationEvent : PubSubEvent<DeviceInformation> { }
    public class UpdateToolTipEvent : PubSubEvent<string> { }

    // Between the credential manager and the main view model.
    public class GetCredentialListEvent : PubSubEvent { }
    public class GetCredentialListResponseEvent : PubSubEvent { }
    public class GetCredentialEvent : PubSubEvent<GetCredentialModel> { }
    public class GetCredentialResponseEvent : PubSubEvent<byte[]> { }
    public class CredentialManagerActionEvent : PubSubEvent<CredentialManagerActionType> { }
}
