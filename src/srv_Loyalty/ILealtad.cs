namespace Lanlanix.BrivoTia.srv_Loyalty {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="srv_Loyalty.ILealtad")]
    public interface ILealtad {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceBase/NewMessage", ReplyAction="http://tempuri.org/IServiceBase/NewMessageResponse")]
        Lanlanix.BrivoTia.srv_Loyalty.Message NewMessage();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceBase/NewMessage", ReplyAction="http://tempuri.org/IServiceBase/NewMessageResponse")]
        System.Threading.Tasks.Task<Lanlanix.BrivoTia.srv_Loyalty.Message> NewMessageAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILealtad/NewClienteCon", ReplyAction="http://tempuri.org/ILealtad/NewClienteConResponse")]
        Lanlanix.BrivoTia.srv_Loyalty.ClienteCon NewClienteCon();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILealtad/NewClienteCon", ReplyAction="http://tempuri.org/ILealtad/NewClienteConResponse")]
        System.Threading.Tasks.Task<Lanlanix.BrivoTia.srv_Loyalty.ClienteCon> NewClienteConAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILealtad/NewClienteReg", ReplyAction="http://tempuri.org/ILealtad/NewClienteRegResponse")]
        Lanlanix.BrivoTia.srv_Loyalty.ClienteReg NewClienteReg();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILealtad/NewClienteReg", ReplyAction="http://tempuri.org/ILealtad/NewClienteRegResponse")]
        System.Threading.Tasks.Task<Lanlanix.BrivoTia.srv_Loyalty.ClienteReg> NewClienteRegAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILealtad/NewCriterio", ReplyAction="http://tempuri.org/ILealtad/NewCriterioResponse")]
        Lanlanix.BrivoTia.srv_Loyalty.Criterio NewCriterio();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILealtad/NewCriterio", ReplyAction="http://tempuri.org/ILealtad/NewCriterioResponse")]
        System.Threading.Tasks.Task<Lanlanix.BrivoTia.srv_Loyalty.Criterio> NewCriterioAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILealtad/ConsultarCliente", ReplyAction="http://tempuri.org/ILealtad/ConsultarClienteResponse")]
        srv_Loyalty.ResponseObject ConsultarCliente(srv_Loyalty.Criterio cri);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILealtad/ConsultarCliente", ReplyAction="http://tempuri.org/ILealtad/ConsultarClienteResponse")]
        System.Threading.Tasks.Task<Lanlanix.BrivoTia.srv_Loyalty.ResponseObject> ConsultarClienteAsync(srv_Loyalty.Criterio cri);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILealtad/GuardarCliente", ReplyAction="http://tempuri.org/ILealtad/GuardarClienteResponse")]
        srv_Loyalty.ResponseObject GuardarCliente(srv_Loyalty.ClienteReg obj);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILealtad/GuardarCliente", ReplyAction="http://tempuri.org/ILealtad/GuardarClienteResponse")]
        System.Threading.Tasks.Task<Lanlanix.BrivoTia.srv_Loyalty.ResponseObject> GuardarClienteAsync(srv_Loyalty.ClienteReg obj);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILealtad/Regdt", ReplyAction="http://tempuri.org/ILealtad/RegdtResponse")]
        srv_Loyalty.ResponseObject Regdt(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILealtad/Regdt", ReplyAction="http://tempuri.org/ILealtad/RegdtResponse")]
        System.Threading.Tasks.Task<Lanlanix.BrivoTia.srv_Loyalty.ResponseObject> RegdtAsync(string json);
    }
}
