/*
 * Declares the WCF service contract that KBiParbi calls through its channel. It has one operation
 * per wrapper method, and each maps to a SOAP action with a matching Response reply action.
 * Several parameters are typed object[] here where the COM side takes object, which is why the
 * wrapper casts or wraps its inputs before each call.
 */
namespace KBiParbiBD.ServiceReference {
    
    
    /// <summary>
    /// ConfigurationName is the name that an endpoint in configuration uses to refer to this
    /// contract. SessionMode.Required means the binding must support sessions, and each channel
    /// carries its own session; the wrapper replays ProgramLogin on every rebuilt channel before it
    /// retries.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKBiParbiWCF", SessionMode=global::System.ServiceModel.SessionMode.Required)]
    public interface IKBiParbiWCF {
        
        /// <summary>
        /// ServiceKnownType(object[]) lets parameters and results declared as object carry object
        /// arrays through the serializer, which would otherwise reject that runtime type.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiParbiWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKBiParbiWCF/AS_ApplyUpdatesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is object[] here but object in the COM-facing AS_GetRecords, which is why that
        /// method wraps a single value into a one-element array.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiParbiWCF/AS_GetRecords", ReplyAction="http://kactus/IKBiParbiWCF/AS_GetRecordsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        /// <summary>
        /// Data is object[] here, so the wrapper turns a DBNull into {""} before calling.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiParbiWCF/AS_DataRequest", ReplyAction="http://kactus/IKBiParbiWCF/AS_DataRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        /// <summary>
        /// Has no ServiceKnownType attribute, unlike the provider operations around it.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiParbiWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKBiParbiWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiParbiWCF/AS_GetParams", ReplyAction="http://kactus/IKBiParbiWCF/AS_GetParamsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiParbiWCF/AS_RowRequest", ReplyAction="http://kactus/IKBiParbiWCF/AS_RowRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiParbiWCF/AS_Execute", ReplyAction="http://kactus/IKBiParbiWCF/AS_ExecuteResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// Returns the login result, with outputs in pDataOUT and pStError; InicializaServer treats
        /// 0 as a failed login.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiParbiWCF/ProgramLogin", ReplyAction="http://kactus/IKBiParbiWCF/ProgramLoginResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiParbiWCF/Generic", ReplyAction="http://kactus/IKBiParbiWCF/GenericResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// No object-typed parameters or results, like ActualizarSalidas below, and no
        /// ServiceKnownType attribute.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiParbiWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKBiParbiWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiParbiWCF/ActualizarSalidas", ReplyAction="http://kactus/IKBiParbiWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        /// <summary>
        /// The result comes back only through the out array, which the wrapper hands to the COM
        /// caller as pDataOUT.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiParbiWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKBiParbiWCF/BuscarPathProgramaArregloResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiParbiWCF/GenerarRMT", ReplyAction="http://kactus/IKBiParbiWCF/GenerarRMTResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiParbiWCF/AsignaEmpresa", ReplyAction="http://kactus/IKBiParbiWCF/AsignaEmpresaResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// The out pStError carries the service's error text, which the wrapper passes straight to
        /// the COM caller.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiParbiWCF/EjecutarSQL", ReplyAction="http://kactus/IKBiParbiWCF/EjecutarSQLResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
