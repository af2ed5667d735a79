namespace KNmRembaBD.ServiceReference {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmRembaWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IPayrollServiceContract {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRembaWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmRembaWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]        
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRembaWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmRembaWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]        
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRembaWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmRembaWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]        
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRembaWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmRembaWCF/AS_GetProviderNamesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]        
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRembaWCF/AS_GetParams", ReplyAction="http://kactus/IKNmRembaWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]        
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRembaWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmRembaWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]        
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRembaWCF/AS_Execute", ReplyAction="http://kactus/IKNmRembaWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]        
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRembaWCF/ProgramLogin", ReplyAction="http://kactus/IKNmRembaWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]        
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRembaWCF/Generic", ReplyAction="http://kactus/IKNmRembaWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]        
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRembaWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmRembaWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRembaWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmRembaWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRembaWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmRembaWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]        
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRembaWCF/GenerarRMT", ReplyAction="http://kactus/IKNmRembaWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]        
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRembaWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmRembaWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]        
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRembaWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmRembaWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]        
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRembaWCF/ConsultaConcepto", ReplyAction="http://kactus/IKNmRembaWCF/ConsultaConceptoResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]        
        int ConsultaConcepto(object[] pDataIn, out object[] pDataOut, out string pStError);
    }
}
