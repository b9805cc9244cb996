namespace DORRAVEL.IHearYou.Web {
    using System.Runtime.Serialization;
    using System;
    

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Calibration", Namespace="http://schemas.datacontract.org/2004/07/FittingWarehouseWcfServices")]
    public class Calibration {
        
        private int FBC_BulkDelayField;
        
        private int[] GainCalsField;
        
        private int GainReferenceField;

        private int MicDelayField;

        private int MicSensitivityField;
        
        private int[] OutputCalsField;
        
        private int OutputReferenceField;
        
        private int SerialNumberField;
        
        private int TelecoilSensitivityField;
        
        private int TubeField;
        
        /// <summary>
        /// Gets or sets the FBC_BulkDelay.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int FBC_BulkDelay {
            get {
                return this.FBC_BulkDelayField;
            }
            set {
                this.FBC_BulkDelayField = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the GainCals.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int[] GainCals {
            get {
                return this.GainCalsField;
            }
            set {
                this.GainCalsField = value;
            }
        }

        /// <summary>
        /// Gets or sets the GainReference.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int GainReference {
            get {
                return this.GainReferenceField;
            }
            set {
                this.GainReferenceField = value;
            }
        }

        /// <summary>
        /// Gets or sets the MicDelay.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MicDelay {
            get {
                return this.MicDelayField;
            }
            set {
                this.MicDelayField = value;
            }
        }

        /// <summary>
        /// Gets or sets the MicSensitivity.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MicSensitivity {
            get {
                return this.MicSensitivityField;
            }
            set {
                this.MicSensitivityField = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the OutputCals.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int[] OutputCals {
            get {
                return this.OutputCalsField;
            }
            set {
                this.OutputCalsField = value;
            }
        }

        /// <summary>
        /// Gets or sets the OutputReference.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int OutputReference {
            get {
                return this.OutputReferenceField;
            }
            set {
                this.OutputReferenceField = value;
            }
        }

        /// <summary>
        /// Gets or sets the SerialNumber.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int SerialNumber {
            get {
                return this.SerialNumberField;
            }
            set {
                this.SerialNumberField = value;
            }
        }

        /// <summary>
        /// Gets or sets the TelecoilSensitivity.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int TelecoilSensitivity {
            get {
                return this.TelecoilSensitivityField;
            }
            set {
                this.TelecoilSensitivityField = value;
            }
        }

        /// <summary>
        /// Gets or sets the Tube.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Tube {
            get {
                return this.TubeField;
            }
            set {
                this.TubeField = value;
            }
        }
    }
    
    /// <summary>
    /// Provides data for the GetCalibrationsBySerialNumberCompleted event.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetCalibrationsBySerialNumberCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="GetCalibrationsBySerialNumberCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="cancelled">if set to <c>true</c> [cancelled].</param>
        /// <param name="userState">The user state.</param>
        public GetCalibrationsBySerialNumberCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>The result.</value>
        public Calibration[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((Calibration[])(this.results[0]));
            }
        }
    }
 

    /// <summary>
    /// Provides data for the CountCalibrationsBySerialNumberCompleted event.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CountCalibrationsBySerialNumberCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CountCalibrationsBySerialNumberCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="cancelled">if set to <c>true</c> [cancelled].</param>
        /// <param name="userState">The user state.</param>
        public CountCalibrationsBySerialNumberCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>The result.</value>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// Class CalibrationDataServiceClient.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CalibrationDataServiceClient : System.ServiceModel.ClientBase<ICalibrationDataService>, ICalibrationDataService {
        
        private BeginOperationDelegate onBeginGetCalibrationsBySerialNumberDelegate;
        
        private EndOperationDelegate onEndGetCalibrationsBySerialNumberDelegate;
        
        private System.Threading.SendOrPostCallback onGetCalibrationsBySerialNumberCompletedDelegate;
        
        private BeginOperationDelegate onBeginCountCalibrationsBySerialNumberDelegate;
        
        private EndOperationDelegate onEndCountCalibrationsBySerialNumberDelegate;
        
        private System.Threading.SendOrPostCallback onCountCalibrationsBySerialNumberCompletedDelegate;
        
        private BeginOperationDelegate onBeginInsertCalibrationDelegate;
        
        private EndOperationDelegate onEndInsertCalibrationDelegate;
        
        private System.Threading.SendOrPostCallback onInsertCalibrationCompletedDelegate;
        
        private BeginOperationDelegate onBeginOpenDelegate;
        
        private EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private BeginOperationDelegate onBeginCloseDelegate;
        
        private EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationDataServiceClient"/> class.
        /// </summary>
        public CalibrationDataServiceClient() {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationDataServiceClient"/> class.
        /// </summary>
        /// <param name="endpointConfigurationName">Name of the endpoint configuration.</param>
        public CalibrationDataServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationDataServiceClient"/> class.
        /// </summary>
        /// <param name="endpointConfigurationName">Name of the endpoint configuration.</param>
        /// <param name="remoteAddress">The remote address.</param>
        public CalibrationDataServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationDataServiceClient"/> class.
        /// </summary>
        /// <param name="endpointConfigurationName">Name of the endpoint configuration.</param>
        /// <param name="remoteAddress">The remote address.</param>
        public CalibrationDataServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationDataServiceClient"/> class.
        /// </summary>
        /// <param name="binding">The binding.</param>
        /// <param name="remoteAddress">The remote address.</param>
        public CalibrationDataServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Gets or sets the cookie container.
        /// </summary>
        /// <value>The cookie container.</value>
        /// <exception cref="System.InvalidOperationException">Unable to set the CookieContainer. Please make sure the binding contains an HttpCookieContainerBindingElement.</exception>
        public System.Net.CookieContainer CookieContainer {
            get {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    return httpCookieContainerManager.CookieContainer;
                }
                else {
                    return null;
                }
            }
            set {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    httpCookieContainerManager.CookieContainer = value;
                }
                else {
                    throw new System.InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an HttpC" +
                            "ookieContainerBindingElement.");
                }
            }
        }
        
        /// <summary>
        /// Occurs when [get calibrations by serial number completed].
        /// </summary>
        public event System.EventHandler<GetCalibrationsBySerialNumberCompletedEventArgs> GetCalibrationsBySerialNumberCompleted;
        
        /// <summary>
        /// Occurs when [count calibrations by serial number completed].
        /// </summary>
        public event System.EventHandler<CountCalibrationsBySerialNumberCompletedEventArgs> CountCalibrationsBySerialNumberCompleted;
        
        /// <summary>
        /// Occurs when [insert calibration completed].
        /// </summary>
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> InsertCalibrationCompleted;
        
        /// <summary>
        /// Occurs when [open completed].
        /// </summary>
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        /// <summary>
        /// Occurs when [close completed].
        /// </summary>
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        /// <summary>
        /// Begins the get calibrations by serial number.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">State of the async.</param>
        /// <returns>System.IAsyncResult.</returns>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ICalibrationDataService.BeginGetCalibrationsBySerialNumber(int serialNumber, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetCalibrationsBySerialNumber(serialNumber, callback, asyncState);
        }

        /// <summary>
        /// Ends the get calibrations by serial number.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>Calibration[].</returns>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Calibration[] ICalibrationDataService.EndGetCalibrationsBySerialNumber(System.IAsyncResult result) {
            return base.Channel.EndGetCalibrationsBySerialNumber(result);
        }
        
        /// <summary>
        /// Begins the get calibrations by serial number.
        /// </summary>
        /// <param name="inValues">The in values.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">State of the async.</param>
        /// <returns>System.IAsyncResult.</returns>
        private System.IAsyncResult OnBeginGetCalibrationsBySerialNumber(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int serialNumber = ((int)(inValues[0]));
            return ((ICalibrationDataService)(this)).BeginGetCalibrationsBySerialNumber(serialNumber, callback, asyncState);
        }
        
        /// <summary>
        /// Ends the get calibrations by serial number.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>System.Object[].</returns>
        private object[] OnEndGetCalibrationsBySerialNumber(System.IAsyncResult result) {
            Calibration[] retVal = ((ICalibrationDataService)(this)).EndGetCalibrationsBySerialNumber(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Called when [get calibrations by serial number completed].
        /// </summary>
        /// <param name="state">The state.</param>
        private void OnGetCalibrationsBySerialNumberCompleted(object state) {
            if ((this.GetCalibrationsBySerialNumberCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetCalibrationsBySerialNumberCompleted(this, new GetCalibrationsBySerialNumberCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Gets the calibrations by serial number async.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        public void GetCalibrationsBySerialNumberAsync(int serialNumber) {
            this.GetCalibrationsBySerialNumberAsync(serialNumber, null);
        }
        
        /// <summary>
        /// Gets the calibrations by serial number async.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="userState">State of the user.</param>
        public void GetCalibrationsBySerialNumberAsync(int serialNumber, object userState) {
            if ((this.onBeginGetCalibrationsBySerialNumberDelegate == null)) {
                this.onBeginGetCalibrationsBySerialNumberDelegate = new BeginOperationDelegate(this.OnBeginGetCalibrationsBySerialNumber);
            }
            if ((this.onEndGetCalibrationsBySerialNumberDelegate == null)) {
                this.onEndGetCalibrationsBySerialNumberDelegate = new EndOperationDelegate(this.OnEndGetCalibrationsBySerialNumber);
            }
            if ((this.onGetCalibrationsBySerialNumberCompletedDelegate == null)) {
                this.onGetCalibrationsBySerialNumberCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCalibrationsBySerialNumberCompleted);
            }
            base.InvokeAsync(this.onBeginGetCalibrationsBySerialNumberDelegate, new object[] {
                        serialNumber}, this.onEndGetCalibrationsBySerialNumberDelegate, this.onGetCalibrationsBySerialNumberCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Begins the count calibrations by serial number.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">State of the async.</param>
        /// <returns>System.IAsyncResult.</returns>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ICalibrationDataService.BeginCountCalibrationsBySerialNumber(int serialNumber, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCountCalibrationsBySerialNumber(serialNumber, callback, asyncState);
        }

        /// <summary>
        /// Ends the count calibrations by serial number.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>System.Int32.</returns>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        int ICalibrationDataService.EndCountCalibrationsBySerialNumber(System.IAsyncResult result) {
            return base.Channel.EndCountCalibrationsBySerialNumber(result);
        }
        
        /// <summary>
        /// Begins the count calibrations by serial number.
        /// </summary>
        /// <param name="inValues">The in values.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">State of the async.</param>
        /// <returns>System.IAsyncResult.</returns>
        private System.IAsyncResult OnBeginCountCalibrationsBySerialNumber(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int serialNumber = ((int)(inValues[0]));
            return ((ICalibrationDataService)(this)).BeginCountCalibrationsBySerialNumber(serialNumber, callback, asyncState);
        }
        
        /// <summary>
        /// Ends the count calibrations by serial number.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>System.Object[].</returns>
        private object[] OnEndCountCalibrationsBySerialNumber(System.IAsyncResult result) {
            int retVal = ((ICalibrationDataService)(this)).EndCountCalibrationsBySerialNumber(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Called when [count calibrations by serial number completed].
        /// </summary>
        /// <param name="state">The state.</param>
        private void OnCountCalibrationsBySerialNumberCompleted(object state) {
            if ((this.CountCalibrationsBySerialNumberCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.CountCalibrationsBySerialNumberCompleted(this, new CountCalibrationsBySerialNumberCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Counts the calibrations by serial number async.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        public void CountCalibrationsBySerialNumberAsync(int serialNumber) {
            this.CountCalibrationsBySerialNumberAsync(serialNumber, null);
        }
        
        /// <summary>
        /// Counts the calibrations by serial number async.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="userState">State of the user.</param>
        public void CountCalibrationsBySerialNumberAsync(int serialNumber, object userState) {
            if ((this.onBeginCountCalibrationsBySerialNumberDelegate == null)) {
                this.onBeginCountCalibrationsBySerialNumberDelegate = new BeginOperationDelegate(this.OnBeginCountCalibrationsBySerialNumber);
            }
            if ((this.onEndCountCalibrationsBySerialNumberDelegate == null)) {
                this.onEndCountCalibrationsBySerialNumberDelegate = new EndOperationDelegate(this.OnEndCountCalibrationsBySerialNumber);
            }
            if ((this.onCountCalibrationsBySerialNumberCompletedDelegate == null)) {
                this.onCountCalibrationsBySerialNumberCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCountCalibrationsBySerialNumberCompleted);
            }
            base.InvokeAsync(this.onBeginCountCalibrationsBySerialNumberDelegate, new object[] {
                        serialNumber}, this.onEndCountCalibrationsBySerialNumberDelegate, this.onCountCalibrationsBySerialNumberCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Begins the insert calibration.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">State of the async.</param>
        /// <returns>System.IAsyncResult.</returns>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ICalibrationDataService.BeginInsertCalibration(Calibration c, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginInsertCalibration(c, callback, asyncState);
        }

        /// <summary>
        /// Ends the insert calibration.
        /// </summary>
        /// <param name="result">The result.</param>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void ICalibrationDataService.EndInsertCalibration(System.IAsyncResult result) {
            base.Channel.EndInsertCalibration(result);
        }
        
        /// <summary>
        /// Begins the insert calibration.
        /// </summary>
        /// <param name="inValues">The in values.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">State of the async.</param>
        /// <returns>System.IAsyncResult.</returns>
        private System.IAsyncResult OnBeginInsertCalibration(object[] inValues, System.AsyncCallback callback, object asyncState) {
            Calibration c = ((Calibration)(inValues[0]));
            return ((ICalibrationDataService)(this)).BeginInsertCalibration(c, callback, asyncState);
        }
        
        /// <summary>
        /// Ends the insert calibration.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>System.Object[].</returns>
        private object[] OnEndInsertCalibration(System.IAsyncResult result) {
            ((ICalibrationDataService)(this)).EndInsertCalibration(result);
            return null;
        }
        
        /// <summary>
        /// Called when [insert calibration completed].
        /// </summary>
        /// <param name="state">The state.</param>
        private void OnInsertCalibrationCompleted(object state) {
            if ((this.InsertCalibrationCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.InsertCalibrationCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Inserts the calibration async.
        /// </summary>
        /// <param name="c">The c.</param>
        public void InsertCalibrationAsync(Calibration c) {
            this.InsertCalibrationAsync(c, null);
        }
        
        /// <summary>
        /// Inserts the calibration async.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <param name="userState">State of the user.</param>
        public void InsertCalibrationAsync(Calibration c, object userState) {
            if ((this.onBeginInsertCalibrationDelegate == null)) {
                this.onBeginInsertCalibrationDelegate = new BeginOperationDelegate(this.OnBeginInsertCalibration);
            }
            if ((this.onEndInsertCalibrationDelegate == null)) {
                this.onEndInsertCalibrationDelegate = new EndOperationDelegate(this.OnEndInsertCalibration);
            }
            if ((this.onInsertCalibrationCompletedDelegate == null)) {
                this.onInsertCalibrationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnInsertCalibrationCompleted);
            }
            base.InvokeAsync(this.onBeginInsertCalibrationDelegate, new object[] {
                        c}, this.onEndInsertCalibrationDelegate, this.onInsertCalibrationCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Begins the open.
        /// </summary>
        /// <param name="inValues">The in values.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">State of the async.</param>
        /// <returns>System.IAsyncResult.</returns>
        private System.IAsyncResult OnBeginOpen(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
        }
        
        /// <summary>
        /// Ends the open.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>System.Object[].</returns>
        private object[] OnEndOpen(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
            return null;
        }
        
        /// <summary>
        /// Called when [open completed].
        /// </summary>
        /// <param name="state">The state.</param>
        private void OnOpenCompleted(object state) {
            if ((this.OpenCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Opens the async.
        /// </summary>
        public void OpenAsync() {
            this.OpenAsync(null);
        }
        
        /// <summary>
        /// Opens the async.
        /// </summary>
        /// <param name="userState">State of the user.</param>
        public void OpenAsync(object userState) {
            if ((this.onBeginOpenDelegate == null)) {
                this.onBeginOpenDelegate = new BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new EndOperationDelegate(this.OnEndOpen);
            }
            if ((this.onOpenCompletedDelegate == null)) {
                this.onOpenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOpenCompleted);
            }
            base.InvokeAsync(this.onBeginOpenDelegate, null, this.onEndOpenDelegate, this.onOpenCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Begins the close.
        /// </summary>
        /// <param name="inValues">The in values.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">State of the async.</param>
        /// <returns>System.IAsyncResult.</returns>
        private System.IAsyncResult OnBeginClose(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginClose(callback, asyncState);
        }
        
        /// <summary>
        /// Ends the close.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>System.Object[].</returns>
        private object[] OnEndClose(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndClose(result);
            return null;
        }
        
        /// <summary>
        /// Called when [close completed].
        /// </summary>
        /// <param name="state">The state.</param>
        private void OnCloseCompleted(object state) {
            if ((this.CloseCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Closes the async.
        /// </summary>
        public void CloseAsync() {
            this.CloseAsync(null);
        }
        
        /// <summary>
        /// Closes the async.
        /// </summary>
        /// <param name="userState">State of the user.</param>
        public void CloseAsync(object userState) {
            if ((this.onBeginCloseDelegate == null)) {
                this.onBeginCloseDelegate = new BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Creates the channel.
        /// </summary>
        /// <returns>ICalibrationDataService.</returns>
        protected override ICalibrationDataService CreateChannel() {
            return new CalibrationDataServiceClientChannel(this);
        }
        
        /// <summary>
        /// Class CalibrationDataServiceClientChannel.
        /// </summary>
        private class CalibrationDataServiceClientChannel : ChannelBase<ICalibrationDataService>, ICalibrationDataService {
            
            /// <summary>
            /// Initializes a new instance of the <see cref="CalibrationDataServiceClientChannel"/> class.
            /// </summary>
            /// <param name="client">The client.</param>
            public CalibrationDataServiceClientChannel(System.ServiceModel.ClientBase<ICalibrationDataService> client) : 
                    base(client) {
            }
            
            /// <summary>
            /// Begins the get calibrations by serial number.
            /// </summary>
            /// <param name="serialNumber">The serial number.</param>
            /// <param name="callback">The callback.</param>
            /// <param name="asyncState">State of the async.</param>
            /// <returns>System.IAsyncResult.</returns>
            public System.IAsyncResult BeginGetCalibrationsBySerialNumber(int serialNumber, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = serialNumber;
                System.IAsyncResult _result = base.BeginInvoke("GetCalibrationsBySerialNumber", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Ends the get calibrations by serial number.
            /// </summary>
            /// <param name="result">The result.</param>
            /// <returns>Calibration[].</returns>
            public Calibration[] EndGetCalibrationsBySerialNumber(System.IAsyncResult result) {
                object[] _args = new object[0];
                Calibration[] _result = ((Calibration[])(base.EndInvoke("GetCalibrationsBySerialNumber", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Begins the count calibrations by serial number.
            /// </summary>
            /// <param name="serialNumber">The serial number.</param>
            /// <param name="callback">The callback.</param>
            /// <param name="asyncState">State of the async.</param>
            /// <returns>System.IAsyncResult.</returns>
            public System.IAsyncResult BeginCountCalibrationsBySerialNumber(int serialNumber, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = serialNumber;
                System.IAsyncResult _result = base.BeginInvoke("CountCalibrationsBySerialNumber", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Ends the count calibrations by serial number.
            /// </summary>
            /// <param name="result">The result.</param>
            /// <returns>System.Int32.</returns>
            public int EndCountCalibrationsBySerialNumber(System.IAsyncResult result) {
                object[] _args = new object[0];
                int _result = ((int)(base.EndInvoke("CountCalibrationsBySerialNumber", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Begins the insert calibration.
            /// </summary>
            /// <param name="c">The c.</param>
            /// <param name="callback">The callback.</param>
            /// <param name="asyncState">State of the async.</param>
            /// <returns>System.IAsyncResult.</returns>
            public System.IAsyncResult BeginInsertCalibration(Calibration c, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = c;
                System.IAsyncResult _result = base.BeginInvoke("InsertCalibration", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Ends the insert calibration.
            /// </summary>
            /// <param name="result">The result.</param>
            public void EndInsertCalibration(System.IAsyncResult result) {
                object[] _args = new object[0];
                base.EndInvoke("InsertCalibration", _args, result);
            }
        }
    }
}
