namespace Fenvilor.ServiceBus.Bridge.ClaimsServiceAgent {
    [System.Serializable()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SubmitClaimRequest", Namespace="urn:com.fenvilor/claims")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SubmitClaimRequest : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CustomerNameField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CustomerName {
            get {
                return this.CustomerNameField;
            }
            set {
                if ((object.ReferenceEquals(this.CustomerNameField, value) != true)) {
                    this.CustomerNameField = value;
                    this.RaisePropertyChanged("CustomerName");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Serializable()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SubmitClaimResult", Namespace="urn:com.fenvilor/claims")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public class SubmitClaimResult : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ClaimIdField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ClaimId {
            get {
                return this.ClaimIdField;
            }
            set {
                if ((object.ReferenceEquals(this.ClaimIdField, value) != true)) {
                    this.ClaimIdField = value;
                    this.RaisePropertyChanged("ClaimId");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ClaimsServiceClient : System.ServiceModel.ClientBase<ClaimsService>, ClaimsService {
        
        public ClaimsServiceClient() {
        }
        
        public ClaimsServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ClaimsServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ClaimsServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ClaimsServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public SubmitClaimResult SubmitClaim(SubmitClaimRequest SubmitClaimRequest) {
            return base.Channel.SubmitClaim(SubmitClaimRequest);
        }
        
        public System.Threading.Tasks.Task<SubmitClaimResult> SubmitClaimAsync(SubmitClaimRequest SubmitClaimRequest) {
            // Mono's WCF client does not run Task-returning operations, so the synchronous operation runs on a task.
            return System.Threading.Tasks.Task.Run(() => this.Channel.SubmitClaim(SubmitClaimRequest));
        }
    }
    
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:com.fenvilor/claims", ConfigurationName="ClaimsServiceAgent.ClaimsService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ClaimsService {
        
        [System.ServiceModel.OperationContractAttribute(Action="SubmitClaim", ReplyAction="urn:com.fenvilor/claims/ClaimsService/SubmitClaimResponse")]
        SubmitClaimResult SubmitClaim(SubmitClaimRequest SubmitClaimRequest);
        
        [System.ServiceModel.OperationContractAttribute(Action="SubmitClaim", ReplyAction="urn:com.fenvilor/claims/ClaimsService/SubmitClaimResponse")]
        System.Threading.Tasks.Task<SubmitClaimResult> SubmitClaimAsync(SubmitClaimRequest SubmitClaimRequest);
    }
}
