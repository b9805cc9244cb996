namespace DORRAVEL.IHearYou.Web {
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class Service1Client : System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>, DORRAVEL.IHearYou.Web.IService1 {
        
        private System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>.BeginOperationDelegate onBeginSendIHearYouErrorEmailDelegate;
        
        private System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>.EndOperationDelegate onEndSendIHearYouErrorEmailDelegate;
        
        private System.Threading.SendOrPostCallback onSendIHearYouErrorEmailCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>.BeginOperationDelegate onBeginOpenDelegate;
        
        private System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>.EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>.BeginOperationDelegate onBeginCloseDelegate;
        
        private System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>.EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        public Service1Client() {
        }
        
        public Service1Client(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public Service1Client(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public Service1Client(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public Service1Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Gets or sets the <see cref="T:System.Net.CookieContainer" /> used to handle cookies 
        /// for the proxy.  This property returns null when the proxy was not configured to allow
        /// cookies.
        /// </summary>
        public System.Net.CookieContainer CookieContainer {
            get {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager 
                    = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    return httpCookieContainerManager.CookieContainer;
                }
                else {
                    return null;
                }
            }
            set {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager 
                    = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    httpCookieContainerManager.CookieContainer = value;
                }
                else {
                    throw new System.InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an" +
                            " HttpCookieContainerBindingElement.");
                }
            }
        }
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> SendIHearYouErrorEmailCompleted;

        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult DORRAVEL.IHearYou.Web.IService1.BeginSendIHearYouErrorEmail(string bodyText, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSendIHearYouErrorEmail(bodyText, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void DORRAVEL.IHearYou.Web.IService1.EndSendIHearYouErrorEmail(System.IAsyncResult result) {
            base.Channel.EndSendIHearYouErrorEmail(result);
        }
        
        private System.IAsyncResult OnBeginSendIHearYouErrorEmail(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string bodyText = ((string)(inValues[0]));
            return ((DORRAVEL.IHearYou.Web.IService1)(this)).BeginSendIHearYouErrorEmail(bodyText, callback, asyncState);
        }
        
        private object[] OnEndSendIHearYouErrorEmail(System.IAsyncResult result) {
            ((DORRAVEL.IHearYou.Web.IService1)(this)).EndSendIHearYouErrorEmail(result);
            return null;
        }
        
        private void OnSendIHearYouErrorEmailCompleted(object state) {
            if ((this.SendIHearYouErrorEmailCompleted != null)) {
                System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>.InvokeAsyncCompletedEventArgs)(state));
                this.SendIHearYouErrorEmailCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SendIHearYouErrorEmailAsync(string bodyText) {
            this.SendIHearYouErrorEmailAsync(bodyText, null);
        }
        
        public void SendIHearYouErrorEmailAsync(string bodyText, object userState) {
            if ((this.onBeginSendIHearYouErrorEmailDelegate == null)) {
                this.onBeginSendIHearYouErrorEmailDelegate = new System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>.BeginOperationDelegate(this.OnBeginSendIHearYouErrorEmail);
            }
            if ((this.onEndSendIHearYouErrorEmailDelegate == null)) {
                this.onEndSendIHearYouErrorEmailDelegate = new System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>.EndOperationDelegate(this.OnEndSendIHearYouErrorEmail);
            }
            if ((this.onSendIHearYouErrorEmailCompletedDelegate == null)) {
                this.onSendIHearYouErrorEmailCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSendIHearYouErrorEmailCompleted);
            }
            base.InvokeAsync(this.onBeginSendIHearYouErrorEmailDelegate, new object[] {
                        bodyText}, this.onEndSendIHearYouErrorEmailDelegate, this.onSendIHearYouErrorEmailCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginOpen(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
        }
        
        private object[] OnEndOpen(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
            return null;
        }
        
        private void OnOpenCompleted(object state) {
            if ((this.OpenCompleted != null)) {
                System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>.InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void OpenAsync() {
            this.OpenAsync(null);
        }
        
        public void OpenAsync(object userState) {
            if ((this.onBeginOpenDelegate == null)) {
                this.onBeginOpenDelegate = new System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>.BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>.EndOperationDelegate(this.OnEndOpen);
            }
            if ((this.onOpenCompletedDelegate == null)) {
                this.onOpenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOpenCompleted);
            }
            base.InvokeAsync(this.onBeginOpenDelegate, null, this.onEndOpenDelegate, this.onOpenCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginClose(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginClose(callback, asyncState);
        }
        
        private object[] OnEndClose(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndClose(result);
            return null;
        }
        
        private void OnCloseCompleted(object state) {
            if ((this.CloseCompleted != null)) {
                System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>.InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CloseAsync() {
            this.CloseAsync(null);
        }
        
        public void CloseAsync(object userState) {
            if ((this.onBeginCloseDelegate == null)) {
                this.onBeginCloseDelegate = new System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>.BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>.EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        protected override DORRAVEL.IHearYou.Web.IService1 CreateChannel() {
            return new Service1ClientChannel(this);
        }
        
        private class Service1ClientChannel : System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1>.ChannelBase<DORRAVEL.IHearYou.Web.IService1>, DORRAVEL.IHearYou.Web.IService1 {
            
            public Service1ClientChannel(System.ServiceModel.ClientBase<DORRAVEL.IHearYou.Web.IService1> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginSendIHearYouErrorEmail(string bodyText, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = bodyText;
                System.IAsyncResult _result = base.BeginInvoke("SendIHearYouErrorEmail", _args, callback, asyncState);
                return _result;
            }
            
            public void EndSendIHearYouErrorEmail(System.IAsyncResult result) {
                object[] _args = new object[0];
                base.EndInvoke("SendIHearYouErrorEmail", _args, result);
            }
        }
    }
}
