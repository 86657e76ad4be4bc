namespace Lanlanix.BrivoTia.srv_Discount {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="srv_Discount.IDescuentos")]
    public interface IDescuentos {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceBase/NewMessage", ReplyAction="http://tempuri.org/IServiceBase/NewMessageResponse")]
        Lanlanix.BrivoTia.srv_Discount.Message NewMessage();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceBase/NewMessage", ReplyAction="http://tempuri.org/IServiceBase/NewMessageResponse")]
        System.Threading.Tasks.Task<Lanlanix.BrivoTia.srv_Discount.Message> NewMessageAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDescuentos/ConsultarDescuentos", ReplyAction="http://tempuri.org/IDescuentos/ConsultarDescuentosResponse")]
        srv_Discount.ResponseObject ConsultarDescuentos(srv_Discount.Criterio cri);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDescuentos/ConsultarDescuentos", ReplyAction="http://tempuri.org/IDescuentos/ConsultarDescuentosResponse")]
        System.Threading.Tasks.Task<Lanlanix.BrivoTia.srv_Discount.ResponseObject> ConsultarDescuentosAsync(srv_Discount.Criterio cri);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDescuentos/TestDescuentos", ReplyAction="http://tempuri.org/IDescuentos/TestDescuentosResponse")]
        srv_Discount.InfoArticulo[] TestDescuentos(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDescuentos/TestDescuentos", ReplyAction="http://tempuri.org/IDescuentos/TestDescuentosResponse")]
        System.Threading.Tasks.Task<Lanlanix.BrivoTia.srv_Discount.InfoArticulo[]> TestDescuentosAsync(string json);
    }
}
