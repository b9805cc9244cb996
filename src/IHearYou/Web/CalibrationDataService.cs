using System.CodeDom.Compiler;
using System;
namespace DORRAVEL.IHearYou.Web
 {
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="DORRAVEL.IHearYou.Web.ICalibrationDataService")]
public interface ICalibrationDataService {
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, ReplyAction="http://tempuri.org/ICalibrationDataService/GetCalibrationsBySerialNumberRespons" +
        "e", Action="http://tempuri.org/ICalibrationDataService/GetCalibrationsBySerialNumber")]
    System.IAsyncResult BeginGetCalibrationsBySerialNumber(int serialNumber, System.AsyncCallback callback, object asyncState);
    
    Calibration[] EndGetCalibrationsBySerialNumber(System.IAsyncResult result);
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, ReplyAction="http://tempuri.org/ICalibrationDataService/CountCalibrationsBySerialNumberRes" +
        "ponse", Action="http://tempuri.org/ICalibrationDataService/CountCalibrationsBySerialNumber")]
    System.IAsyncResult BeginCountCalibrationsBySerialNumber(int serialNumber, System.AsyncCallback callback, object asyncState);
    
    int EndCountCalibrationsBySerialNumber(System.IAsyncResult result);
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, IsOneWay=true, Action="http://tempuri.org/ICalibrationDataService/InsertCalibration")]
    System.IAsyncResult BeginInsertCalibration(Calibration c, System.AsyncCallback callback, object asyncState);
    
    void EndInsertCalibration(System.IAsyncResult result);
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Runtime.Serialization.DataContractAttribute(Name="HearingDataTypeID", Namespace="http://schemas.datacontract.org/2004/07/FittingWarehouseWcfServices")]
public enum HearingDataTypeID : int {
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    HTL = 1,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    BCL = 2,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    ICL = 3,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    SPT_Voicing = 4,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    SPT_Nasality = 5,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    SPT_Affrication = 6,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    SPT_HFNoise = 7,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    SPT_ConsonantPlace = 8,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    SPT_Manner = 9,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    SPT_ConsonantPlace2 = 10,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    SPT_Diphthonisation = 11,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    SPT_VowelHeight = 12,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    SPT_VowelPlace = 13,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    SPT_VowelLength = 14,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    SPT_VowelContour = 15,
    
    [System.Runtime.Serialization.EnumMemberAttribute()]
    SPT_LipRounding = 16,
}
}
