namespace AllaTor.AppUtilityServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AppUtilityServiceReference.IAppUtilityService", CallbackContract=typeof(IAppUtilityServiceCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IAppUtilityService {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ISubscriptionService/Subscribe")]
        void Subscribe();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ISubscriptionService/Subscribe")]
        System.Threading.Tasks.Task SubscribeAsync();
        
        [System.ServiceModel.OperationContractAttribute(IsTerminating=true, IsOneWay=true, Action="http://tempuri.org/ISubscriptionService/Unsubscribe")]
        void Unsubscribe();
        
        [System.ServiceModel.OperationContractAttribute(IsTerminating=true, IsOneWay=true, Action="http://tempuri.org/ISubscriptionService/Unsubscribe")]
        System.Threading.Tasks.Task UnsubscribeAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/IsSubscribed", ReplyAction="http://tempuri.org/ISubscriptionService/IsSubscribedResponse")]
        bool IsSubscribed();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/IsSubscribed", ReplyAction="http://tempuri.org/ISubscriptionService/IsSubscribedResponse")]
        System.Threading.Tasks.Task<bool> IsSubscribedAsync();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IAppUtilityService/ActivateApp")]
        void ActivateApp(string appId);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IAppUtilityService/ActivateApp")]
        System.Threading.Tasks.Task ActivateAppAsync(string appId);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IAppUtilityServiceCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IAppUtilityService/ActivateAppCallback")]
        void ActivateAppCallback(string appId);
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AppUtilityServiceClient : System.ServiceModel.DuplexClientBase<AllaTor.AppUtilityServiceReference.IAppUtilityService>, AllaTor.AppUtilityServiceReference.IAppUtilityService {
        
        public AppUtilityServiceClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public AppUtilityServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public AppUtilityServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public AppUtilityServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public AppUtilityServiceClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public void Subscribe() {
            base.Channel.Subscribe();
        }
        
        public System.Threading.Tasks.Task SubscribeAsync() {
            return base.Channel.SubscribeAsync();
        }
        
        public void Unsubscribe() {
            base.Channel.Unsubscribe();
        }
        
        public System.Threading.Tasks.Task UnsubscribeAsync() {
            return base.Channel.UnsubscribeAsync();
        }
        
        public bool IsSubscribed() {
            return base.Channel.IsSubscribed();
        }
        
        public System.Threading.Tasks.Task<bool> IsSubscribedAsync() {
            return base.Channel.IsSubscribedAsync();
        }
        
        public void ActivateApp(string appId) {
            base.Channel.ActivateApp(appId);
        }
        
        public System.Threading.Tasks.Task ActivateAppAsync(string appId) {
            return base.Channel.ActivateAppAsync(appId);
        }
    }
}
