using System.CodeDom.Compiler;
using System;
namespace DORRAVEL.IHearYou.Web
 {
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="DORRAVEL.IHearYou.Web.IService1")]
public interface IService1 {
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, IsOneWay=true, Action="http://tempuri.org/IService1/SendIHearYouErrorEmail")]
    System.IAsyncResult BeginSendIHearYouErrorEmail(string bodyText, System.AsyncCallback callback, object asyncState);
    
    void EndSendIHearYouErrorEmail(System.IAsyncResult result);
}
}
