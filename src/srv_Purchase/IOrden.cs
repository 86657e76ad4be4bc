namespace Lanlanix.BrivoTia.srv_Purchase {
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="srv_Purchase.IOrden")]
    public interface IOrden {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceBase/NewMessage", ReplyAction="http://tempuri.org/IServiceBase/NewMessageResponse")]
        Lanlanix.BrivoTia.srv_Purchase.Message NewMessage();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceBase/NewMessage", ReplyAction="http://tempuri.org/IServiceBase/NewMessageResponse")]
        System.Threading.Tasks.Task<Lanlanix.BrivoTia.srv_Purchase.Message> NewMessageAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOrden/NewFactura", ReplyAction="http://tempuri.org/IOrden/NewFacturaResponse")]
        Lanlanix.BrivoTia.srv_Purchase.Factura NewFactura();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOrden/NewFactura", ReplyAction="http://tempuri.org/IOrden/NewFacturaResponse")]
        System.Threading.Tasks.Task<Lanlanix.BrivoTia.srv_Purchase.Factura> NewFacturaAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOrden/Facturar", ReplyAction="http://tempuri.org/IOrden/FacturarResponse")]
        srv_Purchase.ResponseObject Facturar(srv_Purchase.Factura obj);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOrden/Facturar", ReplyAction="http://tempuri.org/IOrden/FacturarResponse")]
        System.Threading.Tasks.Task<Lanlanix.BrivoTia.srv_Purchase.ResponseObject> FacturarAsync(srv_Purchase.Factura obj);
    }
}
