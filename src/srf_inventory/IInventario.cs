namespace Lanlanix.BrivoTia.srf_inventory {
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="srf_inventory.IInventario")]
    public interface IInventario {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceBase/NewMessage", ReplyAction="http://tempuri.org/IServiceBase/NewMessageResponse")]
        Lanlanix.BrivoTia.srf_inventory.Message NewMessage();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceBase/NewMessage", ReplyAction="http://tempuri.org/IServiceBase/NewMessageResponse")]
        System.Threading.Tasks.Task<Lanlanix.BrivoTia.srf_inventory.Message> NewMessageAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventario/NewInventarioPrd", ReplyAction="http://tempuri.org/IInventario/NewInventarioPrdResponse")]
        Lanlanix.BrivoTia.srf_inventory.InventarioPrd NewInventarioPrd();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventario/NewInventarioPrd", ReplyAction="http://tempuri.org/IInventario/NewInventarioPrdResponse")]
        System.Threading.Tasks.Task<Lanlanix.BrivoTia.srf_inventory.InventarioPrd> NewInventarioPrdAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventario/NewCriterio", ReplyAction="http://tempuri.org/IInventario/NewCriterioResponse")]
        Lanlanix.BrivoTia.srf_inventory.Criterio NewCriterio();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventario/NewCriterio", ReplyAction="http://tempuri.org/IInventario/NewCriterioResponse")]
        System.Threading.Tasks.Task<Lanlanix.BrivoTia.srf_inventory.Criterio> NewCriterioAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventario/ConsultarDisponibilidadSku", ReplyAction="http://tempuri.org/IInventario/ConsultarDisponibilidadSkuResponse")]
        srf_inventory.ResponseObject ConsultarDisponibilidadSku(string json);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInventario/ConsultarDisponibilidadSku", ReplyAction="http://tempuri.org/IInventario/ConsultarDisponibilidadSkuResponse")]
        System.Threading.Tasks.Task<Lanlanix.BrivoTia.srf_inventory.ResponseObject> ConsultarDisponibilidadSkuAsync(string json);
    }
}
